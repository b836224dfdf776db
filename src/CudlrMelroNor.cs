/*
 * Defines the debug console commands for the running game. Each public static method is tagged
 * with a CUDLR Command attribute that gives its console name and help text. Handlers take the
 * typed words as a string array, check or parse them, and then call into the game's singletons:
 * DataPersister, Brain, PromoManager, IapManager, UiManager and others. Some state lives across
 * calls: two byte counters step through rotation settings, and a name-to-GameObject cache serves
 * the camera commands. Commands that must wait for something run as coroutines on a singleton
 * MonoBehaviour, because a static class cannot host one. Most handlers assume those singletons
 * already exist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using JsonFx.Json;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq;
using UTNotifications;
using CUDLR;

public static class CudlrMelroNor
{
  /// <summary>
  /// Index of the current autorotate preset, from 0 to 2. It starts at 0, but
  /// CycleScreenRotationModes increments before applying, so the first call applies preset 1.
  /// </summary>
  static byte _screenRotationMode = 0;
  /// <summary>
  /// Raw ScreenOrientation value used by SetScreenRotation, kept between 0 and 5. It is incremented
  /// before use, so the first call sets 1.
  /// </summary>
  static byte _screenRotation = 0;

  [Command("push register", "try to register with gcm/apns", true)]
  public static void PushNotif_Register()
  {
    // Registration itself is done by DeviceNotifs; this command only triggers it on demand.
    DeviceNotifs.RegisterForPushNotifications();
  }

  // set a local IP for testing local servers
  [Command("local_ip", "set a custom IP for local server", true)]
  public static void SetLocalIp(string[] args)
  {
    // Stored exactly as typed. At least one argument is needed, because args[0] is read without a
    // length check.
    RemoteSaves._localIp = args[0];
  }

  [Command("toggle allow portrait mode", "lets the app go into portrait mode when you connect to FB or do an IAP", true)]
  public static void ToggleAllowPortraitMode()
  {
    // Flips the static flag in memory only; nothing here persists it. The new value is logged so
    // the console shows which state is now active.
    SocialNetworkFacebook._allowPortraitMode = !SocialNetworkFacebook._allowPortraitMode;
    FC.Debug.Log("_allowPortraitMode = " + SocialNetworkFacebook._allowPortraitMode);
  }

  // http://docs.unity3d.com/ScriptReference/Screen-orientation.html
  [Command("cycle screen rotation modes", "cycles through different allowed autorotate settings", true)]
  public static void CycleScreenRotationModes()
  {
    // Steps 0 -> 1 -> 2 -> 0. A value of 3 is reset to 0 before any branch runs, so exactly one of
    // the three presets below is applied on each call.
    _screenRotationMode++;
    if(_screenRotationMode > 2) {
      _screenRotationMode = 0;
    }
    // Preset 0 allows all four orientations.
    if(_screenRotationMode == 0) {
      Screen.autorotateToLandscapeLeft = true;
      Screen.autorotateToLandscapeRight = true;
      Screen.autorotateToPortrait = true;
      Screen.autorotateToPortraitUpsideDown = true;
    }
    else if(_screenRotationMode == 1) {
      // Preset 1 allows landscape left and right only.
      Screen.autorotateToLandscapeLeft = true;
      Screen.autorotateToLandscapeRight = true;
      Screen.autorotateToPortrait = false;
      Screen.autorotateToPortraitUpsideDown = false;
    }
    else if(_screenRotationMode == 2) {
      // Preset 2 allows portrait and upside-down portrait only.
      Screen.autorotateToLandscapeLeft = false;
      Screen.autorotateToLandscapeRight = false;
      Screen.autorotateToPortrait = true;
      Screen.autorotateToPortraitUpsideDown = true;
    }

    // Reads the four flags back from Screen instead of echoing the preset, so the log shows what
    // the engine now holds.
    FC.Debug.Log("_screenRotationMode = " + _screenRotationMode + "\n" +
        "Screen.autorotateToLandscapeLeft = " + Screen.autorotateToLandscapeLeft + "\n" +
        "Screen.autorotateToLandscapeRight = " + Screen.autorotateToLandscapeRight + "\n" +
        "Screen.autorotateToPortrait = " + Screen.autorotateToPortrait + "\n" +
        "Screen.autorotateToPortraitUpsideDown = " + Screen.autorotateToPortraitUpsideDown + "\n");
  }

  [Command("cycle screen rotation", "cycles through different screen rotations", true)]
  public static void SetScreenRotation()
  {
    // The counter wraps from 5 to 0, so repeated calls go 1, 2, 3, 4, 5, 0, 1... Each number is
    // cast straight to ScreenOrientation, and the log prints both the number and the enum name it
    // maps to.
    _screenRotation++;
    if(_screenRotation > 5) {
      _screenRotation = 0;
    }
    Screen.orientation = (ScreenOrientation)_screenRotation;
    FC.Debug.Log("_screenRotation = " + _screenRotation + " " + Screen.orientation);
  }

  [Command("variant", "sends a request to set an experiment variant", true)]
  public static void CudlrSetExperiment(string[] args)
  {
    // Guards against a null or empty array before args[0] is read. Only the first word is sent as
    // the variant name.
    if(args == null || args.Length == 0) {
      FC.Debug.LogWarning("variant - error, requires variant name as an argument");
      return;
    }
    RemoteSaves.instance.ChangeVariant(args[0]);
  }

  [Command("download pause", "pauses/resumes the download manager so you can test when things take a long time to download", true)]
  public static void DownloadPause()
  {
    // Delegates straight to DownloadManager.Pause with no arguments.
    DownloadManager.instance.Pause();
  }

  [Command("cache reset", "Clears all downloaded things from the cache.", true)]
  public static void CacheReset()
  {
    // Passes true to Reset. The promo reset below passes false after deleting the promo folder
    // itself.
    DownloadManager.instance.Reset(true);
  }

  [Command("promo showpromo", "Sends down a request for a new promo and refreshes", true)]
  public static void CudlrShowPromo(string[] args)
  {
    if(args == null || args.Length == 0) {
      FC.Debug.LogWarning("promo showpromo - error, requires 1 or more argument (the IDs of the promos you want to grab from the server).");
      return;
    }

    // Only the first argument is used, even though the warning above mentions one or more IDs.
    string activeId = args[0];

    // Clears the stored promo active times first, so the download-and-show call starts from
    // cleared times for this ID.
    PromoManager.ClearPromoActiveTimes();
    PromoManager.DownloadAndShowPromo(activeId);
  }

  [Command("promo reset", "Resets all promos, and deletes downloaded promos", true)]
  public static void CudlrPromoReset()
  {
    // Order matters: the promo folder is deleted and the active times are cleared before the
    // download manager is reset with false.
    DownloadManager.instance.DeletePromoFolder();
    PromoManager.ClearPromoActiveTimes();
    DownloadManager.instance.Reset(false);
  }

  [Command("promo refresh", "get new promos from the server", true)]
  public static void CudlrPromoRefresh()
  {
    // The refresh works by resetting the promo save timer and then saving with flags (true, false,
    // true). Force save uses (true, true, true) instead.
    PromoManager.ResetSaveTimer();
    DataPersister.instance.SaveData(true, false, true);
  }

  [Command("promo list", "list all promos sent to the client", true)]
  public static void CudlrPromoList()
  {
    // Gets the full promo list plus the three active store promos. Each store promo may be null,
    // so each one is logged through a null check.
    var all = PromoManager.GetAllPromos();
    var coin = PromoManager.GetCoinStorePromo();
    var gem = PromoManager.GetGemStorePromo();
    var vip = PromoManager.GetVipDataPromo();

    // Prints "null" instead of dereferencing a missing store promo.
    FC.Debug.LogFormat("Active Coin store: {0}", coin == null ? "null" : coin._id);
    FC.Debug.LogFormat("Active Gem store: {0}", gem == null ? "null" : gem._id);
    FC.Debug.LogFormat("Active VipData: {0}", vip == null ? "null" : vip._id);

    FC.Debug.Log("All Promos:");
    foreach(var promo in all) {
      FC.Debug.LogFormat("id: {0}, ab: {1}", promo._id, promo._url);
    }
  }

  [Command("promo debug", "print out useful promo debug information", true)]
  public static void CudlrPromoDebug()
  {
    var promos = PromoManager.GetAllPromos();
    foreach(var promo in promos) {
      // Each promo prints its own details, and the dashed line separates one promo's output from
      // the next.
      promo.PrintDebugInfo();
      FC.Debug.Log("---------------------");
    }
  }

  [Command("dp choice", "set the player choice for bonus game selection (fs/rs)", true)]
  public static void CudlrDpChoice(string[] args)
  {
    // Exactly one argument is required. Zero words or two or more words log an error and change
    // nothing.
    if(args == null || args.Length != 1) {
      FC.Debug.LogError("Cudlr dp choice error: Need 1 argument [fs] is free spins [rs] is respins");
      return;
    }

    string type = args[0];

    // "fs" sets _simulatorRespin to false and "rs" sets it to true. Any other word returns before
    // the confirmation log, so the previous value stays.
    if(type == "fs") {
      BonusChoiceDialogFlow._simulatorRespin = false;
    }
    else if(type == "rs") {
      BonusChoiceDialogFlow._simulatorRespin = true;
    }
    else {
      FC.Debug.LogError("Cudlr dp choice error: invalid argument [fs] is free spins [rs] is respins");
      return;
    }

    FC.Debug.Log("Cudlr dp choice: _simulatorRespin = " + BonusChoiceDialogFlow._simulatorRespin);
  }

  [Command("setreels", "sets the reels to index specified and forces reel spin mode on", true)]
  public static void CudlrSetReels(string[] args)
  {
  }

  [Command("force save", "forces a cloud save", true)]
  public static void CudlrForceSave()
  {
    // Passes all three flags as true. Compare promo refresh, which passes false as the second
    // flag.
    DataPersister.instance.SaveData(true, true, true);
  }

  [Command("save hash", "prints your save hash message", true)]
  public static void CudlrPrintSaveHash()
  {
    // Logs the hash message built from the current in-memory save data.
    FC.Debug.Log(DataPersister.instance._data.GetHashMessage());
  }

  [Command("dump last log", "dumps the log from your previous session", true)]
  public static void DumpLastLog()
  {
    FC.Debug.DumpLastLog();
    // The marker line is logged after DumpLastLog returns, which shows where the dumped output
    // ends.
    FC.Debug.Log("!!!!!! DONE !!!!!!");
  }

  [Command("guid", "prints client debug info like guid, fb id, device info, etc", true)]
  public static void CudlrPrintGuid()
  {
    // Builds one message: the client debug info, then a "Logging header" section with the
    // device-info list joined by ", ".
    FC.Debug.Log("\n" + HelperMethods.GetClientDebugInfo() + "\n\nLogging header: \n" + string.Join(", ", HelperMethods.GetLoggingHeaderGetDeviceInfo().ToArray()));
  }

  [Command("clear save", "clears your save data", true)]
  public static void ClearSave()
  {
    // Hosts the reset coroutine on BrainForPausing. ClearSave2 runs the same steps hosted on
    // UiManager. In Unity a coroutine stops if its host object is disabled or destroyed, so the
    // host choice decides what can cut the reset short.
    BrainForPausing.instance.StartCoroutine(ClearSaveCor());
  }

  static IEnumerator ClearSaveCor()
  {
    FC.Debug.Log("resetting data... start");
    // ResetData returns a Coroutine. Yielding on it below pauses this routine until the reset
    // finishes, so "done" is only logged after it completes.
    Coroutine wait = UiManager.instance.ResetData();
    FC.Debug.Log("resetting data... waiting");
    yield return wait;
    FC.Debug.Log("resetting data... done");
  }

  [Command("clear save2", "clears your save data in a coroutine", true)]
  public static void ClearSave2()
  {
    // Same steps as ClearSaveCor, but UiManager owns the coroutine.
    UiManager.instance.StartCoroutine(ClearSaveCor2());
  }

  static IEnumerator ClearSaveCor2()
  {
    FC.Debug.Log("resetting data... start");
    Coroutine wait = UiManager.instance.ResetData();
    FC.Debug.Log("resetting data... waiting");
    yield return wait;
    FC.Debug.Log("resetting data... done");
  }

  [Command("sidebar slide in", "", true)]
  public static void SidebarSlideIn()
  {
    Sidebar.SlideUiToSidebarState();
  }

  [Command("sidebar slide out", "", true)]
  public static void SidebarSlideOut()
  {
    Sidebar.SlideUiToLobbyState();
  }

  [Command("memory print", "prints memory stats", true)]
  public static void CudlrMemoryPrint()
  {
    FC.Debug.Log(Brain.instance.GetMemoryDebugMessage());
  }

  [Command("memory warning", "send memory warning message", true)]
  public static void CudlrMemoryWarning()
  {
    // Simulates the memory-warning callback by passing null. It then collects fresh stats with
    // false and prints them, so the log shows the state right after the warning was handled.
    Brain.instance.ReceivedMemoryWarning(null);
    Brain.instance.CollectMemoryStats(false);
    FC.Debug.Log(Brain.instance.GetMemoryDebugMessage());
  }

  [Command("memory crash", "keeps allocating memory until...", true)]
  public static void CudlrMemoryCrash()
  {
    // Runs on Brain so the allocation loop can yield between batches instead of freezing the
    // frame.
    Brain.instance.StartCoroutine(MemoryCrashCor());
  }

  static IEnumerator MemoryCrashCor()
  {
    FC.Debug.Log("MemoryCrashCor");

    var sb = new StringBuilder();
    var list = new List<string>();

    // Every 100 iterations, starting at i = 0, it logs memory stats and yields one frame. The
    // yielded value 1 is not a special wait object, so Unity resumes on the next frame.
    for(int i = 0; i < int.MaxValue; i++) {
      if(i % 100 == 0) {
        FC.Debug.Log("i=" + i + " - " + Brain.instance.GetMemoryDebugMessage());
        yield return 1;
      }

      try {
        // The StringBuilder is never cleared, so each ToString copies every line appended so far,
        // and the list keeps every copy. After n lines the list holds strings of 1, 2, ... n
        // lines, so memory grows roughly with n squared.
        sb.AppendFormat("!! {0},{1},{2},{3} !!\n", i, i * 2, Mathf.Pow(i, 2), int.MaxValue - i);
        list.Add(sb.ToString());
      } catch {
        FC.Debug.Log("MemoryCrashCor .... BOOOM!!");
      }
    }
  }

  [Command("unload assets", "", true)]
  public static void UnloadAssets()
  {
    // Calls UnloadAssets with 0f and true, passed exactly as written.
    UiManager.instance.UnloadAssets(0f, true);
  }

  [Command("skus", "prints all the skus you know about", true)]
  public static void CudlrPrintSkus()
  {
    // Logs each known SKU with its stored price value, in dictionary order.
    foreach(var kvp in IapManager.instance._skuPrices) {
      FC.Debug.LogFormat("{0} => {1}", kvp.Key, kvp.Value);
    }
  }

  [Command("test purchase mode", "toggles the test purchase mode", true)]
  public static void TestPurchaseMode()
  {
    // Flips the static flag and logs the new value. It is not saved here.
    IapManager._testPurchaseMode = !IapManager._testPurchaseMode;
    FC.Debug.Log("IapManager._testPurchaseMode = " + IapManager._testPurchaseMode);
  }

  [Command("purchase", "purchase <sku> <payload (optional)>", true)]
  public static void Purchase(string[] args)
  {
    // One word purchases the SKU with a null payload, and two words pass the second word as the
    // payload. Null, zero words or three or more words log "invalid args".
    if(args != null && args.Length == 1) {
      IapManager.instance.PurchaseSku(args[0], null);
    } else if(args != null && args.Length == 2) {
      IapManager.instance.PurchaseSku(args[0], args[1]);
    } else {
      FC.Debug.LogError("invalid args");
    }
  }

  [Command("clear purchase tracking", "clears the purchase tracking events", true)]
  public static void PurchaseTracking_ClearOld()
  {
    PurchaseTrackingEventStorageManager.PurchaseTracking_ClearOld();
  }

  [Command("view purchase tracking", "views the purchase tracking events", true)]
  public static void PurchaseTracking_View()
  {
    // Lists the pending IAP events held in the persisted data log, one key and value per line.
    foreach(var kvp in DataPersister.instance._log._pendingIapEvents) {
      FC.Debug.LogFormat("{0} => {1}", kvp.Key, kvp.Value);
    }
  }

  [Command("set shady", "turns shady on|off", true)]
  public static void SetShady(string[] args)
  {
    // Only exactly one word equal to "on" turns shady on. No arguments, "ON", "1" or anything else
    // all set it to false.
    if(args != null && args.Length == 1 && args[0] == "on") {
      DataPersister.instance._data.shady = true;
    } else {
      DataPersister.instance._data.shady = false;
    }
  }

  [Command("trigger csharp exception", "c# exception", true)]
  public static void TriggerCSharpException()
  {
    // Calls ToString on a null reference on purpose, raising a NullReferenceException from inside
    // a console command.
    object test = null;
    FC.Debug.Log(test.ToString());
  }

  [Command("set llt", "sets the last loaded time in the persisted data log. for testing / debugging purposes. set it to 0 to reset it.", true)]
  public static void SetLLT(string[] args)
  {
    float llt = 0f;
    // Needs exactly one word that parses as a float under the current culture. Per the help text,
    // "set llt 0" resets the value.
    if(args == null || args.Length != 1 || !float.TryParse(args[0], out llt)) {
      FC.Debug.Log("set llt requires a float argument. 'set llt 0'");
      return;
    }
    DataPersister.instance._log.llt = llt;
    // Logged with the N4 format, so 12.5 prints as 12.5000.
    FC.Debug.Log("llt set to " + llt.ToString("N4"));
  }

  [Command("set fps", "sets the target frame rate.", true)]
  public static void SetFPS(string[] args)
  {
    int fps = 0;
    if(args == null || args.Length != 1 || !int.TryParse(args[0], out fps)) {
      FC.Debug.Log("set fps requires an int argument. 'set fps 30'");
      return;
    }
    Application.targetFrameRate = fps;
    // The engine gets the typed value as is, but CURRENT_TARGET_FPS maps -1 to 60. "set fps -1"
    // gives targetFrameRate -1 and CURRENT_TARGET_FPS 60, while "set fps 30" sets both to 30.
    Brain.CURRENT_TARGET_FPS = (fps == -1) ? 60 : fps;
    FC.Debug.Log("fps set to " + fps);
  }

  [Command("set sd", "sets the SD (standard def) status, for low quality graphics. arg1: 0=unset, -1=off, 1=on, arg2: res, qs, all (default). this lets you set the resolution, quality setting, or both", true)]
  public static void SetStandardDef(string[] args)
  {
    // args[0] goes through int.Parse with no guard and is stored under the "sd" key. Per the help
    // text, 0 means unset, -1 off and 1 on. PlayerPrefs.Save writes it out right away.
    PlayerPrefs.SetInt("sd", int.Parse(args[0]));
    PlayerPrefs.Save();

    bool doResolution = true;
    bool doQuality = true;
    // Without a second word both parts are applied. "res" applies only the resolution, "qs" only
    // the quality setting and "all" both. Any other word applies neither.
    if(args.Length >= 2) {
      doResolution = (args[1] == "all" || args[1] == "res");
      doQuality = (args[1] == "all" || args[1] == "qs");
    }
    // The first argument true is followed by the two choices computed above. The log then reads
    // "sd" back from PlayerPrefs, with 0 as the default.
    Brain.SetDevicePerfState(true, doResolution, doQuality);

    FC.Debug.Log("SD status set to: " + PlayerPrefs.GetInt("sd", 0) + ", doResolution=" + doResolution + ", doQualitySetting=" + doQuality);
  }

  [Command("force perf dialog", "forces the perf dialog to continuously try to show. arguments: on, off, 1, 0", true)]
  public static void ForcePerfDialog(string[] args)
  {
    // Resets the log's sdNotice to 0 and forces "sd" to -1 before reapplying the perf state, so
    // the dialog's inputs start from a known value.
    PersistedDataLog.GetLog().sdNotice = 0;
    PlayerPrefs.SetInt("sd", -1);
    PlayerPrefs.Save();
    // Case-insensitive "on" or exactly "1" turns forcing on, and anything else turns it off. An
    // argument is required because args[0] is read directly.
    BrainForPausing.instance._forcePerfDialog = (args[0].ToLower() == "on" || args[0] == "1");
    Brain.SetDevicePerfState(true, true, true);
    // Calls FinishFpsTimer with 2f after the perf state is reapplied.
    BrainForPausing.instance.FinishFpsTimer(2f);
  }

  [Command("set renderSonicFrontToBack", "sets the sonic Cameras to render opaque objects from Front to back on|off", true)]
  public static void renderSonicFrontToBack(string[] args)
  {
    // Only null is rejected here. An empty array reaches the else branch below and restores the
    // Default sort mode.
    if(args == null) {
      FC.Debug.Log("set fps requires an int argument. 'set renderSonicFrontToBack on'");
      return;
    }

    // Exactly one word "on" switches all three scene cameras (_3DSceneBelow, _3DSceneMid,
    // _3DSceneAbove) to front-to-back opaque sorting. Any other input sets all three back to
    // Default.
    if(args.Length == 1 && args[0] == "on") {
      Camera3DController.instance._3DSceneBelow.opaqueSortMode = UnityEngine.Rendering.OpaqueSortMode.FrontToBack;
      Camera3DController.instance._3DSceneMid.opaqueSortMode = UnityEngine.Rendering.OpaqueSortMode.FrontToBack;
      Camera3DController.instance._3DSceneAbove.opaqueSortMode = UnityEngine.Rendering.OpaqueSortMode.FrontToBack;
      FC.Debug.Log("Sonic Cameras rendering - Front to back");
    } else {
      Camera3DController.instance._3DSceneBelow.opaqueSortMode = UnityEngine.Rendering.OpaqueSortMode.Default;
      Camera3DController.instance._3DSceneMid.opaqueSortMode = UnityEngine.Rendering.OpaqueSortMode.Default;
      Camera3DController.instance._3DSceneAbove.opaqueSortMode = UnityEngine.Rendering.OpaqueSortMode.Default;
      FC.Debug.Log("Sonic Cameras rendering - Defaul");
    }
  }

  [Command("set physics", "sets the target physics timestep.", true)]
  public static void SetPhysics(string[] args)
  {
    float timestep = 0f;
    if(args == null || args.Length != 1 || !float.TryParse(args[0], out timestep)) {
      FC.Debug.Log("set physics requires a float argument. 'set physics .0333'");
      return;
    }
    // fixedDeltaTime is in seconds. For example, .0333 gives about 30 physics steps per second of
    // scaled time.
    Time.fixedDeltaTime = timestep;
    FC.Debug.Log("physics timestep set to " + timestep.ToString("N4"));
  }

  [Command("set memorytier", "sets memory tier for the device: min, med, max, auto", true)]
  public static void SetMemoryTier(string[] args)
  {
    string errMsg = "set memorytier requires a string argument. 'set memorytier min' (other options are 'max', 'med', and 'auto')";

    if(args == null || args.Length != 1) {
      FC.Debug.Log(errMsg);
      return;
    }
    FC.Debug.Log("changing memory tier to: " + args[0]);
    // Matching is exact and case-sensitive. "Min" or "MAX" fall to default and only print the
    // usage message.
    switch(args[0]) {
      case "min":
        UILobby.instance.ForceChangeMemoryTier(MemoryTier.Minimum);
        FC.Debug.Log("memory tier set to minimum");
        break;
      case "med":
        UILobby.instance.ForceChangeMemoryTier(MemoryTier.Medium);
        FC.Debug.Log("memory tier set to medium");
        break;
      case "max":
        UILobby.instance.ForceChangeMemoryTier(MemoryTier.Maximum);
        FC.Debug.Log("memory tier set to maximum");
        break;
      case "auto":
        // Auto is passed through to ForceChangeMemoryTier like the fixed tiers.
        UILobby.instance.ForceChangeMemoryTier(MemoryTier.Auto);
        FC.Debug.Log("memory tier set to maximum");
        break;
      default:
        FC.Debug.Log(errMsg);
        break;
    }
    return;
  }

  [Command("set timescale", "sets the Time.timeScale", true)]
  public static void SetTimeScale(string[] args)
  {
    float timeScale = 0f;
    // In Unity, 0.25 runs scaled time at quarter speed, 1 is normal speed and 0 stops scaled time.
    if(args == null || args.Length != 1 || !float.TryParse(args[0], out timeScale)) {
      FC.Debug.Log("set timescale requires a float argument. 'set timescale .25'");
      return;
    }
    Time.timeScale = timeScale;
    FC.Debug.Log("Time.timeScale set to " + timeScale.ToString("N4"));
  }

  [Command("force cloud sync", "forces a cloud sync", true)]
  public static void ForceCloudSync()
  {
    FC.Debug.Log("this only works in the editor, when connected to VPN!");
    // The sync work is done by the DebugButtonsHandler coroutine; this command only starts it on
    // Brain.
    Brain.instance.StartCoroutine(DebugButtonsHandler.ForceCloudSyncCor());
  }

  [Command("add facebook id", "registers a FB ID to your account", true)]
  public static void AddSocialNetworkId(string[] args)
  {
    // Registers args[0] as a Facebook ID with a null callback, so the result is not reported here.
    RemoteSaves.instance.RegisterSocialNetworkId(args[0], SocialNetworkType.Facebook, null);
  }

  [Command("find sonic", "displays sonic's current position", true)]
  public static void FindSonic()
  {
    // If the bonus game exists, only it reports the runner position. Otherwise both the running
    // animation controller and the intro animation component are checked, and each that exists
    // logs its own position.
    if(SonicBonusGame.instance != null) {
      SonicBonusGame.instance.DebugDisplayRunnerPosition();
    } else {
      if(RunningAnimationController.instance != null) {
        RunningAnimationController.instance.DebugDisplayRunnerPosition();
      }
      // GetComponent returns null when the reel holder has no SonicIntroAnimation, which the next
      // check handles.
      SonicIntroAnimation sonicAnimIntro = SlotMachine.instance._reelHolderAnimator.GetComponent<SonicIntroAnimation>();
      if(sonicAnimIntro != null) {
        sonicAnimIntro.DebugDisplayRunnerPosition();
      }
    }
  }

  [Command("set level", "Sets player level", true)]
  public static void SetLevel(string[] args)
  {
    int level = 0;
    if(args == null || args.Length != 1 || !int.TryParse(args[0], out level)) {
      FC.Debug.Log("set level requires an int argument. 'set level 15'");
      return;
    }
    // Parsing is done here. Applying the level is left to DebugSetLevel.
    DebugButtonsHandler.DebugSetLevel(level);
  }

  [Command("set pinata", "Forces a certain pinata", true)]
  public static void SetPinata(string[] args)
  {
    int pinataRank = 0;
    if(args == null || args.Length != 1 || !int.TryParse(args[0], out pinataRank)) {
      FC.Debug.Log("set pinata requires an int argument. 'set pinata 5'");
      return;
    }
    // ForcePinataRank gets the parsed int as is, with no range check here.
    PinataUpgradeManager.ForcePinataRank(pinataRank);
  }

  [Command("give trophies", "Give all cards for a list of trophies", true)]
  public static void GiveTrophies(string[] args)
  {
    // Every word must parse as an int before anything is granted. "give trophies 5 x 11" stops at
    // "x" and grants nothing, not even stage 5.
    List<int> trophyStages = new List<int>();
    if(args == null || args.Length == 0) {
      FC.Debug.Log("give trophies requires int arguments. 'give trophies 5 8 11'");
      return;
    }
    for(int i = 0, iMax = args.Length; i < iMax; i++) {
      int stage;
      if(!int.TryParse(args[i], out stage)) {
        FC.Debug.Log("give trophies requires int arguments. 'give trophies 5 8 11'");
        return;
      }
      trophyStages.Add(stage);
    }
    // The cards are granted first, then the grant window is shown with the SpinCards type.
    CardManagerModel.DebugGiveAllCardsForTrophy(trophyStages);
    UiManager.instance.ShowTrophyCardGrantWindow(TrophyCardGrantWindow.GrantType.SpinCards);
  }

  [Command("give partial trophies", "Give all cards for a list of trophies except the most common one", true)]
  public static void GivePartialTrophies(string[] args)
  {
    List<int> trophyStages = new List<int>();
    if(args == null || args.Length == 0) {
      FC.Debug.Log("give partial trophies requires int arguments. 'give partial trophies 5 8 11'");
      return;
    }
    for(int i = 0, iMax = args.Length; i < iMax; i++) {
      int stage;
      if(!int.TryParse(args[i], out stage)) {
        FC.Debug.Log("give partial trophies requires int arguments. 'give partial trophies 5 8 11'");
        return;
      }
      trophyStages.Add(stage);
    }
    // Parsing is the same as give trophies. Only the model call differs, granting all but one card
    // per stage.
    CardManagerModel.DebugGiveAllButOneForTrophy(trophyStages);
    UiManager.instance.ShowTrophyCardGrantWindow(TrophyCardGrantWindow.GrantType.SpinCards);
  }

  [Command("give cards", "Give a list of specific cards", true)]
  public static void GiveCards(string[] args)
  {
    List<int> cardIds = new List<int>();
    if(args == null || args.Length == 0) {
      FC.Debug.Log("give cards requires int arguments. 'give cards 12 40 6'");
      return;
    }
    for(int i = 0, iMax = args.Length; i < iMax; i++) {
      int id;
      if(!int.TryParse(args[i], out id)) {
        FC.Debug.Log("give cards requires int arguments. 'give cards 12 40 6'");
        return;
      }
      cardIds.Add(id);
    }
    // The card IDs are sent in the order typed, then the same SpinCards grant window opens.
    CardManagerModel.DebugGiveSpecificCard(cardIds);
    UiManager.instance.ShowTrophyCardGrantWindow(TrophyCardGrantWindow.GrantType.SpinCards);
  }

  [Command("sssi", "Set Server Spin Index", true)]
  public static void SetServerSpinIndex(string[] args)
  {
    int spinIndex = 0;
    if(args == null || args.Length != 1 || !int.TryParse(args[0], out spinIndex)) {
      FC.Debug.Log("sssi requires an int argument. 'sssi 5'");
      return;
    }
    FC.Debug.Log("SetServerSpinIndex: " + spinIndex);
    // Sets the server spin index, then raises numSpins to at least that index. With numSpins 3,
    // "sssi 5" makes it 5, while numSpins 10 stays 10.
    ServerSpinsManager.SetIndex(spinIndex);

    if(Brain.instance._pd.numSpins < spinIndex) {
      Brain.instance._pd.numSpins = spinIndex;
    }
  }

  [Command("dump spin", "dumps the last spin to json, or the spin number: dump spin 22", true)]
  public static void DumpSpin(string[] args)
  {
    ServerSpin spin = null;
    // With no arguments it dumps the current spin. Otherwise args[0] goes through int.Parse as a
    // spin index.
    if(args == null || args.Length == 0) {
      spin = ServerSpinsManager.GetCurrentSpin();
    } else {
      spin = ServerSpinsManager.GetSpinAtIndex(int.Parse(args[0]));
    }

    // The spin is dereferenced directly, so a lookup that finds no spin throws here, before
    // anything is logged.
    string msg = spin.GetJsonDump();

    FC.Debug.Log("spin: " + spin.ToString());
    FC.Debug.Log(msg);
  }

  [Command("replay spin", "takes the input json, creates a spin from it, and plays it back next time you spin", true)]
  public static void ReplaySpin(string[] args)
  {
    // The words are rejoined with single spaces, and single quotes become double quotes so JSON
    // can be typed with single quotes. {'a':1} becomes {"a":1}.
    string json = string.Join(" ", args);
    json = json.Replace("'", "\"");

    // JsonFx builds a ServerSpin from the text. AddDebugSpin queues it for the next spin, as the
    // help text says.
    ServerSpin spin = JsonReader.Deserialize<ServerSpin>(json);
    ServerSpinsManager.AddDebugSpin(spin);
  }

  [Command("load scene", "loads a scene from the scenes baked into the build", true)]
  public static void LoadScene(string[] args)
  {
    if(args == null || args.Length != 1) {
      FC.Debug.Log("load scene requires a string argument. 'load scene art test 01'");
      return;
    }

    FC.Debug.Log("Application.LoadLevel: " + args[0]);
    // Uses Application.LoadLevel with the single word as the scene name.
    Application.LoadLevel(args[0]);
  }

  [Command("set quality", "sets the quality level (0, 1, 2, 3, etc)", true)]
  public static void SetQuality(string[] args)
  {
    int level = 0;
    if(args == null || args.Length != 1 || !int.TryParse(args[0], out level)) {
      FC.Debug.Log("set quality requires an int argument. 'set quality 1'");
      return;
    }

    FC.Debug.Log("QualitySettings.SetQualityLevel: " + level);
    // The second argument true tells Unity to also apply expensive changes such as anti-aliasing.
    QualitySettings.SetQualityLevel(level, true);
  }

  [Command("local notifs", "triggers local notifs in 15-60 seconds", true)]
  public static void LocalNotifs()
  {
    // Only sets the static flag; BrainForPausing does the scheduling.
    BrainForPausing._testNotifs = true;
  }

  [Command("local notif custom", "args are (notifId, delaySeconds, title, message, coinReward=0)", true)]
  public static void LocalNotifsCustom(string[] args)
  {
    // Argument order is notifId, delaySeconds, title, message, coinReward. args[4] is read
    // unconditionally, so all five words are needed. A non-numeric reward parses to 0.
    double coin_reward = 0d;
    double.TryParse(args[4], out coin_reward);

    // notifId goes through int.Parse, so a non-integer ID throws before anything is scheduled.
    DeviceNotifs.NotifInfo info = new DeviceNotifs.NotifInfo {
      notifId = int.Parse(args[0]),
      title = args[2],
      message = args[3],
      coinReward = coin_reward
    };

    // The UTNotifications manager schedules the notification after args[1] seconds, using the
    // title, message and ID from the info, a null payload and a null actions list.
    Manager.Instance.ScheduleNotification(int.Parse(args[1]),
      info.title,
      info.message,
      info.notifId,
      (IDictionary<string, string>)null, // payload
      "cymerio", // category
      1,
      (ICollection<Button>)null  // actions
    );

  }

  [Command("required update", "show the required update dialog", true)]
  public static void RequiredUpdate()
  {
    // Sets the force-update flag before CheckVersion so the version check sees it.
    RemoteSaves._forceUpdate = true;
    RemoteSaves.instance.CheckVersion();
  }

  [Command("optional update", "show the optional update dialog", true)]
  public static void OptionalUpdate()
  {
    // Sets _uo to int.MaxValue, then shows the optional dialog. If a dialog instance already
    // exists, it is reused and given the Optional mode instead of opening a second one.
    TuningDataManager._data._uo = int.MaxValue;
    if(UpdateDialog.instance == null) {
      UiManager.instance.ShowUpdateDialog(UpdateDialog.Mode.Optional);
    } else {
      UpdateDialog.instance.SetData(UpdateDialog.Mode.Optional);
    }
  }

  [Command("fb connect", "connect to facebook", true)]
  public static void ConnectFacebook()
  {
    // Both callbacks only log. The trailing false is passed through to FacebookLogin.
    SocialNetworkFacebook.FacebookLogin((string name, string id) => {
      FC.Debug.Log("Cudlr: FB connect success! firstName=" + name + ", id=" + id);
    }, (string s) => {
      FC.Debug.LogError("Cudlr: FB connect error! " + s);
    }, false);
  }

  [Command("reset forced wins", "resets stats related to forced wins, you need to restart the game after this", true)]
  public static void ResetForcedWins()
  {
    // Zeroes the five win and bonus counters in the live save data. Per the help text, the game
    // must be restarted for the reset to take effect.
    var p = DataPersister.instance._data;
    p.wins = 0;
    p.bigWins = 0;
    p.scatterMatches = 0;
    p.bonusCounters = 0;
    p.bonusGamesPlayed = 0;

    FC.Debug.Log("ResetForcedWins: done");
  }

  [Command("camera change clear flags", "change clear flags on a camera (flags are: SolidColor, Depth, Nothing, Skybox): example: change clear flags SolidColor tk2dCamera - reels", true)]
  public static void ChangeClearFlags(string[] args)
  {
    // args[0] is the flag name and the rest is the object name. "Depth Main Camera" gives flags
    // "Depth" and the object "Main Camera".
    string flags = args[0];

    // GetRange(1, Length - 1) drops the first word, and the FindObject overload rejoins the
    // remaining words with spaces.
    GameObject go = FindObject(new List<string>(args).GetRange(1, args.Length - 1).ToArray());
    if(go != null) {
      var cam = go.GetComponent<Camera>();
      if(cam != null) {
        var old = cam.clearFlags;
        // Enum.Parse is case-sensitive and throws on an unknown name. Nothing changes if the
        // object or its Camera is missing.
        cam.clearFlags = (CameraClearFlags)System.Enum.Parse(typeof(CameraClearFlags), flags);
        FC.Debug.Log("camera changed from clear flags " + old + " to " + cam.clearFlags);
      }
    }
  }

  [Command("camera change depth", "change depth on a camera: example: camera change depth 3 tk2dCamera - reels", true)]
  public static void ChangeDepth(string[] args)
  {
    // float.Parse runs before the lookup, so a non-numeric depth throws before any object is
    // searched.
    float depth = float.Parse(args[0]);

    GameObject go = FindObject(new List<string>(args).GetRange(1, args.Length - 1).ToArray());
    if(go != null) {
      var cam = go.GetComponent<Camera>();
      if(cam != null) {
        var old = cam.depth;
        cam.depth = depth;
        FC.Debug.Log("camera changed from depth " + old.ToString("N4") + " to " + cam.depth.ToString("N4"));
      }
    }
  }

  [Command("camera info", "camera info for all cameras", true)]
  public static void CameraInfo(string[] args)
  {
    // Logs each Camera found with its index, active state, depth, clear flags, clip planes to two
    // decimals and name. The camera itself is passed as a second argument to the log call.
    var cameras = GameObject.FindObjectsOfType<Camera>();
    for(int i = 0, iMax = cameras.Length; i < iMax; i++) {
      var cam = cameras[i];
      FC.Debug.Log(
        "cam " + i +
        ": active=" + cam.gameObject.activeInHierarchy +
        ", depth=" + cam.depth +
        ", clear=" + cam.clearFlags +
        ", clipPlanes=(" + cam.nearClipPlane.ToString("N2") + " to " + cam.farClipPlane.ToString("N2") +
        "), name=" + cam.name, cam
      );
    }
  }

  [Command("canvas info", "canvas info for all canvases", true)]
  public static void CanvasInfo(string[] args)
  {
    // Same pattern as camera info, for every Canvas found. The render camera's name prints as
    // "null" when worldCamera is not set.
    var canvases = GameObject.FindObjectsOfType<Canvas>();
    for(int i = 0, iMax = canvases.Length; i < iMax; i++) {
      var c = canvases[i];
      FC.Debug.Log(
        "canvas " + i +
        ": active=" + c.gameObject.activeInHierarchy +
        ", renderMode=" + c.renderMode +
        ", sortLayer=" + c.sortingLayerName +
        ", sortOrder=" + c.sortingOrder +
        ", renderOrder=" + c.renderOrder +
        ", renderCam=" + (c.worldCamera == null ? "null" : c.worldCamera.name) +
        ", name=" + c.name, c
      );
    }
  }

  [Command("find missing scripts", "finds all missing scripts in the current hierarchy", true)]
  public static void FindMissingScripts()
  {
    // In Unity, a component slot whose script cannot be loaded comes back from GetComponents as
    // null. On the first null, the object's path and its working components are logged, then break
    // moves to the next object, so each object is reported once.
    GameObject[] gos = GameObject.FindObjectsOfType<GameObject>();
    foreach(var go in gos) {
      MonoBehaviour[] components = go.GetComponents<MonoBehaviour>();
      foreach(var c in components) {
        if(c == null) {
          FC.Debug.LogWarning("MISSING COMPONENT! go = " + go.transform.GetFullHierarchyPath());
          foreach(var c2 in components) {
            if(c2 != null) {
              FC.Debug.LogWarning(" working component: " + c2.GetType());
            }
          }
          break;
        }
      }
    }
  }

  [Command("set reel edit", "run this to enable reel edit, so you can trigger hard to reproduce situations, especially on your final free spin", true)]
  public static void SetReelEdit(string[] args)
  {
    // No arguments or "on" enables reel edit, and any other word disables it. Unlike set shady,
    // the default with no arguments is on.
    if(args == null || args.Length == 0 || args[0] == "on") {
      SlotMachine.instance.SetReelEditMode(true);
    } else {
      SlotMachine.instance.SetReelEditMode(false);
    }
  }

  [Command("show flags", "shows your tuning flags", true)]
  public static void ShowFlags()
  {
    // Prints all tuning flags on one line, separated by ", ".
    FC.Debug.LogWarning(string.Join(", ", TuningDataManager._data._flags));
  }

  [Command("test logging", "", true)]
  public static void TestLogging()
  {
    // Writes one message per level through both the FC logger and UnityEngine.Debug, for comparing
    // how each one is captured.
    FC.Debug.Log("FC log");
    FC.Debug.LogWarning("FC log warning");
    FC.Debug.LogError("FC log error");
    Debug.Log("UnityEngine log");
    Debug.LogWarning("UnityEngine log warning");
    Debug.LogError("UnityEngine log error");
  }

  [Command("change account age", "change account age by the number of hours you put in (negative or positive). change account age -5", true)]
  public static void ChangeAccountAge(string[] args)
  {
    // startedDate is moved back by the given hours, so positive hours make the account older. "5"
    // adds five hours of age and "-5" removes five, as shown in the before and after logs.
    double hours = double.Parse(args[0]);
    FC.Debug.Log("change account age: " + hours.ToString("N2") + ", age before: " + ServerTimeManager.instance.GetServerTimeUtcNow().Subtract(DataPersister.instance._data.startedDate));
    DataPersister.instance._data.startedDate = DataPersister.instance._data.startedDate.AddHours(-hours);
    FC.Debug.Log("change account age: " + hours.ToString("N2") + ", age after : " + ServerTimeManager.instance.GetServerTimeUtcNow().Subtract(DataPersister.instance._data.startedDate));
  }

  [Command("change client time", "change time on the client by the number of hours you put in (negative or positive). not everything will be effected by this. change client time -5.25", true)]
  public static void ChangeServerTime(string[] args)
  {
    // The offset accumulates in serverTimeHoursMod, and server time becomes real UTC now plus the
    // total. With a stored offset of 2, entering -5.25 gives -3.25, so server time is set 3h15m
    // behind now.
    double hours = double.Parse(args[0]);

    FC.Debug.LogWarning("change client time: " + hours.ToString("N2") + " hours. time before: " + DataPersister.instance._log.serverTimeHoursMod + " hours offset, " + ServerTimeManager.instance.GetServerTimeUtcNow());
    DataPersister.instance._log.serverTimeHoursMod += hours;
    ServerTimeManager.instance.SetServerTime(DateTime.UtcNow.AddHours(DataPersister.instance._log.serverTimeHoursMod));
    FC.Debug.LogWarning("change client time: " + hours.ToString("N2") + " hours. time after: " + DataPersister.instance._log.serverTimeHoursMod + " hours offset, " + ServerTimeManager.instance.GetServerTimeUtcNow());

    // Runs the resume-from-pause path after the clock change, so code that checks time on resume
    // sees the new time.
    BrainForPausing.instance.BackFromPause();
  }

  [Command("change server time", "change time on the server by the number of hours you put in (negative or positive). this will affect promos and daily challenges only, not tournaments. change server time -5.25", true)]
  public static void ChangePromoTime(string[] args)
  {
    // The hours are parsed up front, so bad input throws before the request starts. The HTTP round
    // trip runs as a coroutine on Brain.
    double hours = double.Parse(args[0]);
    Brain.instance.StartCoroutine(ChangePromoTimeCor(hours));
  }

  /// <summary>
  /// Callback registered in ChangePromoTimeCor; it logs the server time once it has been set.
  /// </summary>
  static void OnSetServerTime()
  {
    FC.Debug.LogWarning("change server time: NewServerTime=" + ServerTimeManager.instance.GetServerTimeUtcNow());
  }

  static IEnumerator ChangePromoTimeCor(double hours)
  {
    // The hours are formatted with "R" (round-trip), so the exact double typed is sent in the
    // query string.
    string url = RemoteSaves.SAVE_HOST + "/PersonalPromo/AddDateHourOffset?hours=" + hours.ToString("R");

    WWW www = new WWW(url);
    // Yielding the WWW suspends the coroutine until the request completes.
    yield return www;

    // Changes are applied only when there is no error and the body parses as a double. Any other
    // outcome ends the coroutine without logging.
    if(www.error.IsEmpty()) {
      double newOffsetHours = 0d;
      if(double.TryParse(www.text, out newOffsetHours)) {
        FC.Debug.LogWarning("change promo time: new server hours offset = " + newOffsetHours + ", ExpectedNewServerTime=" + DateTime.UtcNow.AddHours(newOffsetHours) + ", OldServerTime=" + ServerTimeManager.instance.GetServerTimeUtcNow());
        // Replaces the client offset with the value the server returned, rather than adding to it,
        // so both sides hold the same offset.
        DataPersister.instance._log.serverTimeHoursMod = newOffsetHours;
        PromoManager.ResetSaveTimer();
        PromoManager.ResetState();
        // The callback is registered before the save, then the data is saved with all three flags
        // true.
        ServerTimeManager.instance.AddOnSetServerTimeCb(OnSetServerTime, true);
        DataPersister.instance.SaveData(true, true, true);
      }
    }
  }

  [Command("reset times", "reset server time on the client and server promo time back to default.", true)]
  public static void ResetTimes()
  {
    // Passes the negated current offset, so the accumulated offset returns to zero. With an offset
    // of -3.25 it passes "3.25", and -3.25 + 3.25 = 0.
    ChangeServerTime(new string[] { (-DataPersister.instance._log.serverTimeHoursMod).ToString() });
    // The client offset is zeroed synchronously above; the server offset is reset by this
    // coroutine afterwards.
    Brain.instance.StartCoroutine(ResetPromoTimeCor());
  }

  static IEnumerator ResetPromoTimeCor()
  {
    string url = RemoteSaves.SAVE_HOST + "/PersonalPromo/AddDateHourOffset?reset=1";

    WWW www = new WWW(url);
    yield return www;

    // Logs the URL, error and body on every outcome, before the success check.
    FC.Debug.Log(url + ": " + www.error + (string.Empty) + www.text);
    if(www.error.IsEmpty()) {
      double newOffsetHours = 0d;
      // On success it resets the promo timer and state and saves. serverTimeHoursMod is not set
      // here because ResetTimes already zeroed it through ChangeServerTime.
      if(double.TryParse(www.text, out newOffsetHours)) {
        FC.Debug.LogWarning("reset times: new server hours offset = " + newOffsetHours + ", date = " + DateTime.UtcNow.AddHours(newOffsetHours));
        PromoManager.ResetSaveTimer();
        PromoManager.ResetState();
        DataPersister.instance.SaveData(true, true, true);
      }
    }
  }

  /// <summary>
  /// Public switch for tracking-event logs, set by the show tracking command.
  /// </summary>
  public static bool _trackingLogs = false;

  [Command("show tracking", "set cudlr tracking event logs. 0 = off, 1 = on", true)]
  public static void SetDebugTracking(string[] args)
  {
    // Only exactly "0" or "1" is accepted. Any other input, including no arguments, prints the
    // usage line and leaves the flag as it was.
    if(args != null && args.Length == 1) {
      if(args[0] == "0") {
        _trackingLogs = false;
        FC.Debug.Log("tracking event logs off");
        return;
      } else if(args[0] == "1") {
        _trackingLogs = true;
        FC.Debug.Log("tracking event logs on");
        return;
      }
    }

    FC.Debug.Log("must include argument. 0 = off, 1 = on");
  }

  // object cache
  static Dictionary<string, GameObject> _goCache = new Dictionary<string, GameObject>();

  /// <summary>
  /// Rejoins the console words with single spaces, so names containing spaces can be typed as
  /// several words.
  /// </summary>
  static GameObject FindObject(string[] args)
  {
    string go_name = string.Join(" ", args);
    return FindObject(go_name);
  }

  /// <summary>
  /// A destroyed Unity object compares equal to null. So a cached object that was destroyed, for
  /// example by a scene change, has its entry removed, and a new search is made with
  /// GameObject.Find, which only finds active objects.
  /// </summary>
  static GameObject FindObject(string goName)
  {
    GameObject go;
    bool fresh = false;
    // A miss in TryGetValue also leaves go null, so both a miss and a destroyed object reach the
    // search below.
    if(_goCache.TryGetValue(goName, out go) && go == null) {
      _goCache.Remove(goName);
    }

    if(go == null) {
      go = GameObject.Find(goName);
      fresh = true;
    }

    if(go != null) {
      FC.Debug.Log("found it! " + go.transform.GetFullHierarchyPath());

      // Only a freshly found object is added. A cache hit skips Add, which avoids a duplicate-key
      // exception.
      if(fresh) {
        _goCache.Add(goName, go);
      }
    } else {
      FC.Debug.Log("cound't find object! " + goName);
    }
    return go;
  }

  /// <summary>
  /// Returns dflt when args is null or too short. If the word is present but not an int, TryParse
  /// sets val to 0, so ["x"] with dflt 5 returns 0, not 5.
  /// </summary>
  static int SafeGetIntArg(string[] args, int idx, int dflt = 0)
  {
    int val = dflt;
    if(args != null && args.Length > idx) {
      int.TryParse(args[idx], out val);
    }
    return val;
  }

  [Command("grant coins", "grants coins. grant coins 9999", true)]
  public static void ShowIncentVideo(string[] args)
  {
    // double.Parse reads the amount. The credits are added first, then a reward dialog shows that
    // amount.
    double coins = double.Parse(args[0]);
    Brain.instance._credits.AddCredits(coins);
    UiManager.instance.ShowRewardDialog("CUDLR Gift", coins, true);
  }

  [Command("reset challenges", "resets your challenges so you can collect them again", true)]
  public static void ResetChallenges(string[] args)
  {
    // Replaces the collected set with an empty one, then rechecks completion so finished
    // challenges can be collected again.
    DataPersister.instance._data._dailyChallengeCollected = new HashSet<string>();
    DailyChallengeManager.CheckForComplete();
  }

  [Command("set weekly challenge points", "sets your weekly challenge points to X Y. x = total points, y = already spent. ex: 599 0 or 999 900", true)]
  public static void SetWeeklyChallengePoints(string[] args)
  {
    // Per the help text, wcp is total points and wcpc the points already spent, both wrapped as
    // ObscuredInt. "999 900" leaves 99 unspent.
    DataPersister.instance._data.wcp = (ObscuredInt)int.Parse(args[0]);
    DataPersister.instance._data.wcpc = (ObscuredInt)int.Parse(args[1]);

    // Re-initializes the view only if it is open, so the new points show at once.
    if(WeeklyChallengeView._instance != null) {
      WeeklyChallengeView._instance.Init();
    }
  }

  [Command("open url", "opens the url", true)]
  public static void OpenUrl(string[] args)
  {
    // Passes args[0] to Application.OpenURL as typed.
    Application.OpenURL(args[0]);
  }

  [Command("set payline width", "sets the payline width (in pixels) set payline width 10", true)]
  public static void SetPaylineWidth(string[] args)
  {
    float widthInPixels = 0f;
    if(args == null || args.Length != 1 || !float.TryParse(args[0], out widthInPixels)) {
      FC.Debug.Log("set payline width requires a float argument. 'set payline width 10'");
      return;
    }
    FC.Debug.Log("PaylineVectrosity._realPaylineWidthPixels: " + widthInPixels);
    // Writes the width straight into the static field. The log line shows the new value.
    PaylineVectrosity._realPaylineWidthPixels = widthInPixels;
  }

  [Command("get payline info", "returns payline size", true)]
  public static void GetPaylineInfo(string[] args)
  {
    FC.Debug.Log("PaylineVectrosity._realPaylineWidthPixels: " + PaylineVectrosity._realPaylineWidthPixels);
  }

  [Command("get screen info", "returns screen information", true)]
  public static void GetScreenInfo(string[] args)
  {
    // Screen.dpi can be 0 on platforms where Unity cannot determine it.
    FC.Debug.Log("Width: " + Screen.width + ", Height: " + Screen.height + ", DPI: " + Screen.dpi);
  }

  [Command("get tq status", "returns the data about your current timed quests", true)]
  public static void GetTimedQuestStatus(string[] args)
  {
    // A missing manager and a manager with no active quests both get the same message, and nothing
    // is displayed.
    if(TimedEventQuestsManager.instance == null || !TimedEventQuestsManager.instance.HasActiveQuests()) {
      FC.Debug.Log("No Timed Quests running or you aren't loaded into the event yet!");
      return;
    }
    TimedEventQuestsManager.instance.DebugDisplayQuestData();
  }

  [Command("set tq level", "sets your level in timed quests. zero indexed (level 1 is 0)", true)]
  public static void SetTimedQuestLevel(string[] args)
  {
    if(TimedEventQuestsManager.instance == null) {
      FC.Debug.Log("No Timed Quests running!");
      return;
    }

    int tier = 0;
    // The level is zero-indexed: 0 is level 1.
    if(args == null || args.Length != 1 || !int.TryParse(args[0], out tier)) {
      FC.Debug.Log("set tq level requires an int argument. 'set tq level 1'");
      return;
    }
    TimedEventQuestsManager.instance.DebugSetTimedQuestLevel(tier);
  }

  [Command("complete tq", "completes one of your specific quests", true)]
  public static void CompleteTimedQuest(string[] args)
  {
    if(TimedEventQuestsManager.instance == null) {
      FC.Debug.Log("No Timed Quests running!");
      return;
    }

    int questLevel = 0;
    if(args == null || args.Length != 1 || !int.TryParse(args[0], out questLevel)) {
      FC.Debug.Log("complete tq requires an int argument. 'complete tq 1'");
      return;
    }
    // Negative indexes are rejected here. The upper bound is left to DebugCompleteQuest.
    if(questLevel < 0) {
      FC.Debug.Log("complete tq arg must be >= 0");
      return;
    }
    TimedEventQuestsManager.instance.DebugCompleteQuest(questLevel);
  }

  [Command("show error dialog", "", true)]
  public static void ShowErrorDialog(string[] args)
  {
    // The type goes through int.Parse. Values 1 to 5 pick a dialog below, and any other number
    // shows nothing.
    int eType = int.Parse(args[0]);
    Brain.instance.StartCoroutine(ShowErrorDialogCor(eType));
  }

  static IEnumerator ShowErrorDialogCor(int type)
  {
    // If test mode is already on, it is cleared and the routine waits 2 seconds before showing the
    // dialog. Test mode is set back on at the end in every case, including an unmatched type.
    if(DownloadingAndErrorDialog._testMode) {
      DownloadingAndErrorDialog._testMode = false;
      yield return new WaitForSeconds(2f);
    }
    switch(type) {
      case 1:
        Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "trying to open coin store without tuning data");
        break;
      case 2:
        Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad, UiManager.instance.GetCloudSyncSaveInfoString("loading save"));
        break;
      case 3:
        Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.NoInternet, "server connection failed");
        break;
      case 4:
        Brain.instance.ShowGenericInfoMessage("Hello Player, this is a generic info message for giving you valuable information.");
        break;
      case 5:
        Brain.instance.ShowGenericErrorMessage("Hello Player, this is a generic error message for giving you valuable error information.");
        break;
    }
    DownloadingAndErrorDialog._testMode = true;
  }

  [Command("debug credit balance", "turns on logging every spin for your credit balance view vs model vs tracking", true)]
  public static void EnableCreditBalanceDebug()
  {
    // Only turns the logging on; this command never turns it off.
    SlotMachine.instance._creditBalanceDebug = true;
  }

  [Command("dtf stop", "stops all tuning rules, turns them off.", true)]
  public static void DTF_ConsumeAllTriggers()
  {
    // Per the help text, this turns every tuning rule off by consuming all pending triggers.
    DynamicTuningFeatureManager.instance.ConsumeAllTriggers();
  }

  [Command("dtf nextspin", "sets all rules that are on to trigger on the next spin.", true)]
  public static void DTF_NextSpin()
  {
    // Makes every rule that is on trigger on the next spin.
    DynamicTuningFeatureManager.instance.SetImmediateTrigger();
  }

  [Command("forcedwin nextspin", "sets the active forced win to trigger the next spin", true)]
  public static void ForcedWin_NextSpin()
  {
    // Reaches the forced-win trigger through Brain's slot machine model.
    Brain.instance._slotMachineModel._symbolCollectionManagerModel.TriggerForcedWinNextSpin();
  }

  [Command("dtf skipdays", "fakes your last played date so it thinks this many days have elapsed since the last time you played.", true)]
  public static void DTF_AdvanceDays(string[] args)
  {
    // The day count goes through int.Parse and is passed to AdvanceLastPlayedDate.
    DynamicTuningFeatureManager.instance.AdvanceLastPlayedDate(int.Parse(args[0]));
  }

  [Command("DownloadManagerDebugLogs", "toggles the download manager debug logs", true)]
  public static void DownloadManagerDebugLogs()
  {
    // Toggles the static flag each call, with no log of the new value.
    DownloadManager._debugLogs = !DownloadManager._debugLogs;
  }

  [Command("fb init", "runs FB.Init()", true)]
  public static void FacebookInit()
  {
    SocialNetworkFacebook.FacebookInit();
  }

  [Command("fb deeplink", "runs SocialNetworkFacebook.GotDeepLink()", true)]
  public static void GotDeepLink(string[] args)
  {
    // args[0] is passed as the deep-link string with no length check, so one word is required.
    SocialNetworkFacebook.GotDeepLink(args[0]);
  }
}
