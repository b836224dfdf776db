/*
 * Plays the free-spins particle effect. On the first call it instantiates _animationPrefab,
 * positions it, and caches its ParticleSystem. Later calls just replay the cached system, and
 * StopFreeSpinsAnimation stops it. If there is neither a cached effect nor a prefab, only an error
 * is logged.
 */
using UnityEngine;

public class FreeSpinsAnimation : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    public static FreeSpinsAnimation instance;

    public GameObject _animationPrefab;

    private ParticleSystem _frenzyModeFx;
    public Vector3 _targetPosition;

    private void Awake()
    {
        instance = this;
    }

	private void OnDestroy ()
	{
	}

	// Use this for initialization
	private void Start ()
	{
	}

    public void PlayFreeSpinsAnimation()
    {
        if ( _frenzyModeFx != null )
        {
            _frenzyModeFx.Play();
        }
        else if ( _animationPrefab != null )
        {
            GameObject obj = Instantiate<GameObject>(_animationPrefab);
            if ( obj != null )
            {
                // Assigning the parent keeps the spawned object's world position, which the next
                // lines then adjust.
                obj.transform.parent = transform;
                var pos = obj.transform.position;
                pos.x = _targetPosition.x;
                pos.y = _targetPosition.y;
                // Example: a prefab at (0,0,0) with _targetPosition (2,3,z) ends up at (2,3,180).
                pos.z += 180f;
                obj.transform.position = pos;

                if (SlotMachine.instance != null)
                {
                    // When a slot machine exists, this overrides the position: x and y snap to the
                    // reels holder and z becomes 0. A holder at (1,-4,10) gives (1,-4,0).
                    var reelsHolderPosition = SlotMachine.instance._reelsHolder.position;

                    pos.x = reelsHolderPosition.x;
                    pos.y = reelsHolderPosition.y;
                    pos.z = 0;
                    obj.transform.position = pos;
                }

                // Only the root object's ParticleSystem is cached. If the root has none, nothing
                // is cached and the next call instantiates the prefab again.
                _frenzyModeFx = obj.GetComponent<ParticleSystem>();
                if ( _frenzyModeFx != null )
                {
                    _frenzyModeFx.Play();
                }
            }
        }
        else
        {
            FC.Debug.LogError("Frenzy fx not set.");
        }
    }

    public void StopFreeSpinsAnimation()
    {
        if (_frenzyModeFx == null)
        {
            return;
        }
        _frenzyModeFx.Stop();
    }
}
