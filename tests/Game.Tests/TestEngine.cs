using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Gives each test a fresh engine stand-in and its own persistent-data folder.
	/// </summary>
	public abstract class TestEngine : IDisposable
	{
		protected readonly string _dataPath;

		protected TestEngine()
		{
			_dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_dataPath);
			Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", _dataPath);
			EngineLoop.Reset();
			// Requests go to a closed port on this machine, never to an address the code names.
			RemoteSaves._server = RemoteSaves.ServerType.Local;
			RemoteSaves._localServerCounter = 0;
			RemoteSaves._localIp = "http://127.0.0.1:9";
		}

		/// <summary>
		/// Boots through the start and, on a new player's first start, passes the consent and age
		/// gates as the player would (ticks and accepts, types 25); true once the game is loaded.
		/// </summary>
		protected static bool BootPastGates()
		{
			GameStart.Boot();
			if (!GameStart.Loaded && UnityEngine.Object.FindObjectOfType<ConsentGateScreen>() != null)
			{
				GameStart.Tap("consent-gate-screen(Clone)/Root/Accept Toggle");
				GameStart.Tap("consent-gate-screen(Clone)/Root/Accept Button");
				GameStart.RunUntil(() => AgeGateScreen.instance != null && AgeGateScreen.instance._isShown, 10f);
				GameStart.Tap("age-gate(Clone)/Root/Digit 2");
				GameStart.Tap("age-gate(Clone)/Root/Digit 5");
				GameStart.Tap("age-gate(Clone)/Root/OK Button");
			}
			return GameStart.RunUntil(() => GameStart.Loaded, 300f);
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			try { Directory.Delete(_dataPath, true); } catch (IOException) { }
		}
	}
}
