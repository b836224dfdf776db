using UnityEngine;

/// <summary>
/// Shown when the player's bet is below the tournament's minimum: it names the minimum bet and
/// can raise the bet to it. Only one exists at a time.
/// </summary>
public class TournamentBetInterstitial : MonoBehaviour
{
	public static TournamentBetInterstitial instance;

	public TextBoxProxy _minBetText;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		var data = TournamentDataManager._data;
		if (data != null && _minBetText != null)
		{
			_minBetText.text = data.minBetAmount.ToString("N0");
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void RaiseBetButtonPressed()
	{
		var data = TournamentDataManager._data;
		if (data != null && SlotMachine.instance != null)
		{
			SlotMachine.instance.SetBetIndex(SlotMachine.instance._model.GetBetIndexForAmount(data.minBetAmount));
		}
		Close();
	}

	public void Close()
	{
		Destroy(gameObject);
	}
}
