using System.Collections;
using UnityEngine;

/// <summary>
/// The Super Monkey machine's bonus view: the monkey reacts to bonus points and plays the bonus
/// intro when a spin triggers the bonus. Until the player has picked a hero (saved per player),
/// the hero selection screen is shown after the next spin.
/// </summary>
public class SuperMonkeyBonusTriggerView : CustomMechanicsView
{
	public const string PD_HERO_KEY = "smb_hero_symbol";

	public static SuperMonkeyBonusTriggerView instance;

	public CanvasGroup _rootCanvasGroup;
	public ReelAnimator _reelAnimator;
	public MonkeyController _monkey;
	public RespinSymbolSelection _heroSelectPrefab;
	public float _bonusIntroTime = 2f;

	public bool _showingHeroSelect { get; private set; }

	private RespinSymbolSelection _heroSelect;
	private SlotMachine _slotMachine;

	/// <summary>
	/// True while no hero has been picked yet.
	/// </summary>
	public bool _willShowMonkeySelectTrigger
	{
		get
		{
			return _heroSelectPrefab != null && DataPersister.instance != null
			       && !DataPersister.instance._data.genericKeyValueCollection.ContainsKey(PD_HERO_KEY);
		}
	}

	void Awake()
	{
		instance = this;
	}

	protected override void Init()
	{
		_slotMachine = SlotMachine.instance;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		if (_showingHeroSelect && _heroSelect == null)
		{
			_showingHeroSelect = false;
		}
	}

	public MonkeyController GetMonkeyController()
	{
		return _monkey;
	}

	public void ShowSelectNewHero(bool fromClick)
	{
		if (_showingHeroSelect || _heroSelectPrefab == null)
		{
			return;
		}
		_heroSelect = Instantiate(_heroSelectPrefab);
		_heroSelect.SetSourceFromClick(fromClick);
		_showingHeroSelect = true;
	}

	/// <summary>
	/// Remembers the picked hero, so the selection is not asked for again.
	/// </summary>
	public void SetSelection(SymbolValue hero)
	{
		DataPersister.instance._data.genericKeyValueCollection.Set(PD_HERO_KEY, hero);
	}

	private int GetPointsThisSpin()
	{
		if (_slotMachine == null)
		{
			return 0;
		}
		int points;
		return _slotMachine._model._currentSpinResultSummary.TryGetMechanicData(CustomBonusPoints.POINTS_KEY, out points) ? points : 0;
	}

	public void OnReelsStopped()
	{
		if (_monkey != null && GetPointsThisSpin() > 0)
		{
			_monkey.PlayReact();
		}
	}

	/// <summary>
	/// When this spin triggers the bonus, the monkey's intro plays before the flow moves on.
	/// </summary>
	public IEnumerator OnReelsStopBlocking()
	{
		if (_slotMachine == null || _slotMachine._model._currentSpinResultSummary._minigamePlays <= 0)
		{
			yield break;
		}
		if (_monkey != null)
		{
			_monkey.PlayBonusIntro();
		}
		yield return new WaitForSeconds(_bonusIntroTime);
	}
}
