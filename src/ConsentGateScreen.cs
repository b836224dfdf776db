/*
 * Gates the player behind an accept checkbox. Pressing accept with the toggle on stores the
 * current UTC time under a fixed key in the persisted date store and hides the window. Pressing it
 * with the toggle off fades in a tooltip, and turning the toggle on while that tooltip is open
 * fades it back out. Two further buttons open the configured privacy and terms links.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ConsentGateScreen : WindowV2
{
    #region GENERAL
    [Header("Components")]
    [SerializeField]
    private Toggle _toggleAccept = null;
    [SerializeField]
    private CanvasGroup _tooltipCG = null;

    /// <summary>
    /// ButtonAcceptClicked writes the acceptance time under this key. The key is public, so it can
    /// also be read from outside the class.
    /// </summary>
    public const string DATE_STORE_KEY = "consentGateAccepted";
    /// <summary>
    /// Records whether the tooltip is faded in, so a repeated show or hide request does not start a
    /// second fade.
    /// </summary>
    private bool _tooltipOpen = false;
    #endregion

    #region LINKS
    [Header("Links")]
    [SerializeField]
    private string _privacyPolicyURL = string.Empty;
    [SerializeField]
    private string _termsOfUseURL = string.Empty;
    #endregion

    #region GENERAL
    private void Awake()
    {
        ToggleAwake();
    }

    public void ButtonAcceptClicked()
    {
        if (_toggleAccept.isOn)
        {
            DataPersister.instance._log._dateStore[DATE_STORE_KEY] = System.DateTime.UtcNow;
            TryHide(false);
        }
        else
        {
            ShowTooltip(true);
        }
    }
    #endregion

    #region LINKS
    public void ButtonPrivacyPolicyClicked()
    {
        Application.OpenURL(_privacyPolicyURL);
    }

    public void ButtonTermsOfUseClicked()
    {
        Application.OpenURL(_termsOfUseURL);
    }
    #endregion

    #region TOGGLE
    private void ToggleAwake()
    {
        _toggleAccept.onValueChanged.AddListener((_) => { ToggleValueChanged(); });
    }

    private void ToggleValueChanged()
    {
        if (_toggleAccept.isOn && _tooltipOpen)
        {
            ShowTooltip(false);
        }
    }
    #endregion

    #region TOOLTIP
    private void ShowTooltip(bool show)
    {
        // Each branch does nothing when the tooltip is already in the requested state. Each fade
        // runs over half a second.
        if (show && !_tooltipOpen)
        {
            _tooltipOpen = true;
            _tooltipCG.DOFade(1.0f, 0.5f);
        }

        if (!show && _tooltipOpen)
        {
            _tooltipOpen = false;
            _tooltipCG.DOFade(0.0f, 0.5f);
        }
    }
    #endregion
}
