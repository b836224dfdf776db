using System;
using System.IO;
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

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			try { Directory.Delete(_dataPath, true); } catch (IOException) { }
		}
	}
}
