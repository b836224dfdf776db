/*
 * Animates the piggy-bank button. It gives a punch-scale and particle burst at spin start when the
 * bank is worth more than its price, and a repeating shake while the player is out of coins. It
 * also shows a download spinner while the window loads, and a timed info popup. _lobbyPrefab and
 * _genericPrefab choose what OnEnable subscribes to and OnDisable removes: non-lobby or generic
 * instances listen for spin starts, and lobby or generic ones listen for the lobby bar's
 * show-complete event.
 */
using System;
using ZENLANIX;
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class PiggyBankView : MonoBehaviour
{
	[SerializeField] public RectTransform _piggyImage;
	[SerializeField] public float piggyImageScaleAmount = 0.5f;
	[SerializeField] public float piggyImageAnimTime = 1f;
	[SerializeField] public ParticleSystem _vfx;
	[SerializeField] public bool _lobbyPrefab;
	[SerializeField] public bool _genericPrefab;

	[Header("Out of coins animation")]
	[SerializeField] public float _waitTimeForIdleAnim;
	[SerializeField] public float _piggyAnimTime;
	[SerializeField] public float _piggyShakeStrength;
	[SerializeField] public float _piggyShakeElasticity;
	[SerializeField] public int _piggyShakeVibrato;
	[SerializeField] public ParticleSystem _coinParticleSystem;


	[SerializeField] public GameObject _downloadSpinner;
	[SerializeField] public RectTransform _infoBox;

	Coroutine _outofCoinsCor;
	/// <summary>
	/// Stops OnSpinStart from starting a new punch-scale until the current tween's OnComplete
	/// clears this flag.
	/// </summary>
	bool _playingAnimation = false;

	const float SECONDS_TO_SHOW_BOX = 30;
	/// <summary>
	/// Countdown to the next popup check: the first check comes 5 seconds after load, and later
	/// ones come every 20 seconds.
	/// </summary>
	float _checkTime = 5;
	DateTime _timeBoxWasShown;
	bool _anyBoxShown = false;
	/// <summary>
	/// Only set when a popup is shown, so justReturned needs the value to be over the price while
	/// this flag is still false.
	/// </summary>
	bool _prevValueGreaterThanPrice = false;

	private void Update()
	{
		if (_infoBox != null)
			CheckPopupShowHide();
	}


	void OnSpinStart()
	{
		if (!_playingAnimation && !SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins && PiggyBankWindow.IsValueGreaterThanPrice(true))
		{
			if (_vfx != null)
			{
				_vfx.time = 0;
				_vfx.Play();
			}

			if (_piggyImage != null)
			{
				_playingAnimation = true;
				_piggyImage.DOPunchScale(new Vector3(piggyImageScaleAmount, piggyImageScaleAmount), piggyImageAnimTime)
					.OnComplete(() => _playingAnimation = false);
			}
		}
	}

	public void OpenPiggyBankWindow()
	{
		UiManager.instance.ShowPiggyBankWindow(null, DownloadStatusUpdate);
	}

	void DownloadStatusUpdate(int status)
	{
		if (_downloadSpinner != null)
		{
			// Any status below 100 counts as still loading: 40 shows the spinner and 100 hides it.
			if (status < 100)
			{
				_downloadSpinner.SetActive(true);
			}
			else
			{
				_downloadSpinner.SetActive(false);
			}
		}
	}

	void OnShowComplete()
	{
		if (Brain.instance._slotMachineModel != null && PromoManager.HasData())
			StartOrStopOutOfCoinsAnimation(Brain.instance._slotMachineModel.CheckForOutOfCoins(false));
	}

	void OnOutOfCoins(bool outOfCoins)
	{
		StartOrStopOutOfCoinsAnimation(outOfCoins);
	}

	void StartOrStopOutOfCoinsAnimation(bool outOfCoins)
	{
		if (outOfCoins && PiggyBankWindow.ShouldHighlightPiggyBank(true))
		{
			// The null check keeps a single shake loop running, and the active check is needed
			// because an inactive object cannot start a coroutine.
			if (_outofCoinsCor == null && gameObject.activeInHierarchy)
				_outofCoinsCor = StartCoroutine(OutOfCoinsAnimation());
		}
		else
		{
			if (_outofCoinsCor != null)
			{
				StopCoroutine(_outofCoinsCor);
				_outofCoinsCor = null;
			}
		}
	}

	void OnEnable()
	{
		// lobby prefab doesn't need to listen for spin starts
		if (!_lobbyPrefab || _genericPrefab)
		{
			// If a model already exists, the handler runs at once. Either way it unsubscribes
			// itself after hooking OnSpinStart.
			Brain.instance.OnCreatedSlotMachineModel += OnCreatedSlotMachineModel;
			if (SlotMachine.instance != null && SlotMachine.instance._model != null)
				OnCreatedSlotMachineModel(SlotMachine.instance._model);
		}

		if (_lobbyPrefab || _genericPrefab)
			LobbyBottomBar._onShowComplete += OnShowComplete;
	}

	void OnCreatedSlotMachineModel(SlotMachineModel slotMachineModel)
	{
		Brain.instance.OnCreatedSlotMachineModel -= OnCreatedSlotMachineModel;
		SlotMachine.instance.OnSpinStart += OnSpinStart;
	}

	void OnDisable()
	{
		if (_outofCoinsCor != null)
		{
			StopCoroutine(_outofCoinsCor);
			_outofCoinsCor = null;
		}

		// lobby prefab doesn't need to listen for spin starts
		if (!_lobbyPrefab || _genericPrefab)
		{
			if (SlotMachine.instance != null)
				SlotMachine.instance.OnSpinStart -= OnSpinStart;
		}

		if (_lobbyPrefab || _genericPrefab)
		{
			LobbyBottomBar._onShowComplete -= OnShowComplete;
		}
	}

	IEnumerator OutOfCoinsAnimation()
	{
		while (true)
		{
			_piggyImage.DOPunchRotation(new Vector3(0, 0, _piggyShakeStrength), _piggyAnimTime, _piggyShakeVibrato, _piggyShakeElasticity);

			if (_coinParticleSystem != null)
			{
				_coinParticleSystem.time = 0;
				_coinParticleSystem.Play();
			}

			yield return new WaitForSeconds(_waitTimeForIdleAnim);

			// Exits if the component or its object was destroyed during the wait.
			if (this == null || gameObject == null)
				yield break;

			// Each punch starts again from an upright image.
			_piggyImage.localRotation = Quaternion.identity;
		}
	}

	void CheckPopupShowHide()
	{
		if (!_anyBoxShown)
		{
			_checkTime -= Time.deltaTime;
			if (_checkTime <= 0)
			{
				_checkTime = 20;
				PiggyBankModel piggyBankModel = Brain.instance._piggyBankModel;
				PersistedDataLog log = DataPersister.instance._log;
				if (piggyBankModel != null && piggyBankModel.IsPiggyBankDataReady)
				{
					bool valueGreaterThanPrice = PiggyBankWindow.IsValueGreaterThanPrice(true);
					bool justReturned = valueGreaterThanPrice && !_prevValueGreaterThanPrice;

					bool enoughTimeSinceLastPopup = false;
					// The 24-hour gap is measured from the persisted UTC time of the last popup.
					if ((DateTime.UtcNow.Subtract(log.piggyBankLastPopupTime)).TotalHours >= 24f)
						enoughTimeSinceLastPopup = true;

					if (justReturned && enoughTimeSinceLastPopup)
					{
						_prevValueGreaterThanPrice = valueGreaterThanPrice;
						// The break count and time are logged before showing, and the next 24-hour
						// check reads them.
						log.piggyBankBreaksSincePopup = DataPersister.instance._data.piggyBankBreaks;
						log.piggyBankLastPopupTime = DateTime.UtcNow;
						PopInfoBox();
					}
				}
			}
		}

		// The box hides 30 seconds after it appeared, using local time to match the value
		// PopInfoBox stored.
		if (_anyBoxShown && _timeBoxWasShown.AddSeconds(SECONDS_TO_SHOW_BOX) < DateTime.Now)
		{
			HideInfoBox();
		}
	}

	void PopInfoBox()
	{
		if (_infoBox == null)
			return;

		_infoBox.gameObject.SetActive(true);
		// Killing tweens with the shared id stops a running hide from deactivating the box after
		// it is shown again.
		DOTween.Kill("pb_box", false);
		// From() grows the box from 0.01 up to its current scale.
		_infoBox.DOScale(0.01f, 0.3f).From().SetId("pb_box");
		_timeBoxWasShown = DateTime.Now;
		_anyBoxShown = true;
	}

	public void HideInfoBox()
	{
		_infoBox.DOScale(0.01f, 0.3f).OnComplete(() => 
		{
			_infoBox.gameObject.SetActive(false); 
			_infoBox.localScale = Vector3.one;
		}).SetId("pb_box");

		_anyBoxShown = false;
	}
}
