using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The key counter in the lobby bar. Keys granted elsewhere fly to _keyLocator and the counter
/// then shows the new count; on enable it shows the player's saved keys.
/// </summary>
public class KeyManagerUI : MonoBehaviour
{
	public const float KEY_FLIGHT_TIME = 0.6f;

	/// <summary>
	/// Keys of one AnimateKeys call leave this many seconds apart.
	/// </summary>
	public const float KEY_FLIGHT_SPACING = 0.1f;

	public static KeyManagerUI instance;

	public Transform _keyLocator;
	public GameObject _flyingKeyPrefab;
	public TextBoxProxy _keyCountText;

	private int _shownKeys;

	private void Awake()
	{
		instance = this;
	}

	private void OnEnable()
	{
		if (Brain.instance != null && Brain.instance._keyManager != null && DataPersister.instance._data != null)
		{
			SetKeys(Brain.instance._keyManager._keys);
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void SetKeys(int keys)
	{
		_shownKeys = keys;
		if (_keyCountText != null)
		{
			_keyCountText.text = _shownKeys.ToString("N0");
		}
	}

	public void AddKeys(int keys)
	{
		SetKeys(_shownKeys + keys);
	}

	/// <summary>
	/// Flies count keys (one icon each) from from to to after delay; onComplete runs when the last
	/// one lands.
	/// </summary>
	public void AnimateKeys(Vector3 from, Vector3 to, int count, float delay, Action onComplete)
	{
		int flights = Math.Max(1, count);
		float lastLanding = delay + (flights - 1) * KEY_FLIGHT_SPACING + KEY_FLIGHT_TIME;

		if (_flyingKeyPrefab != null)
		{
			for (int i = 0; i < flights; i++)
			{
				GameObject key = Instantiate(_flyingKeyPrefab, from, Quaternion.identity);
				key.transform.SetParent(transform, true);
				key.transform.position = from;
				key.transform.DOMove(to, KEY_FLIGHT_TIME)
					.SetDelay(delay + i * KEY_FLIGHT_SPACING)
					.OnComplete(() => Destroy(key));
			}
		}

		DOVirtual.DelayedCall(lastLanding, () =>
		{
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}
}
