/*
 * Shows one supply-run hero card as a button in one of three states: ready with a start control,
 * busy, or locked. SetButtonState switches the tags and fuel cost text; GetHeroImage downloads the
 * card art for a hero level, showing a spinner until it has loaded. Awake must run first so a
 * download component is available.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HeroSupplyRunButton : MonoBehaviour
{
    public enum ButtonState
    {
        Ready,
        Busy,
        Locked
    }

    public RawImage _heroImage;
    public FCQuadSpriteDownload _heroImageDownload;
    public GameObject _spinner;
    public Image _cardBar;
    public GameObject _startRunButtonObj;
    public GameObject _readyTag;
    public GameObject _busyTag;
    public GameObject _lockedTag;
    public TextBoxProxy _fuelCostText;
    public Button _button;
    public Color _darkenedColor;
    /// <summary>
    /// Shown in place of the downloaded art for locked heroes.
    /// </summary>
    public Image _tempHeroCard; // image that we show for locked heroes

    ButtonState _state;

    void Awake()
    {
        // A download component on a child is reused; otherwise one is added here, bound to
        // _heroImage and stretched rather than aspect-preserved.
        _heroImageDownload = GetComponentInChildren<FCQuadSpriteDownload>();
        if (_heroImageDownload == null)
        {
            _heroImageDownload = gameObject.AddComponent<FCQuadSpriteDownload>();
            _heroImageDownload._image = _heroImage;
            _heroImageDownload._preserveAspectRatio = false;
        }
    }

    /// <summary>
    /// Every tag and the start control are first turned off so only the chosen state's elements
    /// remain visible; the fuel cost text is updated in every state.
    /// </summary>
    public void SetButtonState(ButtonState state, int fuelCost = 0)
    {
        _state = state;
        _startRunButtonObj.SetActive(false);
        _readyTag.SetActive(false);
        _busyTag.SetActive(false);
        _lockedTag.SetActive(false);
        _fuelCostText.text = fuelCost.ToString();
        switch(_state)
        {
            case ButtonState.Ready:
                _readyTag.SetActive(true);
                // Only the ready state exposes the start-run control.
                _startRunButtonObj.SetActive(true);
                break;
            case ButtonState.Busy:
                _busyTag.SetActive(true);
                break;
            case ButtonState.Locked:
                _lockedTag.SetActive(true);
                break;
        }
    }

    public void GetHeroImage(HeroTuning heroTuning, int level)
    {
        // Without a DownloadManager the image and spinner are left untouched.
        if(DownloadManager.instance == null) { return; }
        _heroImage.gameObject.SetActive(false);
        FCUtils.SafeSetStatus(_spinner, true);
        _heroImageDownload.OnLoad += () => {
            FCUtils.SafeSetStatus(_spinner, false);
            _heroImage.gameObject.SetActive(true);
        };
        // Levels of zero or below are raised to 1, so an unlevelled hero shows the level 1 art.
        if (level <= 0) { level = 1; }
        _heroImageDownload.DownloadAndReplaceInternalTextureCacheToDisk(heroTuning.GetFullFileName(level), DownloadRequestSource.CollectibleCards, null);
    }
}
