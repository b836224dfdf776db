/*
 * StartGame builds a small scene per test: save data, a fake brain, the UI manager, audio, the
 * loader and a window manager. WindowPrefab registers empty windows by name, and EngineLoop
 * advances frames or seconds. With these the tests check window queue rules, the store's purchase
 * checks and revenue events, a cancelled Facebook login and console commands. Brain's static flags
 * are captured when each test's instance is built and restored in Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using com.adjust.sdk;
using DeltaDNA;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The window queue, delayed calls, text proxies, the store, the Facebook login, the debug
	/// console and purchase analytics, run on the engine stand-in.
	/// </summary>
	public class WindowsAndServicesTests : TestEngine
	{
		/// <summary>
		/// Brain's loaded flags and target fps are static. These copies let Dispose undo what
		/// StartGame and the fps command change.
		/// </summary>
		readonly bool _fullyLoadedBefore = Brain._fullyLoaded;
		readonly bool _brainLoadedBefore = Brain._loaded;
		readonly int _targetFpsBefore = Brain.CURRENT_TARGET_FPS;

		DataPersister _dp;

		public override void Dispose()
		{
			base.Dispose();
			Brain._fullyLoaded = _fullyLoadedBefore;
			Brain._loaded = _brainLoadedBefore;
			Brain.CURRENT_TARGET_FPS = _targetFpsBefore;
		}

		// ---- the scene a test needs, as the game's prefabs would hold it ----

		/// <summary>
		/// Save data, the brain, the UI manager, audio, the loader and the window manager, with the
		/// game fully loaded (or not), after the first frame.
		/// </summary>
		void StartGame(bool fullyLoaded = true)
		{
			// While this is false, shown requests wait, as the blocks test relies on.
			Brain._fullyLoaded = fullyLoaded;
			_dp = new DataPersister { _data = new PersistedData { guid = "player-guid" }, _log = new PersistedDataLog(), _loadedData = true };

			Brain brain = new GameObject("Brain").AddComponent<Brain>();
			brain._fakeBrain = true;
			brain._pd = _dp._data;

			GameObject uiGo = new GameObject("UiManager");
			uiGo.SetActive(false);
			UiManager.instance = uiGo.AddComponent<UiManager>();
			UiManager.instance._uiButtons = new List<tk2dFcButtonWrapper>();

			GameObject audioGo = new GameObject("AudioPlayer");
			audioGo.AddComponent<AudioPlayer>()._globalAudio = audioGo.AddComponent<AudioPlayerGlobalAudio>();

			AsynchronousLoadingManager.ManageSingleton();

			WindowManager wm = new GameObject("WindowManager").AddComponent<WindowManager>();
			GameObject back = new GameObject("BackClick");
			back.transform.SetParent(wm.transform);
			wm._backClickBlock = back.AddComponent<Image>();
			wm._backClickButton = back.AddComponent<Button>();

			EngineLoop.RunFrame();
		}

		static void WindowPrefab(string path, WindowV2.TransitionType transitionIn = WindowV2.TransitionType.none)
		{
			GameObject go = new GameObject(path);
			// Registering the object under its path is what lets TryShowWindow find the window by
			// that name.
			EngineLoop.RegisterResource(path, go);
			WindowV2 window = go.AddComponent<WindowV2>();
			window._transitionIn = transitionIn;
			window._transitionOut = WindowV2.TransitionType.none;
			window._blackLayerStyle = UiManager.BlackLayer.Style.None;
		}

		static string Shown()
		{
			WindowV2 w = WindowManager.instance.GetCurrentWindow();
			return w == null ? null : w.GetName();
		}

		static string[] AllShown()
		{
			return WindowManager.instance._currentWindows.Select(w => w.GetName()).ToArray();
		}

		// ---- window manager ----

		[Fact]
		public void ForceShowStacksOnTopAndThrowAwayIsDropped_DuplicatesAreRefused()
		{
			StartGame();
			WindowPrefab("win_a");
			WindowPrefab("win_b");
			WindowPrefab("win_c");

			WindowManager.instance.TryShowWindow("win_a");
			WindowManager.instance.TryShowWindow("win_b", null, BusyBehaviour.ForceShow);
			WindowManager.instance.TryShowWindow("win_b", null, BusyBehaviour.ForceShow);
			WindowManager.instance.TryShowWindow("win_a", null, BusyBehaviour.Queue);
			WindowManager.instance.TryShowWindow("win_c", null, BusyBehaviour.ThrowAway);
			// win_b is forced on top of win_a. The second win_b and the queued win_a are refused
			// because they are already up, and win_c with ThrowAway is dropped since a window is
			// showing.
			Assert.Equal(new[] { "win_a", "win_b" }, AllShown());

			Assert.True(WindowManager.instance.TryHideAllWindows());
			EngineLoop.RunFrames(3);
			Assert.Empty(AllShown());
			Assert.False(WindowManager.instance.IsBlocked());
		}

		[Fact]
		public void QueuedWindowsShowByPriorityThenInOrder()
		{
			StartGame();
			foreach (string name in new[] { "win_a", "low_1", "high", "low_2" })
				WindowPrefab(name);

			WindowManager.instance.TryShowWindow("win_a");
			WindowManager.instance.TryShowWindow("low_1", null, BusyBehaviour.Queue, 0);
			WindowManager.instance.TryShowWindow("high", null, BusyBehaviour.Queue, 5);
			WindowManager.instance.TryShowWindow("low_2", null, BusyBehaviour.Queue, 0);

			List<string> order = new List<string>();
			// TryHideCurrentWindow returns true while there was a window to hide, and the next
			// queued one shows at once. So order records high (priority 5), then the two
			// priority-0 windows in request order, then null.
			while (WindowManager.instance.TryHideCurrentWindow())
			{
				order.Add(Shown());
				EngineLoop.RunFrame();
			}
			Assert.Equal(new[] { "high", "low_1", "low_2", null }, order);
		}

		[Fact]
		public void WindowWhosePrefabIsMissingIsDroppedAndTheNextOneShows()
		{
			StartGame();
			WindowPrefab("win_a");
			WindowPrefab("win_b");

			WindowManager.instance.TryShowWindow("win_a");
			WindowManager.instance.TryShowWindow("no_such_window");
			WindowManager.instance.TryShowWindow("win_b");
			// Hiding win_a moves the queue past the unknown name straight to win_b, and the
			// manager is not left in a loading state.
			WindowManager.instance.TryHideCurrentWindow();

			Assert.Equal(new[] { "win_b" }, AllShown());
			Assert.False(WindowManager.instance.IsLoadingState());
		}

		[Fact]
		public void RequestsWaitForLoadingAndForTheLastWindowBlock()
		{
			StartGame(fullyLoaded: false);
			WindowPrefab("win_a");
			List<bool> blockChanges = new List<bool>();
			// The callback fires only when the blocked state flips: true at the first block, false
			// at the last removal, and nothing for the second add or the first removal.
			WindowManager.instance.AddWindowBlockChangedCallback(blockChanges.Add);

			WindowManager.instance.TryShowWindow("win_a");
			EngineLoop.RunFrames(3);
			Assert.Empty(AllShown());

			WindowManager.instance.AddWindowBlock("one");
			WindowManager.instance.AddWindowBlock("two");
			Brain._fullyLoaded = true;
			EngineLoop.RunFrames(2);
			WindowManager.instance.RemoveWindowBlock("two");
			Assert.Empty(AllShown());

			// Removing the last block shows the waiting window during this call, with no frame
			// run.
			WindowManager.instance.RemoveWindowBlock("one");
			Assert.Equal(new[] { "win_a" }, AllShown());
			Assert.Equal(new[] { true, false }, blockChanges);
		}

		[Fact]
		public void DuringTheEndOfSpinFlowUnflaggedRequestsWaitForRestore()
		{
			StartGame();
			WindowPrefab("win_a");
			WindowPrefab("win_b");

			WindowManager.instance.SaveAndClearQueue();
			// After SaveAndClearQueue, a request flagged not to show during the end-of-spin flow
			// waits, while win_b with default flags shows at once. win_a keeps waiting after win_b
			// is hidden, until RestoreQueue.
			WindowManager.instance.TryShowWindow(new WindowRequest("win_a") { _showDuringEndOfSpinFlow = false });
			Assert.Empty(AllShown());
			WindowManager.instance.TryShowWindow("win_b");
			Assert.Equal(new[] { "win_b" }, AllShown());

			WindowManager.instance.TryHideCurrentWindow();
			EngineLoop.RunFrame();
			Assert.Empty(AllShown());

			WindowManager.instance.RestoreQueue();
			Assert.Equal(new[] { "win_a" }, AllShown());
		}

		[Fact]
		public void TryHideWaitsForTheOpenTransitionAndForButtonBlocks()
		{
			StartGame();
			WindowPrefab("win_a", WindowV2.TransitionType.clash);
			WindowV2 created = null;
			WindowManager.instance.TryShowWindow("win_a", w => created = w);

			Assert.True(created.TryHide());
			// While the clash transition is opening, TryHide returns true, yet the window is still
			// up half a second later.
			EngineLoop.RunFor(0.5f);
			Assert.True(created._isShown);
			Assert.Equal(new[] { "win_a" }, AllShown());

			created.AddButtonBlock("buying");
			Assert.False(created.TryHide());
			EngineLoop.RunFrame();
			Assert.True(created._isShown);

			// A button block makes a plain TryHide fail, and passing true hides the window anyway.
			Assert.True(created.TryHide(true));
			EngineLoop.RunFrame();
			Assert.Empty(AllShown());
			// This == is UnityEngine.Object's, which reports a destroyed object as null;
			// Assert.Null would test only the reference.
			Assert.True(created == null);
		}

		// ---- store ----

		const string Skus = "coins_1,1.99\ncoins_2,4.99";

		IapManager StartStore()
		{
			StartGame();
			// Fresh process: the store controller is static and outlives a scene.
			foreach (string field in new[] { "_storeController", "_storeExtensionProvider" })
				typeof(IapManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

			// Each cache line is a sku and its dollar price, so coins_1 costs 1.99 and coins_2
			// costs 4.99.
			new FCDiskUtility(true).Add(IapManager.SKUS_CACHE, Encoding.UTF8.GetBytes(Skus));
			IapManager iap = new GameObject("IapManager").AddComponent<IapManager>();
			iap.GetSkusFromCache();
			EngineLoop.RunFrames(2);
			Assert.True(iap._billingSupported);
			return iap;
		}

		[Fact]
		public void PurchaseChecksRefuseUnknownSkusMissingGuidsAndReusedReceipts()
		{
			IapManager iap = StartStore();
			List<string> failures = new List<string>();
			bool succeeded = false;
			iap.AddCallbacks(p => succeeded = true, failures.Add);

			iap.Purchase(new PurchaseRequest("coins_999"), new TrackingEvent(TrackingEventCategory.purchase));
			_dp._data.guid = string.Empty;
			iap.Purchase(new PurchaseRequest("coins_1"), new TrackingEvent(TrackingEventCategory.purchase));
			_dp._data.guid = "player-guid";
			// An unknown sku and an empty player guid each fail. The guid is put back so the third
			// case fails only because of its receipt.
			Assert.Equal(2, failures.Count);

			_dp._data.iapReceipts.Add("order-1");
			StandInStoreController.DeliverTestPurchase("coins_1", "order-1", "{\"Store\":\"test\"}");
			EngineLoop.RunFor(1f);

			Assert.Equal(3, failures.Count);
			// A receipt already in iapReceipts is refused. It adds a third failure and sets shady,
			// while the success callback never runs and nothing is owed.
			Assert.True(_dp._data.shady);
			Assert.False(succeeded);
			Assert.False(iap.HasOwedSku("coins_1"));
		}

		[Fact]
		public void VerifiedReceiptSendsRevenueToAnalyticsUnlessSandbox()
		{
			IapManager iap = StartStore();
			int adjustBefore = Adjust.TrackedEvents.Count;
			int ddnaBefore = DDNA.Instance.RecordedEvents.Count;

			iap.AddReceipt("order-test", "coins_1", new TrackingEvent(TrackingEventCategory.purchase), true);
			Assert.Equal(adjustBefore, Adjust.TrackedEvents.Count);
			// With the sandbox flag true, no event reaches either analytics service.
			Assert.Equal(ddnaBefore, DDNA.Instance.RecordedEvents.Count);

			iap.AddReceipt("order-paid", "coins_2", new TrackingEvent(TrackingEventCategory.purchase), false);
			Assert.Equal(4.99, Adjust.TrackedEvents.Last().revenue.Value, 3);
			DeltaDNA.GameEvent revenue = DDNA.Instance.RecordedEvents.Last();
			Assert.Equal("revenue", revenue.Name);
			Assert.Equal("order-paid", revenue.Parameters["receipt"]);
			// Lifetime verified spend counts both receipts, sandbox included: 1.99 + 4.99 = 6.98.
			Assert.Equal(6.98, _dp._data.lifetimeUsdSpendVerified, 3);
			Assert.False(iap.IsUniqueReceipt("order-paid"));
		}

		// ---- Facebook ----

		[Fact]
		public void CancelledFacebookLoginLeavesThePlayerLoggedOutAndReleasesTheWindowBlock()
		{
			StartGame();
			string error = null;
			bool connected = false;
			SocialNetworkFacebook.FacebookInit();
			SocialNetworkFacebook.FacebookLogin((id, token) => connected = true, e => error = e);
			// The login holds a window block while it waits for its answer.
			Assert.True(WindowManager.instance.IsBlocked());

			EngineLoop.RunFor(1f);
			Assert.NotNull(error);
			Assert.False(connected);
			Assert.False(SocialNetworkFacebook._loggedIn);
			// Within a second the cancelled answer reaches the error callback and the block is
			// released.
			Assert.False(WindowManager.instance.IsBlocked());
		}

		// ---- debug console ----

		[Fact]
		public void ConsoleSetsTimescaleAndRejectsANonNumber()
		{
			CUDLR.Server.Run("set timescale 0.25");
			EngineLoop.RunFrame();
			Assert.Equal(0.25f, Time.timeScale);

			CUDLR.Server.Run("set timescale fast");
			EngineLoop.RunFrame();
			// A word that does not parse as a number leaves the time scale at 0.25.
			Assert.Equal(0.25f, Time.timeScale);
		}

		[Fact]
		public void ConsoleSetFpsMinusOneMeansThePlatformDefaultOf60()
		{
			CUDLR.Server.Run("set fps -1");
			EngineLoop.RunFrame();
			Assert.Equal(-1, Application.targetFrameRate);
			// -1 passes to Application.targetFrameRate unchanged, while the game's own fps records
			// 60 for it.
			Assert.Equal(60, Brain.CURRENT_TARGET_FPS);
		}
	}
}
