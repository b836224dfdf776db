/*
 * Holds the state of one GameObject load from Resources: the path, the pending ResourceRequest and
 * coroutine, the completion callback, an optional instantiation check, and a lock-bypass flag for
 * whatever drives the load.
 */
using UnityEngine;

public class GameObjectLoadingRequest
{
	public ResourceRequest _resourceRequest;
	public string _path = string.Empty;
	public bool _instantiateOnCompletion; // Let the client decide whether to instantiate or not
	/// <summary>
	/// Starts true for every new request; the constructor does not reset it.
	/// </summary>
	public bool _loading = true;
	public System.Action<GameObject> _callback;
	public Coroutine _coroutine;
	public System.Func<Object, bool> _instantiateCheck;
	public bool _ignoreLock;

	public GameObjectLoadingRequest(string path, bool instantiateOnCompletion, System.Action<GameObject> callback = null, System.Func<Object, bool> instantiateCheck = null, bool ignoreLock = false)
	{
		_path = path;
		_resourceRequest = null;
		_callback = callback;
		_instantiateOnCompletion = instantiateOnCompletion;
		_instantiateCheck = instantiateCheck;
		_ignoreLock = ignoreLock;
	}
}
