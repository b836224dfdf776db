/*
 * Turns a finished purchase into prize animations for the attached PostPurchaseDialog. When the
 * dialog's create event fires, the purchased amounts become a list of prize entries and the intro
 * animation starts. The animation's ShowPrize event runs a coroutine that opens the chest and
 * jumps one display box per prize into its own slot. The dialog's button block stays raised until
 * the last box lands. When the dialog hides, AnimatePrizes replays the same list: it credits coins
 * and gems and flies projectiles to the balance displays on a staggered delay.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

[RequireComponent(typeof(PostPurchaseDialog))]
public class PostPurchaseAnimator : MonoBehaviour
{
	private class InputData
	{
		public double _coins { get; set; }
		public double _gems { get; set; }
		public double _vipPoints { get; set; }
		public double _pinata { get; set; }
	}

	[Serializable]
	public class ChestView
	{
		public GameObject _opened;
		public GameObject _closed;
	}

	/// <summary>
	/// Amount and kind of one granted prize. The amount is a count, except for DoubleXp, where it
	/// is read as minutes.
	/// </summary>
	public class PrizeEntry
	{
		public PrizeEntry(double am, TreasurePrizeType t)
		{
			_amount = am;
			_type = t;
		}

		public double _amount { get; set; }
		public TreasurePrizeType _type { get; set; }
	}

	/// <summary>
	/// Describes how one prize type flies on hide: the projectile emitter to use, the prefab to
	/// spawn at the target, and the world positions it travels from and to.
	/// </summary>
	public class PrizeView
	{
		public Projectiles _projectiles;
		public Transform _diePrefab;
		public TreasurePrizeType _type;
		public Vector3 from;
		public Vector3 to;
	}

	/// <summary>
	/// Intro animation whose named events drive the prize reveal and its sounds.
	/// </summary>
	[SerializeField] private GenericAnimation _animator;

	[Header("Prizes")]
	[SerializeField] private Transform _prizeRoot;
	[SerializeField] private Transform _prizeStart;
	[SerializeField] private ImageAndTextBox _prizeCoin;
	[SerializeField] private ImageAndTextBox _prizeVIP;
	[SerializeField] private ImageAndTextBox _prizeGem;
	[SerializeField] private ImageAndTextBox _prizePinata;
	[SerializeField] private ImageAndTextBox _prizeStars;
	[SerializeField] private ImageAndTextBox _prizeCards;
	[SerializeField] private ImageAndTextBox _prizeDoubleXp;
	[SerializeField] private ImageAndTextBox _diceGameRolls;
	[SerializeField] private ImageAndTextBox _chestSilver;
	[SerializeField] private ImageAndTextBox _chestGold;
	[SerializeField] private ImageAndTextBox _chestPlatinum;
	[SerializeField] private ImageAndTextBox _chestDiamond;
	[SerializeField] private ImageAndTextBox _chestMystery;
	[SerializeField] private ImageAndTextBox _fuel;

	/// <summary>
	/// Projectile emitters and hit prefabs used by GetPrizeViews. An emitter object is destroyed
	/// after its last hit, so each one serves a single playback.
	/// </summary>
	[SerializeField] private Projectiles _coins;
	[SerializeField] private Transform _coinDiePrefab;
	[SerializeField] private Transform _vipDiePrefab;
	[SerializeField] private Transform _starDiePrefab;
	[SerializeField] private Transform _pinataDiePrefab;
	[SerializeField] private Transform _cardsDiePrefab;
	[SerializeField] private Projectiles _gems;
	[SerializeField] private Projectiles _vip;
	[SerializeField] private Projectiles _pinata;
	[SerializeField] private Projectiles _stars;
	[SerializeField] private Projectiles _cards;
	
	[Header("Chest Setup")]
	[SerializeField] private ChestView _chestView;
	[SerializeField] private GameObject _chestGlow;
	
	[Header("Sounds")]
	[SerializeField] private FCSoundClip _meterMoveDownSound;
	[SerializeField] private FCSoundClip _questCompleteSound;
	[SerializeField] private FCSoundClip _chestOpenSound;
	[SerializeField] private FCSoundClip _prizePopSound;
	/// <summary>
	/// When set, AnimatePrizes skips the lobby coin loop for coin prizes.
	/// </summary>
	[SerializeField] bool _noCoinSounds;
	
	[Header("UI Elements")]
	[SerializeField] private GameObject _tapToContinue;

	/// <summary>
	/// Progress of the reveal; ScreenButton skips the animator only while the state is Animating.
	/// </summary>
	private enum State
	{
		Idle,
		Animating,
		WaitingForInput,
		AnimatingIntro,
	}

	private enum ChestState
	{
		Closed,
		Collecting
	}

	private State _state;

	/// <summary>
	/// Filled in PostPurchaseOnCreate and read both by the reveal coroutine and by AnimatePrizes on
	/// hide. Its order sets both the reveal order and each prize's slot index.
	/// </summary>
	private List<PrizeEntry> _prizes = new List<PrizeEntry>();
	/// <summary>
	/// One slot per entry in _prizes, matched by index in ShowPrizesCor.
	/// </summary>
	private List<Transform> _prizeRoots;

	private PostPurchaseDialog _postPurchase;

	/// <summary>
	/// Passed to AnimatePrizes as showProjectiles. When false, coins and gems are still credited
	/// but nothing is emitted.
	/// </summary>
	bool _animatePrizesOnClose = false;

	/// <summary>
	/// Hooks into the dialog before it is set up and raises the Opening Prize button block, which
	/// ShowPrizesCor removes once every prize box has landed.
	/// </summary>
	private void Awake()
	{
		_postPurchase = GetComponent<PostPurchaseDialog>();
		
		if (_postPurchase != null)
		{
			_postPurchase._OnCreate += PostPurchaseOnCreate;
			_postPurchase.AddOnHideCallback(PostPurchaseOnHide);
			_postPurchase.AddButtonBlock("Opening Prize");
		}
	}

	/// <summary>
	/// Runs through the dialog's create event. Each nonzero amount becomes one entry, in a fixed
	/// order: coins and VIP first, then from the package gems, stars, one entry per silver, gold,
	/// platinum or diamond card grant, double XP, dice rolls and fuel. A grant with any other chest
	/// key adds nothing. The music low-pass fade started here is undone in PostPurchaseOnHide.
	/// </summary>
	private void PostPurchaseOnCreate(double coins, float vip, IapPackageData package, bool animatePrizesOnClose = true)
	{
		_animatePrizesOnClose = animatePrizesOnClose;
		if (coins > 0)
		{
			_prizes.Add(new PrizeEntry(coins, TreasurePrizeType.CoinVariableAmount));
		}

		if (vip > 0f)
		{
			_prizes.Add(new PrizeEntry(vip, TreasurePrizeType.VIPPoints));
		}

		if (package != null)
		{
			if (package.gemAmount > 0)
			{
				_prizes.Add(new PrizeEntry(package.gemAmount, TreasurePrizeType.Gems));
			}

			if (package.loyaltyStars > 0)
			{
				_prizes.Add(new PrizeEntry(package.loyaltyStars, TreasurePrizeType.RewardStar));
			}

			if (package._grantedCardData != null && package._grantedCardData.Count > 0)
			{
				foreach (var cards in package._grantedCardData)
				{
					if (cards.Key == ChestType.Silver)
					{
						_prizes.Add(new PrizeEntry(cards.Value, TreasurePrizeType.ChestSilver));
					}
					else if (cards.Key == ChestType.Gold)
					{
						_prizes.Add(new PrizeEntry(cards.Value, TreasurePrizeType.ChestGold));
					}
					else if (cards.Key == ChestType.Platinum)
					{
						_prizes.Add(new PrizeEntry(cards.Value, TreasurePrizeType.ChestPlatinum));
					}
					else if (cards.Key == ChestType.Diamond)
					{
						_prizes.Add(new PrizeEntry(cards.Value, TreasurePrizeType.ChestDiamond));
					}
				}
			}

			if (package._doubleXpMinutes > 0)
			{
				_prizes.Add(new PrizeEntry(package._doubleXpMinutes, TreasurePrizeType.DoubleXp));
			}

			if (package.diceGameRolls > 0)
			{
				_prizes.Add(new PrizeEntry(package.diceGameRolls, TreasurePrizeType.DiceGameRolls));
			}

			if (package.fuel > 0)
			{
				_prizes.Add(new PrizeEntry(package.fuel, TreasurePrizeType.Fuel));
			}
		}

		// Without an animator no intro plays, and the ShowPrize event that starts the reveal never
		// arrives from this class.
		if(_animator != null)
		{
			_state = State.AnimatingIntro;
			_animator.OnEvent += AnimatorOnEvent;
			_animator.Play();
		}

		AudioPlayer.instance.FadeMusicWithLowPassFiler();
	}

	/// <summary>
	/// Restores the music and replays the collected prizes as flying projectiles. The view list is
	/// built at this point, so target positions are read from the balance displays at hide time.
	/// </summary>
	private void PostPurchaseOnHide(WindowV2 wnd)
	{
		AudioPlayer.instance.RemoveMusicLowPassFilter();
		
		AnimatePrizes(_prizes, GetPrizeViews(), _noCoinSounds, _animatePrizesOnClose);
	}

	/// <summary>
	/// Handles named events raised by the intro animation; names not listed are ignored.
	/// </summary>
	private void AnimatorOnEvent(string eventName)
	{
		switch (eventName)
		{
			case "ShowPrize":
				StartCoroutine(ShowPrizesCor(0));
				break;

			case "MoveDown":
				PlaySound(_meterMoveDownSound);
				break;

			case "QuestComplete":
				PlaySound(_questCompleteSound);
				break;
		}
	}

	/// <summary>
	/// Skips the intro animation to its end, but only while prizes are being revealed.
	/// </summary>
	private void ScreenButton()
	{
		if(_state == State.Animating)
			_animator.SkipToEnd();
	}

	/// <summary>
	/// Reveals prizes one by one. Each box is enabled, labelled, placed at _prizeStart and jumped
	/// into the slot with the same index, and boxes start 0.2 s apart. After the final jump the
	/// coroutine lifts the button block and shows tap-to-continue. Example: three prizes start 0.5
	/// s, 0.7 s and 0.9 s after the chest opens, and the last one lands at 1.4 s.
	/// </summary>
	private IEnumerator ShowPrizesCor(float delay)
	{
		_state = State.Animating;

		yield return new WaitForSeconds(delay);

		CreatePrizeRoots();

		SetChest(ChestState.Collecting);

		yield return new WaitForSeconds(0.5f);
		PlaySound(_chestOpenSound);

		for (var i = 0; i < _prizes.Count; i++)
		{
			var prize = _prizes[i];

			var prizeView = GetPrizeView(prize._type);
			// A type without a box is logged and skipped. Its slot stays empty and no stagger wait
			// is spent on it.
			if (prizeView == null)
			{
				FC.Debug.LogError("No view for prize " + prize._type);
				continue;
			}

			PlaySound(_prizePopSound);

			FCUtils.SafeSetStatus(prizeView, true);

			// Amounts show with group separators, so 12500 becomes 12,500 under an English
			// culture. DoubleXp amounts are minutes, so 90 is formatted from a TimeSpan of
			// 1:30:00.
			string prizeText = prize._amount.ToString("N0");
			if(prize._type == TreasurePrizeType.DoubleXp)
			{
				prizeText = HelperMethods.GetTimerTextSmall(new TimeSpan(0, (int)prize._amount, 0));
			}
			prizeView.Set(prizeText);

			prizeView.transform.position = _prizeStart.transform.position;

			// Jumps once with height 50 over 0.5 s, then pulses to scale 1.1 and back over 0.2 s
			// through a two-loop yoyo.
			var tween = prizeView.transform.DOJump(_prizeRoots[i].position, 50, 1, 0.5f)
				.OnComplete(() => 
				{
					prizeView.transform.DOScale(1.1f, 0.1f).SetLoops(2, LoopType.Yoyo);
				});

			// Only the final prize is awaited in full, so the block is lifted after the last box
			// has landed.
			if (i < _prizes.Count - 1)
			{
				yield return new WaitForSeconds(0.2f);
			}
			else
			{
				yield return tween.WaitForCompletion();
			}
		}

		_postPurchase.RemoveButtonBlock("Opening Prize");
		
		FCUtils.SafeSetStatus(_tapToContinue, true);

		_state = State.WaitingForInput;
	}

	/// <summary>
	/// Replaces _prizeRoots with one new RectTransform child of _prizeRoot per prize. They are
	/// created in prize order, so index i is prize i's jump target.
	/// </summary>
	private void CreatePrizeRoots()
	{
		_prizeRoots = new List<Transform>();

		for (var i = 0; i < _prizes.Count; i++)
		{
			var go = new GameObject("root-prize" + i, typeof(RectTransform));
			go.transform.SetParent(_prizeRoot, false);
			_prizeRoots.Add(go.transform);
		}
	}
		
	/// <summary>
	/// Builds the flight descriptions that AnimatePrizes looks up by type. Coin and VIP views are
	/// always present. Gems, stars and cards are added only when their emitter is assigned, and
	/// pinata only when _isDorbetor is on. Gems fly to the gem balance, pinata to the bonus coin
	/// source, and every other type to the total-credits target.
	/// </summary>
	private List<PrizeView> GetPrizeViews()
	{
		var prizes = new List<PrizeView>();
		
		prizes.Add(new PrizeView
		{
			_projectiles = _coins,
			_diePrefab = _coinDiePrefab,
			_type = TreasurePrizeType.CoinVariableAmount,
			from = _prizeCoin.transform.position,
			to = CreditBalance.instanceTotalCredits._coinTarget.position
		});
		
		prizes.Add(new PrizeView
		{
			_projectiles = _vip,
			_diePrefab = _vipDiePrefab,
			_type = TreasurePrizeType.VIPPoints,
			from = _prizeVIP.transform.position,
			to = CreditBalance.instanceTotalCredits._coinTarget.position
		});

		if (_gems != null)
		{
			prizes.Add(new PrizeView
			{
				_projectiles = _gems,
				_diePrefab = null,
				_type = TreasurePrizeType.Gems,
				from = _prizeGem.transform.position,
				to = CreditBalance.instanceGems._coinTarget.position
			});
		}
		
		if (_stars != null)
		{
			prizes.Add(new PrizeView
			{
				_projectiles = _stars,
				_diePrefab = _starDiePrefab,
				_type = TreasurePrizeType.RewardStar,
				from = _prizeStars.transform.position,
				to = CreditBalance.instanceTotalCredits._coinTarget.position
			});
		}

		if (GameSettings.instance._isDorbetor)
		{
			prizes.Add(new PrizeView
			{
				_projectiles = _pinata,
				_diePrefab = _pinataDiePrefab,
				_type = TreasurePrizeType.Pinata,
				from = _prizeStars.transform.position,
				to = Bonus.instance._coinSource.transform.position
			});
		}

		if (_cards != null)
		{
			prizes.Add(new PrizeView
			{
				_projectiles = _cards,
				_diePrefab = _cardsDiePrefab,
				_type = TreasurePrizeType.Cards,
				from = _prizeCards.transform.position,
				to = CreditBalance.instanceTotalCredits._coinTarget.position
			});
		}

		return prizes;
	}

	/// <summary>
	/// Static, so a caller can play any prize list against its own views. Prizes run in order with
	/// a running delay: each flight starts at the current delay, then a coin flight adds 0.5 s and
	/// any other flight adds 0.25 s. Example: coins then VIP start at 0 s and 0.5 s, the final
	/// delay is 0.75 s, and the block callback fires at 1.25 s. Coins and gems are credited whether
	/// or not projectiles play; the VIP, star and pinata cases only animate.
	/// </summary>
	public static void AnimatePrizes(List<PrizeEntry> prizes, List<PostPurchaseAnimator.PrizeView> prizeViews, bool noCoinSounds = false, bool showProjectiles = true)
	{
		WindowManager.instance.AddWindowBlock("Post Purchase Animation");
		
		var delay = 0f;
		foreach (var prize in prizes)
		{
			// Types at or after Cards in the enum's order are skipped before any view lookup.
			if (prize._type >= TreasurePrizeType.Cards)
			{
				continue;
			}

			var view = prizeViews.Find((v) =>
			{
				return v._type == prize._type;
			});

			// A prize whose type has no view is logged and skipped, adding no delay.
			if (view == null)
			{
				FC.Debug.LogError("View not found");
				continue;
			}

			switch (prize._type)
			{
				case TreasurePrizeType.CoinVariableAmount:
					CreditBalance.instanceTotalCredits.AddCredits(prize._amount, false, false);

					if (!noCoinSounds)
					{
						AudioPlayer.instance.PlayLobbyCoinLoop(1.4f, delay);
					}
					
					if(showProjectiles && view._projectiles != null)
					{
						var proj = view._projectiles;
						var fx = view._diePrefab;

						// Detaches the emitter from the dialog's hierarchy before it flies; the
						// last-hit callback destroys it afterwards.
						proj.transform.SetParent(null);

						// Emits ten coins, and each hit spawns the die prefab at the target.
						proj.Emit(view.from, view.to, 
							new Projectiles.EmitParams()
							.SetDelay(delay)
							.SetEmitCount(10)
							.SetEmitRate(10)
							.OnStart(() => 
							{
								// Hides the first child sprite when emission starts.
								var sr = proj.gameObject.GetComponentInChildren<SpriteRenderer>();
								FCUtils.SafeSetStatus(sr, false);
							})
							.OnComplete(() => 
							{
								// Do nothing
							})
							.OnHit(() =>
							{
								FCUtils.InstantiateAt(fx, view.to);
							})
							.OnLastHit(() => 
							{
								Destroy(proj.gameObject);
							})
						);

						delay += 0.5f;
					}
					break;

				case TreasurePrizeType.VIPPoints:
					// VIP points fly a single projectile, and the hit prefab spawns once, on the
					// last hit.
					if(showProjectiles && view._projectiles != null)
					{
						var proj = view._projectiles;
						var fx = view._diePrefab;

						proj.transform.SetParent(null);

						proj.Emit(view.from, view.to, 
							new Projectiles.EmitParams()
							.SetDelay(delay)
							.SetEmitCount(1)
							.SetEmitRate(15)
							.OnStart(() => 
							{
								var sr = proj.gameObject.GetComponentInChildren<SpriteRenderer>();
								FCUtils.SafeSetStatus(sr, false);									
							})
							.OnLastHit(() => 
							{
								FCUtils.InstantiateAt(fx, view.to);
								Destroy(proj.gameObject);
							})
						);

						delay += 0.25f;
					}
					break;

				case TreasurePrizeType.Gems:
					// The gem view has no die prefab, so nothing spawns at the target.
					CreditBalance.instanceGems.AddCredits(prize._amount, false, false);
					
					if(showProjectiles && view._projectiles != null)
					{
						var proj = view._projectiles;

						proj.transform.SetParent(null);

						proj.Emit(view.from, view.to, 
							new Projectiles.EmitParams()
							.SetDelay(delay)
							.SetEmitCount(1)
							.SetEmitRate(15)
							.OnStart(() => 
							{
								var sr = proj.gameObject.GetComponentInChildren<SpriteRenderer>();
								FCUtils.SafeSetStatus(sr, false);
							})
							.OnLastHit(() => 
							{
								Destroy(proj.gameObject);
							})
						);

						delay += 0.25f;
					}
					break;

				case TreasurePrizeType.RewardStar:
					if(showProjectiles && view._projectiles != null)
					{
						var proj = view._projectiles;
						var fx = view._diePrefab;

						proj.transform.SetParent(null);
						
						proj.Emit(view.from, view.to, 
							new Projectiles.EmitParams()
							.SetDelay(delay)
							.SetEmitCount(1)
							.SetEmitRate(10)
							.OnComplete(() => 
							{
								var sr = proj.gameObject.GetComponentInChildren<SpriteRenderer>();
								if (sr != null)
								{
									sr.gameObject.SetActive(false);
								}
							})
							.OnLastHit(() => 
							{
								FCUtils.InstantiateAt(fx, view.to);
								Destroy(proj.gameObject);
							})
						);

						delay += 0.25f;
					}
					break;

				case TreasurePrizeType.Pinata:
					if(showProjectiles && view._projectiles != null)
					{
						var proj = view._projectiles;
						var fx = view._diePrefab;

						proj.transform.SetParent(null);
						
						proj.Emit(view.from, view.to, 
							new Projectiles.EmitParams()
							.SetDelay(delay)
							.SetEmitCount(1)
							.SetEmitRate(1)
							.OnStart(() => 
							{
								var sr = proj.gameObject.GetComponentInChildren<SpriteRenderer>();
								if (sr != null)
								{
									sr.gameObject.SetActive(false);
								}
							})
							.OnLastHit(() => 
							{
								FCUtils.InstantiateAt(fx, view.to);
								Destroy(proj.gameObject);
							})
						);

						delay += 0.25f;
					}
					break;
			}
		}

		// Fires 0.5 s after the last flight's start delay.
		HelperMethods.CallAfterDelay(() => 
		{
			WindowManager.instance.RemoveWindowBlock("Post Purchase Animation Complete");
		}, delay + 0.5f);
	}

	/// <summary>
	/// Maps a prize type to its display box on the dialog. Types without a case, such as Gems,
	/// return null.
	/// </summary>
	private ImageAndTextBox GetPrizeView(TreasurePrizeType prizeType)
	{
		switch (prizeType)
		{
			case TreasurePrizeType.CoinVariableAmount:
				return _prizeCoin;

			case TreasurePrizeType.VIPPoints:
				return _prizeVIP;

			case TreasurePrizeType.Pinata:
				return _prizePinata;

			case TreasurePrizeType.RewardStar:
				return _prizeStars;

			case TreasurePrizeType.Cards:
				return _prizeCards;

			case TreasurePrizeType.DoubleXp:
				return _prizeDoubleXp;

			case TreasurePrizeType.DiceGameRolls:
				return _diceGameRolls;

			case TreasurePrizeType.ChestSilver:
				return _chestSilver;
			
			case TreasurePrizeType.ChestGold:
				return _chestGold;

			case TreasurePrizeType.ChestPlatinum:
				return _chestPlatinum;

			case TreasurePrizeType.ChestDiamond:
				return _chestDiamond;

			case TreasurePrizeType.ChestMystery:
				return _chestMystery;

			case TreasurePrizeType.Fuel:
				return _fuel;
		}

		return null;
	}

	/// <summary>
	/// Collecting swaps the chest to opened and turns on the glow; Closed swaps it back but leaves
	/// the glow as it is.
	/// </summary>
	private void SetChest(ChestState chestState)
	{
		switch (chestState)
		{
			case ChestState.Closed:
				FCUtils.SafeSetStatus(_chestView._opened, false);
				FCUtils.SafeSetStatus(_chestView._closed, true);
				break;

			case ChestState.Collecting:
				FCUtils.SafeSetStatus(_chestView._opened, true);
				FCUtils.SafeSetStatus(_chestView._closed, false);
				FCUtils.SafeSetStatus(_chestGlow, true);
				break;
		}
	}

	/// <summary>
	/// Plays a clip only when FCSoundClip.IsValid accepts it, so unset sound fields are passed
	/// over.
	/// </summary>
	private void PlaySound(FCSoundClip snd)
	{
		if (FCSoundClip.IsValid(snd))
		{
			AudioPlayer.instance.PlaySoundEffect(clip: snd);
		}
	}
}
