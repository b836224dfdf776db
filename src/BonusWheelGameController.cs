using UnityEngine;

/// <summary>
/// Sits on a bonus wheel and holds the end of the bonus game while the wheel's final win is on
/// show: from the end of the last spin until the player collects (or _showTime passes).
/// </summary>
public class BonusWheelGameController : MonoBehaviour
{
	/// <summary>
	/// True while the wheel's win is being shown; BonusWheelGame waits for it before ending.
	/// </summary>
	public static bool _blockingEndOfBonusGame;

	public GameObject _winRoot;
	public TextBoxProxy _winText;
	public float _showTime = 3f;

	private iWheel _wheel;

	void Awake()
	{
		_wheel = GetComponentInChildren<iWheel>();
		if (_wheel != null)
		{
			_wheel.OnAllSpinsComplete += OnAllSpinsComplete;
		}
		if (_winRoot != null)
		{
			_winRoot.SetActive(false);
		}
	}

	void OnDestroy()
	{
		if (_wheel != null)
		{
			_wheel.OnAllSpinsComplete -= OnAllSpinsComplete;
		}
		_blockingEndOfBonusGame = false;
	}

	private void OnAllSpinsComplete(double winAmount)
	{
		_blockingEndOfBonusGame = true;
		if (_winRoot != null)
		{
			_winRoot.SetActive(true);
		}
		TextBoxProxy.SafeSetText(_winText, winAmount.ToString("N0"));
		CancelInvoke("Collect");
		Invoke("Collect", _showTime);
	}

	public void Collect()
	{
		CancelInvoke("Collect");
		_blockingEndOfBonusGame = false;
		if (_winRoot != null)
		{
			_winRoot.SetActive(false);
		}
	}
}
