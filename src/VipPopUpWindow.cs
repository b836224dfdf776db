/*
 * Drives one full-screen VIP pop-up whose content is chosen by SetVipPopUp: each VipPopUpType
 * switches which widgets show, fills the texts and adds a click listener to the green or Facebook
 * button. Awake registers the level-up and info sub panels and caches the VIP model that
 * SetVipPopUp and Update read. Update refreshes the countdown text only while the type is
 * DECAY_WARNING. For LEVEL_UP with keys, SetVipPopUp sets _givingKeys, so the first Hide starts
 * AnimateGivingKeys instead of closing, and the window closes from the last key's animation
 * callback. EnterVipClicked waits for that close before opening the VIP window.
 */
using FC;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VipPopUpWindow : FullScreenWindow
{
	/// <summary>
	/// Picks the layout in SetVipPopUp; DECAY_WARNING also makes Update rewrite the countdown text
	/// every frame.
	/// </summary>
	public enum VipPopUpType
	{
		FACEBOOK_CONNECT,
		LEVEL_UP,
		GAIN_POINTS,
		DECAY_WARNING,
		LEVEL_UP_NEW
	}

	/// <summary>
	/// Hides the base class field of the same name; Awake points it at the UI camera only when it
	/// is assigned.
	/// </summary>
	public new Canvas _canvas;

	[Header("Sub panels")]
	public LevelUpPanel _levelUpPanel;

	public InfoPanel _infoPanel;

	public TMPro.TextMeshProUGUI _mainText;

	public TMPro.TextMeshProUGUI _subText;

	public RectTransform _panelMain;

	public Image _mainImage;

	public GameObject[] _coins;

	public GameObject _box;

	public TextBoxProxy _boxText;

	public GameObject _glowEffect;

	public Image[] _keyImages;

	public GameObject _congratsText;

	public GameObject _youWonText;

	public Button _facebookButton;
	public Button _greenButton;
	
	public TextBoxProxy _greenButtonText;

	/// <summary>
	/// With the revamp layout, GAIN_POINTS uses the "VIP POINTS" text format, and LEVEL_UP hides
	/// the sub text and skips the key reward and the panel resize.
	/// </summary>
	public bool _revampLayout;

	/// <summary>
	/// Set only when LEVEL_UP shows at least one key; it makes Hide start the key animation and
	/// makes EnterVipClicked wait for the close.
	/// </summary>
	private bool _givingKeys;

	/// <summary>
	/// Full key count from the model, not capped at ten; AnimateGivingKeys folds any keys past ten
	/// into the last flight.
	/// </summary>
	private int _keysToGive;

	/// <summary>
	/// Once the animation starts, every later Hide call is ignored, so the window closes only from
	/// the final key's callback.
	/// </summary>
	private bool _keysAnimationRunning;

	public static VipPopUpWindow instance;

	private VipManagerModel _model;

	/// <summary>
	/// Starts as FACEBOOK_CONNECT, the enum's zero value, so Update does nothing until SetVipPopUp
	/// sets DECAY_WARNING.
	/// </summary>
	private VipPopUpType _type;

	[Serializable]
	public class LevelUpPanel : BasePanel
	{
		public TextBoxProxy _title;
		
		public TextBoxProxy _description;
		
		public TextBoxProxy _details;

		public TextBoxProxy _vipLevelName;

		public GameObject _unlockedForPanel;

		public TextBoxProxy _unlockedFor;
		[Multiline]
		public string _unlockedForString = "Unlocked for {0}{1}hours!";

		public Image _vipImage;
	}

	[Serializable]
	public class InfoPanel : BasePanel
	{
		public TextBoxProxy _subText;

		public TextBoxProxy _mainText;

		public Image _mainImage;

		public Button _acceptButton;
	}

	public override void Awake()
	{
		base.Awake();
		// The static instance is overwritten by each window that awakes, so it refers to the
		// latest one.
		instance = this;
		_model = Brain.instance._vipManagerModel;

		if (_canvas != null)
		{
			_canvas.worldCamera = CameraLocator.instance._ui;
		}
		
		AddPanel(_levelUpPanel);
		AddPanel(_infoPanel);
	}

	public override void Start()
	{
		base.Start();
		DoneLoading();
	}

	public void Update()
	{
		switch (_type)
		{
			case VipPopUpType.DECAY_WARNING:
				UpdateDecayWarning();
				break;
		}
	}

	/// <summary>
	/// Shows whole days while at least one day remains, otherwise hours and minutes; e.g. 3 days 5
	/// hours gives "3 days", while 0 days 7 hours 5 minutes gives "7:5", because neither field is
	/// zero-padded.
	/// </summary>
	private void UpdateDecayWarning()
	{
		var timeLeft = _model.GetTimeLeftInCurrentMonth();

		if (timeLeft.Days > 0)
		{
			// Only exactly one day uses the singular.
			var word = timeLeft.Days == 1 ? "day" : "days";
			_subText.text = string.Format("{0} {1} to make a purchase and maintain your VIP status.", timeLeft.Days,
				word);
		}
		else
		{
			_subText.text = string.Format("{0}:{1} to make a purchase and maintain your VIP status.",
				timeLeft.Hours, timeLeft.Minutes);
		}
	}

	/// <summary>
	/// arg defaults to 100. GAIN_POINTS shows it as a point count, while LEVEL_UP and LEVEL_UP_NEW
	/// treat it as days and multiply it by 24 to get hours; LEVEL_UP also passes it to
	/// GetTotalKeysForLevelUp.
	/// </summary>
	public void SetVipPopUp(VipPopUpType type, int arg = 100)
	{
		_type = type;
		var view = VipManagerView.instance;
		var model = Brain.instance._vipManagerModel;
		switch (type)
		{
			case VipPopUpType.DECAY_WARNING:
				
				SetActiveAllExcept(false,_infoPanel);
				_mainText.gameObject.SetActive(true);

				_mainText.text = "You haven't purchased coins recently!";
				_subText.gameObject.SetActive(true);

				// Fills the sub text at once, so the countdown shows before the first Update runs.
				UpdateDecayWarning();

				_mainImage.gameObject.SetActive(false);

				for (int i = 0, max = _coins.Length; i < max; i++)
				{
					_coins[i].gameObject.SetActive(true);
				}

				_greenButtonText.text = "Buy Coins!";
				
				_greenButton.onClick.AddListener(delegate
				{
					UiManager.instance.AddCreditsButton();
					IAPScreenV2._refer = "VIP";
				});
                
				break;

			case VipPopUpType.GAIN_POINTS:
				
				SetActiveAllExcept(false,_infoPanel);
				
				_mainText.gameObject.SetActive(false);
				_subText.gameObject.SetActive(false);
				_mainImage.gameObject.SetActive(false);

				_congratsText.gameObject.SetActive(true);
				_youWonText.gameObject.SetActive(true);

				_box.gameObject.SetActive(true);
				// e.g. arg 250 gives "250 VIP POINTS" with the revamp layout, or "<sprite=0> 250"
				// otherwise, where the tag is TextMeshPro inline sprite markup.
				_boxText.text = string.Format(_revampLayout ? "{0} VIP POINTS" : "<sprite=0> {0}", arg);

				_greenButtonText.text = "Enter Vip!";
				
				_greenButton.onClick.AddListener(delegate
				{
					view.ForceOpenVipWindow();
				});
                
				break;

			case VipPopUpType.LEVEL_UP:
				
				SetActiveAllExcept(false,_infoPanel);
				var currentVip = _model.GetCurrentLevel();

				_congratsText.gameObject.SetActive(true);

				_mainImage.gameObject.SetActive(true);
				_mainImage.sprite = view.GetBigSpriteForVipLevel(currentVip);

				if (_glowEffect != null)
				{
					_glowEffect.gameObject.SetActive(true);
				}

				_box.gameObject.SetActive(true);
				_boxText.text = model.GetCurrentVipLevelName();

				// e.g. arg 3 gives 72 hours; if the persisted vipAllThemesUnlockHours is above 72,
				// the text reads "unlocked for another 72 hours".
				var hours = arg * 24;
				var extra = string.Empty;
				if (DataPersister.instance._data.vipAllThemesUnlockHours > hours)
				{
					extra = "another ";
				}

				_mainText.gameObject.SetActive(true);
				_mainText.fontSize = 28;
				_mainText.text = string.Format("You've reached a new VIP level! \n All machines unlocked for {0}{1} hours!",
					extra, hours);

				if (!_revampLayout)
				{
					// When themes unlock by level there is no key reward here: the sub text stays
					// hidden and the panel keeps its height.
					if (GameSettings.instance._unlockThemesByLevel)
					{
						_subText.gameObject.SetActive(false);
					}
					else
					{
						// keys, first level is free
						var keys = model.GetTotalKeysForLevelUp(arg);
						if (keys > 0)
						{
							_subText.gameObject.SetActive(true);
							_subText.fontSize = 28;
							_subText.text = string.Format("You've won {0} free keys!", keys);

							// All keys are given (the last flight carries those past ten), but only
							// ten key images fit, so the shown count is capped at 10.
							_keysToGive = keys;
							if (keys > 10)
							{
								FC.Debug.LogError("THIS WINDOW IS WIDE ENOUGH FOR 10 KEYS!");
								keys = 10;
							}

							for (int i = 0; i < keys; i++)
							{
								// _keyImages must hold at least as many entries as the capped
								// count, so up to ten.
								_keyImages[i].gameObject.SetActive(true);
							}

							_givingKeys = true;
						}

						// The panel grows here whenever themes are not unlocked by level,
						// including when no keys were won.
						_panelMain.sizeDelta = new Vector2(_panelMain.sizeDelta.x, _panelMain.sizeDelta.y + 180f);
					}
				}
				else
				{
					_subText.gameObject.SetActive(false);
				}

				_greenButtonText.text = "ENTER VIP";

				// Routed through EnterVipClicked so that, with keys pending, the VIP window opens
				// only after the key animation closes this one.
				_greenButton.onClick.AddListener(delegate
				{
					EnterVipClicked();
				});
				break;

			case VipPopUpType.FACEBOOK_CONNECT:
				
				SetActiveAllExcept(false,_infoPanel);
				_mainImage.gameObject.SetActive(true);

				_mainText.gameObject.SetActive(true);
				_mainText.text = "Sync your VIP status!";

				_subText.gameObject.SetActive(true);
				_subText.text = "Protect your game data.";
				_greenButton.gameObject.SetActive(false);

				_facebookButton.gameObject.SetActive(true);

				_facebookButton.onClick.AddListener(delegate
				{
					SocialNetworkFacebook.FacebookLogin(null);
				});

				break;
			
			// Uses the separate level-up panel instead of the shared texts, and shows the unlock
			// line only when not all themes are already unlocked.
			case VipPopUpType.LEVEL_UP_NEW:
				SetActiveAllExcept(false,_levelUpPanel);

                if (_levelUpPanel != null)
                {
                    int level = _model.GetCurrentLevel();
                    var hoursNew = arg * 24;
                    var extraNew = string.Empty;
                    
                    _levelUpPanel._vipImage.sprite = view.GetBigSpriteForVipLevel(level);
                    _levelUpPanel._vipLevelName.text = model.GetNameForVipLevel(level);

                    if (DataPersister.instance._data.vipAllThemesUnlockHours > hoursNew)
                    {
                        extraNew = "another ";
                    }

                    if (GameSettings.instance._allThemesUnlocked)
                    {
                        if (_levelUpPanel._unlockedForPanel != null)
                            _levelUpPanel._unlockedForPanel.SetActive(false);
                    }
                    else
                    {
                        if (_levelUpPanel._unlockedForPanel != null)
                            _levelUpPanel._unlockedForPanel.SetActive(true);
                        // With the default format string, arg 2 and a persisted value above 48
                        // give "Unlocked for another 48hours!".
                        _levelUpPanel._unlockedFor.text = string.Format(_levelUpPanel._unlockedForString, extraNew, hoursNew);
                    }
                }
                
                break;
		}
	}

	/// <summary>
	/// The first Hide with keys pending starts the animation and returns without closing; base.Hide
	/// later runs from the last key's callback.
	/// </summary>
	public override void Hide()
	{
		if (_givingKeys && !_keysAnimationRunning)
		{
			StartCoroutine(AnimateGivingKeys());
			_keysAnimationRunning = true;
		}
		else if(!_keysAnimationRunning)
		{
			base.Hide();
		}
	}

	/// <summary>
	/// With keys pending, opening the VIP window is queued as a close callback, so it happens after
	/// the key flights finish.
	/// </summary>
	public void EnterVipClicked()
	{
		if (_givingKeys)
		{
			AddOnCloseCallback(VipManagerView.instance.ForceOpenVipWindow);
		}
		else
		{
			VipManagerView.instance.ForceOpenVipWindow();
		}
	}

	/// <summary>
	/// Launches one key flight per shown image toward the key counter, one frame plus 0.3 seconds
	/// apart, and fades each image after it is launched. Keys past ten ride on the last flight:
	/// e.g. 13 keys gives nine flights of 1 and a last flight of 4. Each flight adds its count on
	/// arrival, and the last one also closes the window.
	/// </summary>
	private IEnumerator AnimateGivingKeys()
	{
		var amount = _keysToGive;
		var extra = 0;
		if (amount > 10)
		{
			extra = amount - 10;
			amount = 10;
		}

		var end = KeyManagerUI.instance._keyLocator.transform.position;
		for (int i = 0; i < amount; i++)
		{
			var start = _keyImages[i].transform.position;
			start.z = -20;
			end.z = start.z;

			if (i == amount - 1)
			{
				KeyManagerUI.instance.AnimateKeys(start, end, 1 + extra, 0f, delegate
				{
					KeyManagerUI.instance.AddKeys(1 + extra);
					// Calling base.Hide skips this class's override, which would ignore the call
					// while _keysAnimationRunning is true.
					base.Hide();
				});
			}
			else
			{
				KeyManagerUI.instance.AnimateKeys(start, end, 1, 0f, delegate { KeyManagerUI.instance.AddKeys(1); });
			}

			// Yielding a plain value waits one frame before the launched image is faded.
			yield return 1;

			// Zero alpha hides the image without deactivating it.
			_keyImages[i].color = new Color(0f, 0f, 0f, 0f);
			yield return new WaitForSeconds(0.3f);
		}
	}
}
