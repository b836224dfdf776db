using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Example
{
	/// <summary>
	/// The host's part of a start, which the engine does in Unity: it starts the game's server
	/// stand-in and points the game's local-server setting at it, registers the two scenes and the
	/// prefabs the boot loads by name, loads the first scene and runs the frame loop. The game's
	/// own classes do the loading.
	/// </summary>
	public static class GameStart
	{
		public const string LoadingScene = "Loading";
		public const string GameScene = "Game";

		public static GameServer.Server Server { get; private set; }

		/// <summary>True once the game's loading is fully done.</summary>
		public static bool Loaded
		{
			get { return GameLoadingManager._allLoadingDone; }
		}

		/// <summary>True while a window waits for the player's answer (a gate or dialog during loading).</summary>
		public static bool WaitingOnPlayer
		{
			get { return WindowManager.instance != null && WindowManager.instance._currentWindows.Exists(w => w._isShown); }
		}

		/// <summary>
		/// Starts the game and runs frames until its loading is fully done, or a window waits for the
		/// player, or maxSeconds of game time have passed; returns whether it is loaded or waiting.
		/// Once per process, as a game starts once: the game's own static state lives on.
		/// </summary>
		public static bool Boot(float maxSeconds = 300f)
		{
			Shutdown();
			EngineLoop.Reset();

			Server = new GameServer.Server(Path.Combine(Application.dataPath, "Resources"), SystemInfo.deviceUniqueIdentifier);
			Server.SavesFolder = Environment.GetEnvironmentVariable("GAME_SERVER_SAVES_PATH");
			Server.Start();
			RemoteSaves._server = RemoteSaves.ServerType.Local;
			RemoteSaves._localServerCounter = 0;
			RemoteSaves._localIp = Server.Url;
			Debug.Log("start: game server at " + Server.Url);

			PrefabFootprintConfig footprint = Footprint();
			Prefabs.Register(footprint);
			EngineLoop.RegisterScene(LoadingScene, () => Scenes.BuildLoading());
			EngineLoop.RegisterScene(GameScene, () => Scenes.BuildGame());
			SceneManager.LoadScene(LoadingScene, LoadSceneMode.Single);

			return RunUntil(() => Loaded || WaitingOnPlayer, maxSeconds);
		}

		/// <summary>The footprint the project ships (Resources/footprint.json), as GameSettings reads it.</summary>
		public static PrefabFootprintConfig Footprint()
		{
			TextAsset text = Resources.Load<TextAsset>(GameSettings.FOOTPRINT_RESOURCE);
			if (text == null)
				throw new FileNotFoundException("no footprint in " + Path.Combine(Application.dataPath, "Resources"));
			return JsonFx.Json.JsonReader.Deserialize<PrefabFootprintConfig>(text.text);
		}

		/// <summary>Runs frames until cond holds or maxSeconds of game time have passed.</summary>
		public static bool RunUntil(Func<bool> cond, float maxSeconds)
		{
			return EngineLoop.RunUntil(cond, Math.Max(1, (int)Math.Ceiling(maxSeconds / EngineLoop.FixedStep)));
		}

		/// <summary>Runs frames for this many seconds of game time.</summary>
		public static void Wait(float seconds)
		{
			EngineLoop.RunFor(seconds);
		}

		/// <summary>A line for the game's debug console (CUDLR), run as the console runs it.</summary>
		public static void Command(string line)
		{
			CUDLR.Server.Run(line);
		}

		/// <summary>
		/// Taps the active object at path (names from a root, joined by '/') as a touch would: the
		/// pointer down, up and click go to the first object up from it that handles each (a UI
		/// button, a lobby tile...), and its tk2d button is clicked. False when nothing is there.
		/// </summary>
		public static bool Tap(string path)
		{
			GameObject go = GameObject.Find(path);
			if (go == null)
			{
				Debug.Log("start: tap: no active object at " + path);
				return false;
			}
			PointerEventData data = new PointerEventData(EventSystem.current);
			data.pointerPress = go;
			data.clickCount = 1;
			bool handled = false;
			handled |= Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
			handled |= Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
			handled |= Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
			tk2dButton button = go.GetComponent<tk2dButton>();
			if (button != null)
			{
				try { button.Click(); }
				catch (Exception e) { Debug.LogException(e); }
				handled = true;
			}
			if (!handled && go.GetComponent<Collider>() != null)
			{
				// a touch on a collider: the engine sends the object OnMouseUpAsButton
				go.SendMessage("OnMouseUpAsButton");
				handled = true;
			}
			if (!handled)
				Debug.Log("start: tap: nothing at " + path + " takes a tap");
			return handled;
		}

		/// <summary>Holds the active object at path: the pointer goes down, frames run for seconds, then it lifts. False when nothing is there.</summary>
		public static bool Hold(string path, float seconds)
		{
			GameObject go = GameObject.Find(path);
			if (go == null)
			{
				Debug.Log("start: hold: no active object at " + path);
				return false;
			}
			PointerEventData data = new PointerEventData(EventSystem.current);
			data.pointerPress = go;
			bool handled = Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
			Wait(seconds);
			return Send<IPointerUpHandler>(go, h => h.OnPointerUp(data)) | handled;
		}

		/// <summary>Touches the screen at a pixel (origin lower left), as a finger put down and lifted.</summary>
		public static void Touch(Vector2 position)
		{
			EngineLoop.Touch(position);
			EngineLoop.RunFrame();
		}

		/// <summary>Types text into the input field at path, as the player's keyboard would. False when none is there.</summary>
		public static bool Type(string path, string text)
		{
			GameObject go = GameObject.Find(path);
			TMPro.TMP_InputField field = go != null ? go.GetComponent<TMPro.TMP_InputField>() : null;
			if (field == null)
			{
				Debug.Log("start: type: no input field at " + path);
				return false;
			}
			field.text = text;
			return true;
		}

		static bool Send<T>(GameObject go, Action<T> call) where T : class
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				List<T> handlers = new List<T>();
				foreach (Component c in t.GetComponents<Component>())
				{
					T handler = c as T;
					Behaviour behaviour = c as Behaviour;
					if (handler != null && (behaviour == null || behaviour.isActiveAndEnabled))
						handlers.Add(handler);
				}
				if (handlers.Count == 0)
					continue;
				foreach (T handler in handlers)
				{
					// as the engine's event system, a handler's exception is logged and the rest go on
					try { call(handler); }
					catch (Exception e) { Debug.LogException(e); }
				}
				return true;
			}
			return false;
		}

		/// <summary>Stops the server stand-in of the last boot.</summary>
		public static void Shutdown()
		{
			if (Server != null)
			{
				Server.Stop();
				Server = null;
			}
		}
	}
}
