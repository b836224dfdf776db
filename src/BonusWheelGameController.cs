using UnityEngine;

/// <summary>
/// Sits on a bonus wheel: shows the wheel once the game has set it up, holds the end of the bonus
/// game while the wheel's final win is on show (from the end of the last spin until the player
/// collects or _showTime passes), then hides the wheel.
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

	/// <summary>
	/// The game sets the wheel up without showing it (prizes, then the winning slices); the wheel
	/// shows itself once that is done.
	/// </summary>
	void Start()
	{
		BonusWheelBase wheel = _wheel as BonusWheelBase;
		if (wheel != null)
		{
			wheel.Show();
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
		if (_wheel != null)
		{
			_wheel.Hide();
		}
	}
}
