using System.Collections;
using UnityEngine;

/// <summary>
/// A pachinko ball. It drops from where it is launched; landing in a paying bucket pays the
/// bucket's coins, and a caught (or stuck) ball leaves the board, telling the game so it can end
/// once the last ball is gone.
/// </summary>
public class PachinkoBall : MonoBehaviour
{
	public Transform _t;
	public Rigidbody _rb;
	public Rigidbody2D _rb2D;

	public bool _caught { get; private set; }
	public float _spawnTime { get; private set; }
	public int _sleepingCheckCounter { get; set; }
	public Vector3 _lastTrackedPosition { get; set; }

	private PachinkoGame _game;
	private bool _destroying;

	void Awake()
	{
		if (_t == null)
		{
			_t = transform;
		}
		if (_rb == null)
		{
			_rb = GetComponent<Rigidbody>();
		}
		if (_rb2D == null)
		{
			_rb2D = GetComponent<Rigidbody2D>();
		}
	}

	public void Launch(Vector3 position)
	{
		_game = GetComponentInParent<PachinkoGame>();
		_t.position = position;
		_spawnTime = Time.time;
		_lastTrackedPosition = position;
		_sleepingCheckCounter = 0;
		_caught = false;
		gameObject.SetActive(true);
	}

	void OnTriggerEnter(Collider other)
	{
		Land(other.GetComponent<PachinkoTarget>());
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		Land(other.GetComponent<PachinkoTarget>());
	}

	void OnCollisionEnter(Collision collision)
	{
		SpawnCollisionEffect();
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		SpawnCollisionEffect();
	}

	private void SpawnCollisionEffect()
	{
		if (_game != null && _game._ballCollisionParticlePrefab != null)
		{
			Instantiate(_game._ballCollisionParticlePrefab, _t.position, Quaternion.identity, _game._ballRoot);
		}
	}

	private void Land(PachinkoTarget target)
	{
		if (target == null || _caught)
		{
			return;
		}
		_caught = true;
		if (_game != null && target._giveCoins && target._bucket != null)
		{
			_game.AddCoins(target._bucket._coinValueAfterMultiplier);
			if (_game._ballInBucketParticlePrefab != null)
			{
				Instantiate(_game._ballInBucketParticlePrefab, _t.position, Quaternion.identity, _game._ballRoot);
			}
		}
		if (_game != null)
		{
			_game.StartCoroutine(Destroy());
		}
	}

	/// <summary>
	/// Takes the ball off the board on the next frame (the game may be looking through its balls
	/// right now), then lets the game check whether the round is over.
	/// </summary>
	public IEnumerator Destroy()
	{
		if (_destroying)
		{
			yield break;
		}
		_destroying = true;
		yield return null;
		if (_game == null)
		{
			_game = GetComponentInParent<PachinkoGame>();
		}
		if (_game != null)
		{
			_game._balls.Remove(this);
		}
		UnityEngine.Object.Destroy(gameObject);
		if (_game != null)
		{
			_game.BallRemoved();
		}
	}
}
