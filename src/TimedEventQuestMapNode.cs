/*
 * Draws one level node on a quest map and routes its clicks. Init compares the node's zero-based
 * index with the player's level to show the completed, active or locked state, and stores the
 * click callback; SetActive can later promote a node to active. OnClick first checks whether the
 * node's theme needs a download. If it does, OnClick starts the download and shows progress, and
 * the stored callback runs from DownloadSuccess instead. Otherwise the callback runs at once.
 * _downloading blocks repeat clicks while a download is in flight.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class TimedEventQuestMapNode : MonoBehaviour {

    [Header("UI")] public Image _themeImage;
    public Image _backgroundImage;
    public TextBoxProxy _activeLevelText;
    public TextBoxProxy _lockedLevelText;
    public Button _button;
    public GameObject _checkAnimation;
    public float _checkAnimTime;
    
    [Header("States")] public GameObject _completedRoot;
    public GameObject _activeRoot;
    public GameObject _lockedRoot;
    public Color _lockedRootColor;
    
    [Header("Download Root")] public GameObject _downloadRoot;
    public GameObject _spinButton;
    public ProgressBarControl _progressBar;
    public TextBoxProxy _progressText;

    System.Action OnClickCb;
    int _level;
    string _themeId;
    bool _downloading;
    Sprite _themeSprite;
    Sprite _themeSpriteLocked;

    public void Init(int nodeLevel, int playerLevel, Sprite themeSprite, Sprite themeSpriteLocked, string themeId, System.Action onClick) {
        _themeSprite = themeSprite;
        _themeSpriteLocked = themeSpriteLocked;
        // Starts with the locked sprite when one is given; the completed and active branches below
        // swap in the unlocked sprite, so only locked nodes keep it.
        _themeImage.sprite = _themeSpriteLocked == null ? _themeSprite : _themeSpriteLocked;
        // The displayed level is one-based. Example: with player level 2, nodes 0 and 1 are
        // completed, node 2 is active and shows "3", and node 3 and up are locked.
        _level = nodeLevel + 1;
        if (nodeLevel < playerLevel) {
            _completedRoot.SetActive(true);
            _lockedRoot.SetActive(false);
            _activeRoot.SetActive(false);
            if (_themeSpriteLocked != null) {
                _themeImage.sprite = _themeSprite;
            }
        } else if (nodeLevel == playerLevel) {
            _activeRoot.SetActive(true);
            _completedRoot.SetActive(false);
            _lockedRoot.SetActive(false);
            _activeLevelText.text = _level.ToString();
            if (_themeSpriteLocked != null) {
                _themeImage.sprite = _themeSprite;
            }
        } else {
            _lockedRoot.SetActive(true);
            _completedRoot.SetActive(false);
            _activeRoot.SetActive(false);
            _lockedLevelText.text = _level.ToString();
            if (_backgroundImage != null) {
                _backgroundImage.color = _lockedRootColor;
            }
            _themeImage.color = _lockedRootColor;
        }

        _themeId = themeId;

        OnClickCb = onClick;
        // The button is only made interactable here; a null callback leaves its state as it was.
        if (OnClickCb != null) {
            _button.interactable = true;
        }
    }

    public void ShowCompleteAnimation() {
        _activeLevelText.gameObject.SetActive(false);
        if (_checkAnimation != null) {
            _checkAnimation.gameObject.SetActive(true);
        }

        // The state swap waits _checkAnimTime so the check animation can play on the active root
        // before that root is hidden.
        HelperMethods.CallAfterDelay(() => {
            _activeRoot.SetActive(false);
            _completedRoot.SetActive(true);
        }, _checkAnimTime);
    }

    /// <summary>
    /// Unlike Init, this ignores the player level: it forces the active look, restores the white
    /// tint and the unlocked sprite, and replaces the click callback.
    /// </summary>
    public void SetActive(System.Action onClick) {
        _activeRoot.SetActive(true);
        _button.interactable = true;
        _activeLevelText.text = _level.ToString();
        if (_backgroundImage != null) {
            _backgroundImage.color = Color.white;
        }
        _themeImage.sprite = _themeSprite;
        _themeImage.color = Color.white;
        _lockedRoot.SetActive(false);
        _completedRoot.SetActive(false);
        OnClickCb = onClick;
    }

    public void OnClick() {
        if (_downloading) {
            return;
        }

        ThemeConfig config = UiManager.instance.GetThemeConfig(_themeId);
        // Only themes flagged with a download slot that are not yet downloaded go through the
        // download path.
        if (config._DlSlot && !DownloadManager.instance.IsThemeDownloaded(_themeId)) {
            DownloadRequestCallbackGroup cb = new DownloadRequestCallbackGroup();
            cb._successCb = DownloadSuccess;
            cb._statusCb = DownloadStatus;
            cb._errorCb = DownloadError;
            DownloadManager.instance.DownloadTheme(_themeId, DownloadRequestSource.TimedQuest, cb);
            _downloading = true;
            _spinButton.SetActive(false);
            _downloadRoot.SetActive(true);
            // The bar resets to zero at once; DownloadStatus then reports percent values.
            _progressBar.SetValue(0f, true);
            return;
        }

        if (OnClickCb != null) {
            OnClickCb();
        }
    }

    bool DownloadSuccess(DownloadRequest req) {
        // The callbacks can arrive after the node is destroyed; Unity's overloaded == is then true
        // against null, so no UI is touched.
        if (this == null || gameObject == null) {
            return true;
        }

        _downloading = false;
        _spinButton.SetActive(true);
        _downloadRoot.SetActive(false);
        
        if (OnClickCb != null) {
            OnClickCb();
        }

        return true;
    }

    void DownloadStatus(int status) {
        if (this == null || gameObject == null) {
            return;
        }
        
        // status is a percent, so 45 gives a bar value of 0.45 and the text "Downloading: 45%".
        _progressBar.SetValue(status / 100f, false);
        _progressText.text = "Downloading: " + status + "%";
    }

    void DownloadError(DownloadRequest req) {
        if (this == null || gameObject == null) {
            return;
        }
        
        // Clearing _downloading lets a later click start the download again.
        _downloading = false;
        _progressText.text = "Downloading Error";
    }
}
