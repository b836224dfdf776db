/*
 * The progressive pick bonus game. Awake builds the model, which fixes every pick in advance from
 * the weights file, and records the bet. Start sets the payout to the model's total and creates a
 * clickable chest at each position. Each valid click reveals the next pick in model order,
 * whichever chest was clicked, updates the shown winnings and lives, and starts EndGame after the
 * last pick.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using ProgressivePick;
using UnityEngine;

/// <summary>
/// The progressive pick bonus game: a chest at each of _chestPositions; each click opens the
/// next pick of the model (decided when the game starts) until it ends with the Grail, with no
/// lives left, or with every chest open. The winnings are then paid out.
/// </summary>
public class ProgressivePickGame : MiniGameBase
{
	public TextAsset _configWeights;
	public Transform[] _chestPositions = new Transform[0];
	public int _livesInitial = 3;
	public bool _forceFirstGoodPick = true;

	public ProgressivePickChest _chestPrefab;
	public ProgressivePickPrize _prizePrefab;
	public GameObject[] _lifeIcons = new GameObject[0];
	public TextBoxProxy _winningsText;
	public float _endDelay = 2f;

	private ProgressivePickGameModel _model;
	private int _nextPick;
	private int _lives;
	private double _shownWinnings;
	private double _bet;
	private bool _ended;

	protected override void Awake()
	{
		base.Awake();
		// The model gets the number of chests, the starting lives and the first-pick rule. The
		// list and length of picks it returns decide when the game ends.
		_model = new ProgressivePickGameModel(Brain.instance, _configWeights.text, _chestPositions.Length, _livesInitial, _forceFirstGoodPick);
		_bet = Brain.instance._slotMachineModel._lastBetAmount;
		_trackingName = "ProgressivePickGame";
		_trackingVal1 = _model._totalWinnings;
		_trackingVal2 = _model._picks.Count;
		_minigameBetSize = _bet;
	}

	protected override void Start()
	{
		base.Start();
		// The payout is the model's precomputed total. The running figure built up from clicks is
		// only shown on screen.
		_totalWinnings = (ObscuredDouble)_model._totalWinnings;
		_genericCoinPrize.SetQuantity(_totalWinnings, true);
		HandlePrizes(SyncType.Model);

		_lives = _livesInitial;
		UpdateLives();
		TextBoxProxy.SafeSetText(_winningsText, "0");

		for (int i = 0; i < _chestPositions.Length; i++)
		{
			// Each chest is parented to its marker without keeping world position and placed at
			// the marker's origin.
			var chest = Instantiate(_chestPrefab, _chestPositions[i], false);
			chest._t.localPosition = Vector3.zero;
			if (chest._uGUIButton != null)
			{
				chest._uGUIButton.onClick.AddListener(chest.OnClickEvent);
			}
			chest.OnClick += OnChestClicked;
			chest.Show();
			chest.SetForPicking();
		}
	}

	private bool OnChestClicked(ProgressivePickChest chest)
	{
		// Clicks are ignored after the end, after all picks are used, or on a chest that was
		// already opened. These return false.
		if (_ended || _nextPick >= _model._picks.Count || chest._clickedByUser)
		{
			return false;
		}
		chest._clickedByUser = true;
		var pick = _model._picks[_nextPick];
		chest._prizeIndex = _nextPick;
		_nextPick++;
		chest.Hide();
		ShowPrize(pick, chest.transform.position);

		switch (pick._type)
		{
			case PrizeType.Coins:
			case PrizeType.Diamonds:
			case PrizeType.Grail:
				// Coin, diamond and grail values scale by the bet, and a multiplier scales the
				// running total. With a bet of 100, a coin pick of 5 gives 500, and a following x2
				// multiplier raises it to 1,000.
				_shownWinnings += pick._value * _bet;
				break;
			case PrizeType.Multiplier:
				_shownWinnings *= pick._value;
				break;
			case PrizeType.Skull:
				_lives--;
				UpdateLives();
				break;
		}
		TextBoxProxy.SafeSetText(_winningsText, _shownWinnings.ToString("N0"));

		// The game ends when the model's pick list runs out, after _endDelay seconds.
		if (_nextPick >= _model._picks.Count)
		{
			_ended = true;
			StartCoroutine(EndGame(_endDelay));
		}
		return true;
	}

	private void ShowPrize(ProgressivePickGameModel.Pick pick, Vector3 position)
	{
		if (_prizePrefab == null)
		{
			return;
		}
		var view = Instantiate(_prizePrefab, transform, false);
		view.transform.position = position;
		// A multiplier is labelled like "x2.5". Skulls and zero-value picks get no label, and
		// other picks show their value times the bet.
		string amount = pick._type == PrizeType.Multiplier ? "x" + pick._value.ToString("0.##")
			: pick._value > 0 && pick._type != PrizeType.Skull ? (pick._value * _bet).ToString("N0") : string.Empty;
		// The prize visual shown is the one whose tag equals the name of the pick's type.
		view.Show(amount, 1, false, visual => visual._tag == pick._type.ToString());
	}

	private void UpdateLives()
	{
		for (int i = 0; i < _lifeIcons.Length; i++)
		{
			if (_lifeIcons[i] != null)
			{
				// The first _lives icons stay visible. With 3 icons and one skull hit, icons 0 and
				// 1 remain.
				_lifeIcons[i].SetActive(i < _lives);
			}
		}
	}
}
