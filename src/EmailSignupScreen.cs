/*
 * Offers a coin reward for signing up for email and records when the screen was last shown. Awake
 * works out the reward, reflects the Facebook login state and hooks up the consent toggle.
 * Subscribing needs both a valid email and the toggle on; if either is missing, the matching
 * tooltip opens. On success the screen marks the user as subscribed, stores the typed email unless
 * Facebook supplied it, uploads the tracking data, grants any positive reward and closes.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EmailSignupScreen : WindowV2
{
    [HeaderAttribute("Promo")]
    [SerializeField] private TextBoxProxy _textCoinReward;

    [HeaderAttribute("InputField")]
    [SerializeField] private TMP_InputField _inputField;

    [HeaderAttribute("Toggle")]
    [SerializeField] private Toggle _toggle;

    [HeaderAttribute("Subscribe button")]
    [SerializeField] private TextBoxProxy _textSubscribe;
    [SerializeField] private string _textSubscribeDefault = "Subscribe with email";
    [SerializeField] private string _textSubscribeFacebook = "Subscribe";

    [HeaderAttribute("Facebook")]
    [SerializeField] private Button _buttonFacebook;

    [HeaderAttribute("Tooltip")]
    [SerializeField] private Tooltip _validEmailTooltip;
    [SerializeField] private Tooltip _toggleTooltip;

    private bool _connectedFacebook;
    private float _reward;

    private void Awake()
    {
        RewardAwake();
        FacebookAwake();
        ToggleAwake();

        //store email screen last shown time
        DataPersister.instance._data._lastEmailSignupShownTime = System.DateTime.UtcNow;
    }

    private void FacebookAwake() 
    {
        CheckFacebook();
    }

    private void CheckFacebook()
    {
        // When the user is logged in to Facebook, the email field is filled from tracking data and
        // locked, and the subscribe button uses the shorter text.
        _connectedFacebook = SocialNetworkFacebook._loggedIn;

        if(_connectedFacebook) 
        {            
            _buttonFacebook.gameObject.SetActive(false);
            _inputField.interactable = false;
            _inputField.text = UserTrackingData._instance.email;
            _textSubscribe.text = _textSubscribeFacebook;
        }
        else 
        {
            _textSubscribe.text = _textSubscribeDefault;
        }
    }

    private void ConnectToFacebook()
    {
        SocialNetworkFacebook.FacebookLogin(OnFacebookConnected, OnFacebookError, false);
    }

    /// <summary>
    /// Both success and error check the login state again, so the screen shows whatever state
    /// results.
    /// </summary>
    private void OnFacebookConnected(string firstName, string id)
    {
        CheckFacebook();
    }

    private void OnFacebookError(string error)
    {
        CheckFacebook();
    }

    public void InputFieldOnEndEdit(string value)
    {

    }

    private void ToggleAwake()
    {
        _toggle.onValueChanged.AddListener(((bool a) =>
        {
            ToggleValueChanged();
        }));
    }

    private void ToggleValueChanged()
    {
        // Turning the toggle on closes its tooltip. Turning it off does not reopen the tooltip
        // until the next subscribe attempt.
        if (_toggle.isOn)
        {
            _toggleTooltip.SetOpen(false);
        }
    }

    public void ButtonCloseClicked()
    {
        TryHide(false);
    }

    public void ButtonSubscribeClicked()
    {
        bool isValidEmail = HelperMethods.IsValidEmail(_inputField.text);
        bool isToggleOn = _toggle.isOn;

        //show tooltips if necessary
        if (isValidEmail)
        {
            _validEmailTooltip.SetOpen(false);
        }
        else
        {
            _validEmailTooltip.SetOpen(true);
        }

        // Both checks run before the decision, so both tooltips can be open at the same time.
        if (isToggleOn)
        {
            _toggleTooltip.SetOpen(false);
        }
        else
        {
            _toggleTooltip.SetOpen(true);
        }

        if (isValidEmail && isToggleOn)
        {
            //upload player data
            UserTrackingData._instance.subscribedToEmail = true;
            // A Facebook-connected user keeps the email already in tracking data, which
            // CheckFacebook copied into the locked field.
            if(!_connectedFacebook)
            {
                UserTrackingData._instance.email = _inputField.text;
            }
            RemoteSaves.instance.UploadUserTrackingData();

            //coin reward
            if (_reward > 0)
            {
                Brain.instance._credits.AddCredits(_reward, false, CreditBalanceModel.Giver.SlotMachineWin, 0, false);
                UiManager.instance.ShowRewardDialog("Email Subscription Reward", _reward, false);
            }

            //close window
            TryHide(false);
        }
    }

    public void ButtonFacebookClicked()
    {
        ConnectToFacebook();
    }

    private void RewardAwake()
    {
        //coin reward calculation
        ObscuredFloat emailSubReward = TuningDataManager._data._esr;
        // Adding one means a package multiplier of 0 leaves the reward unscaled. A base of 1000, a
        // level multiplier of 2 and a package multiplier of 0.5 give 1000 × 2 × 1.5 = 3000.
        float coinPackageMultiplier = Brain.instance._vipManagerModel.GetCurrentCoinPackageMultiplier() + 1;
        float levelMultiplier = LevelTuningManager.GetCoinMultiplierForLevel();
        _reward = emailSubReward * levelMultiplier * coinPackageMultiplier;

        // The label shows the reward rounded to whole coins with group separators.
        _textCoinReward.text = _reward.ToString("N0");
    }

}
