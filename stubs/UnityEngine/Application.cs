// Stand-in for Unity's engine (UnityEngine): Application, paths, the log event, quitting and the old level-loading calls.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        [ThreadStatic] static bool _inLogCallback;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb == null || _inLogCallback) return;
            _inLogCallback = true;
            try { cb(condition, stackTrace, type); }
            catch (Exception e) { Console.Out.WriteLine("Exception in log callback: " + e); }
            finally { _inLogCallback = false; }
        }

        /// <summary>GAME_PERSISTENT_DATA_PATH when set, else a folder under the user's local application data; created when missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>GAME_DATA_PATH when set, else the Assets folder beside the program.</summary>
        public static string dataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Assets") : path;
            }
        }

        public static bool isPlaying { get { return true; } }

        /// <summary>The build's version, from the game assembly's version (major.minor, as Unity's bundle version).</summary>
        public static string version { get { return typeof(Application).Assembly.GetName().Version.ToString(2); } }

        /// <summary>The bundle identifier of a build with Unity's default company name.</summary>
        public static string identifier { get { return "com.DefaultCompany." + typeof(Application).Assembly.GetName().Name; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (System.OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (System.OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>
        /// Always reports a local-network connection in this stub, unlike Unity, which reports the
        /// device's current reachability, including NotReachable when offline.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        /// <summary>
        /// Only writes the URL to the log in this stub; Unity opens it in the system's browser or
        /// handler app.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        /// <summary>
        /// Has an empty body here, so the script never runs, unlike Unity, which evaluates it in
        /// the hosting web page.
        /// </summary>
        public static void ExternalEval(string script) { }

        public static void Quit()
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.QuitRequested = true;
            EngineLoop.CallOnAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        public static int loadedLevel { get { return SceneManagement.SceneManager.ActiveBuildIndex; } }

        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index, SceneManagement.LoadSceneMode.Single); }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Single); }

        public static AsyncOperation LoadLevelAsync(int index) { return SceneManagement.SceneManager.LoadSceneAsync(index); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }
}
