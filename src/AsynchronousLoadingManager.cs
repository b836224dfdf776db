using System;
using UnityEngine;

/// <summary>
/// Loading goes through Resources.Load synchronously, so every request is already finished when
/// RequestGameObjectLoad returns.
/// </summary>
public class AsynchronousLoadingManager : MonoBehaviour
{
	/// <summary>
	/// Creates a persistent host only on the first call. Awake then registers it as _instance.
	/// </summary>
	public static void ManageSingleton()
	{
		if (_instance == null)
		{
			GameObject gameObject = new GameObject("_AsynchronousLoadingManager");
			gameObject.AddComponent<AsynchronousLoadingManager>();
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
		}
	}

	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}
		else if (_instance != this)
		{
			// Any later copy destroys itself, so the first instance stays the only one.
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public GameObjectLoadingRequest RequestGameObjectLoad(string resourceName, bool instantiateOnCompletion = true, Action<GameObject> onLoaded = null, Func<UnityEngine.Object, bool> instantiateCheck = null, bool ignoreLock = false)
	{
		GameObjectLoadingRequest gameObjectLoadingRequest = new GameObjectLoadingRequest(resourceName, instantiateOnCompletion, onLoaded, instantiateCheck, ignoreLock);
		LoadingNonAsync(gameObjectLoadingRequest);
		return gameObjectLoadingRequest;
	}

	public void StopGameObjectLoad(GameObjectLoadingRequest request)
	{
	}

	private void LoadingNonAsync(GameObjectLoadingRequest request)
	{
		UnityEngine.Object asset = Resources.Load(request._path);
		FinishLoadingObject(asset, request);
	}

	private void FinishLoadingObject(UnityEngine.Object asset, GameObjectLoadingRequest request)
	{
		if (asset != null)
		{
			if (request._instantiateOnCompletion)
			{
				GameObject gameObject = null;
				// If instantiateCheck rejects the asset, the callback still runs, but with null.
				if (request._instantiateCheck == null || request._instantiateCheck(asset))
				{
					FC.Debug.Log("AsynchronousLoadingManager.Instantiate: " + request._path);
					gameObject = (UnityEngine.Object.Instantiate(asset) as GameObject);
				}
				if (request._callback != null)
				{
					request._callback(gameObject);
				}
			}
			else if (request._callback != null)
			{
				// Without instantiation the asset must itself be a GameObject for this cast.
				request._callback((GameObject)asset);
			}
		}
		else
		{
			FC.Debug.LogError("AsynchronousLoadingManager: asset is null! " + request._path);
			if (request._callback != null)
			{
				request._callback(null);
			}
		}
		// Cleared after the callback, so code polling _loading already sees the callback's
		// effects.
		request._loading = false;
	}

	public static AsynchronousLoadingManager _instance;
}
