/*
 * Collects a player's age on a keypad or on range buttons, saves age and gender to DataPersister,
 * and locks out repeated underage answers using server time. Awake wires the buttons for the
 * chosen mode and restores any stored lockout. Digit presses build a string of at most two digits,
 * ParseAge checks it, and SetOkStatus records the result in _okEnabled. OkOnClick then either
 * records a failed try or saves the answer, sends a tracking event and asks the window to hide.
 * Update lifts the lockout once server time reaches canSelectAgeAgainTime, the one timestamp
 * shared by the startup check and the failure path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AgeGateScreen : WindowV2
{
    /// <summary>
    /// Pairs a button with the string it sends: one digit in keypad mode, or the lowest age of a
    /// range in range mode.
    /// </summary>
    [Serializable]
    public class DigitButton
    {
        public string _digit;
        public Button _button;
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null while no gate exists.
    /// </summary>
    public static AgeGateScreen instance;

    /// <summary>
    /// Answers below this, such as 12, count as a failed try, while 13 passes.
    /// </summary>
    private const int AGE_REQ = 13;

    [SerializeField]
    private TextBoxProxy _ageText;

    [SerializeField]
    private Button _okButton;

    [SerializeField]
    private Button _closeButton;

    [SerializeField]
    private Button _clearButton;

    [SerializeField]
    private Toggle _maleToggle;

    [SerializeField]
    private Toggle _femaleToggle;

    [Header("Error")]
    [SerializeField]
    private string _errorMessage;

    [SerializeField]
    private string _errorMessageUnderage;

    [SerializeField]
    private RectTransform _errorPanel;

    [SerializeField]
    private TextBoxProxy _errorText;

    /// <summary>
    /// When true, range buttons submit at once, and the OK and Clear buttons get no listeners.
    /// </summary>
    [SerializeField]
    private bool _useAgeRanges = false;

    /// <summary>
    /// Raw digits typed so far; DigitOnClick caps the string at two characters.
    /// </summary>
    private string _ageString = string.Empty;

    /// <summary>
    /// Mirrors the last SetOkStatus call. The OK button is never made non-interactable, so
    /// OkOnClick checks this flag instead.
    /// </summary>
    private bool _okEnabled;

    private int _tries; //locks out player after two tries
    private bool _lockedOut; //locks out player for 4 hours
    private bool _resetNextInput; //clears string after incorrect click

    /// <summary>
    /// ParseAge accepts MIN_AGE up to MAX_AGE - 1, which is 1 to 99.
    /// </summary>
    private const int MIN_AGE = 1;
    private const int MAX_AGE = 100;

    [SerializeField]
    private List<DigitButton> _digitButtons = new List<DigitButton>();

    private void Awake()
    {
        instance = this;

        // An unset lockout time becomes DateTime.MinValue, so the checks below and in Update lock
        // no one out by default.
        if (!HelperMethods.IsSet(DataPersister.instance._log.canSelectAgeAgainTime))
        {
            DataPersister.instance._log.canSelectAgeAgainTime = DateTime.MinValue;
        }

        if (!_useAgeRanges)
        {
            _okButton.onClick.AddListener(OkOnClick);
            _clearButton.onClick.AddListener(ClearOnClick);
        }

        foreach (var d in _digitButtons)
        {
            var digitButton = d; //local copy because of loop closure
            if (_useAgeRanges)
            {
                d._button.onClick.AddListener(() => RangeButtonOnClick(digitButton._digit));
            }
            else
            {
                d._button.onClick.AddListener(() => DigitOnClick(digitButton._digit));
            }
        }
        // OK starts out looking disabled, since no digits have been typed yet.
        SetOkStatus(false);

        // Restores a lockout saved by an earlier session, so restarting does not grant fresh
        // tries.
        if (ServerTimeManager.instance.GetServerTimeUtcNow() < DataPersister.instance._log.canSelectAgeAgainTime)
        {
            _lockedOut = true;
            FC.Debug.Log("AgeGate: you're already locked out until " + DataPersister.instance._log.canSelectAgeAgainTime);
            ShowErrorMessage(_errorMessageUnderage);
        }
    }

    private void Update()
    {
        // Only the flag is cleared and _tries keeps its value, so in the same instance one more
        // underage answer locks out again at once.
        if (_lockedOut && ServerTimeManager.instance.GetServerTimeUtcNow() >= DataPersister.instance._log.canSelectAgeAgainTime)
        {
            _lockedOut = false;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        instance = null;
        // Push notification registration happens here, after the gate window is destroyed.
        DeviceNotifs.RegisterForPushNotifications();
    }

    /// <summary>
    /// Only toggles whether the close button is visible.
    /// </summary>
    public void Fill(bool showCloseButton)
    {
        if (showCloseButton)
        {
            _closeButton.gameObject.SetActive(true);
        }
        else
        {
            _closeButton.gameObject.SetActive(false);
        }
    }

    private void ClearOnClick()
    {
        _ageString = string.Empty;
        SetOkStatus(false);
        TextChanged();
    }

    private void OkOnClick()
    {
        // A lockout blocks every submission, range buttons included, until Update clears it.
        if (_lockedOut)
        {
            ShowErrorMessage(_errorMessageUnderage);
            return;
        }

        // In keypad mode OK stays clickable while it looks disabled, and pressing it without a
        // valid age shows the generic error.
        if (!_useAgeRanges && !_okEnabled)
        {
            ShowErrorMessage(_errorMessage);
            return;
        }

        var age = ParseAge();
        // A range button whose _digit does not parse to 1-99 ends here with no message.
        if (age == -1)
        {
            SetOkStatus(false);
            return;
        }

        // The underage check applies only until the gate has been passed once. After
        // seenAgeGateScreen is set, any parsed age is accepted.
        if (age < AGE_REQ && !DataPersister.instance._log.seenAgeGateScreen)
        {
            ShowErrorMessage(_errorMessageUnderage);
            _tries++;
            // Makes the next digit press start a new string instead of appending to the rejected
            // one.
            _resetNextInput = true;

            if (_tries >= 2)
            {
                FC.Debug.Log("AgeGate: < " + AGE_REQ + " years old, locking out for 4 hours");
                _lockedOut = true;
                // Example: a first underage answer sets _tries to 1 and allows a retry. A second
                // sets it to 2 and stores server time plus four hours, which Awake restores on
                // later runs.
                DataPersister.instance._log.canSelectAgeAgainTime = ServerTimeManager.instance.GetServerTimeUtcNow().AddHours(4);
            }
            else
            {
                DataPersister.instance._data.age = age;
                FC.Debug.Log("AgeGate: < " + AGE_REQ + " years old, try again");
            }

            return;
        }

        string gender = "unknown";
        // Gender stays unknown unless both toggles are assigned; if both are on, male wins.
        if (this._maleToggle != null && this._femaleToggle != null)
        {
            if (_maleToggle.isOn)
            {
                gender = "male";
            }
            else if (_femaleToggle.isOn)
            {
                gender = "female";
            }
        }

        if (this._tries == 0)
        { // We don't save them if they were wrong and then we're trying again, so they can do it again and get it right
            DataPersister.instance._data.age = age;
        }
        DataPersister.instance._data.gender = gender;
        // Once this is set, later visits skip the underage check.
        DataPersister.instance._log.seenAgeGateScreen = true;

        SocialNetworkFacebook.OnSetAge();

        //time for the next time we check them, they get 2 hours each to play
        if (DataPersister.instance._data.IsUnderAge())
        {
            // This reuses the lockout timestamp, so reopening the gate within two hours restores
            // the lockout in Awake.
            DataPersister.instance._log.canSelectAgeAgainTime = ServerTimeManager.instance.GetServerTimeUtcNow().AddHours(2);
        }

        TrackingEvent e = new TrackingEvent(TrackingEventCategory.ftue, TrackingEventType.lobby);
        e.sub1 = TrackingEventSub1.age_gate;
        // sub3 is the stored age and sub4 is this answer. They differ when an earlier try stored
        // an underage answer and this one was not saved.
        e.sub3 = DataPersister.instance._data.age.ToString();
        e.sub4 = age.ToString();
        e.sub5 = gender;
        // name is this GameObject's name.
        e.sub6 = name;
        e.val = Time.time;
        // Records how many underage tries came before this success.
        e.cnt = _tries;
        TrackingEngine.UploadEvent(e, true);

        TryHide();
    }

    private void DigitOnClick(string digit)
    {
        if (_lockedOut)
        {
            ShowErrorMessage(_errorMessageUnderage);
            return;
        }

        if (_resetNextInput)
        {
            _resetNextInput = false;
            _ageString = string.Empty;
        }

        // A third digit is ignored, so no age above 99 can be typed.
        if (_ageString.Length >= 2)
        {
            return;
        }

        _ageString += digit;

        var age = ParseAge();
        // Example: pressing 1 then 2 gives "12", which parses to 12 and enables OK, while a lone 0
        // gives -1 and keeps OK disabled.
        SetOkStatus(age > -1);
        TextChanged();
        // Any visible error panel is dismissed once the player types again.
        HideErrorMessage();
    }

    private void RangeButtonOnClick(string lowestAge)
    {
        // Range mode submits at once with the range's lowest age.
        _ageString = lowestAge;
        OkOnClick();
    }

    private void TextChanged()
    {
        _ageText.text = _ageString;
    }

    /// <summary>
    /// Returns 1-99, or -1 for an empty, non-numeric, zero or out-of-range string.
    /// </summary>
    private int ParseAge()
    {
        int age;
        var isValid = int.TryParse(_ageString, out age);

        if (isValid && age >= MIN_AGE && age < MAX_AGE)
        {
            return age;
        }

        return -1;
    }

    private void SetOkStatus(bool val)
    {
        // With no OK button assigned, this returns before _okEnabled is updated.
        if (_okButton == null)
        {
            return;
        }

        _okEnabled = val;

        if (!val)
        {
            // Only the tint changes; the button stays interactable so that OkOnClick can show an
            // error.
            _okButton.targetGraphic.color = _okButton.colors.disabledColor;
        }
        else
        {
            _okButton.targetGraphic.color = _okButton.colors.normalColor;
        }
    }

    private void ShowErrorMessage(string msg)
    {
        _errorText.text = msg;
        _errorPanel.gameObject.SetActive(true);
    }

    private void HideErrorMessage()
    {
        _errorPanel.gameObject.SetActive(false);
    }

    protected override bool CanHide()
    {
        // True at all times in range mode; in keypad mode, only while the typed digits form a
        // valid age.
        return _useAgeRanges || _okEnabled;
    }
}
