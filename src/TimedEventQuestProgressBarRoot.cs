/*
 * Slides an extra info panel between a shown position, read from its layout in Awake, and
 * _hiddenPosY, toggling between them on request. The panel starts hidden. It is deactivated after
 * hiding and activated before showing, so the slide is visible both ways.
 */
using UnityEngine;
using DG.Tweening;

public class TimedEventQuestProgressBarRoot : MonoBehaviour {
    [Header("UI")] public Transform _progressBarRoot;
    public Transform _moreInfoRoot;
    
    [Header("Config")] public float _slideTime;
    public float _hiddenPosY;
    
    bool _showingMoreInfo;
    float _showPosY;

    void Awake() {
        if (_moreInfoRoot != null) {
            // The panel's authored Y position is saved as the shown position before the panel is
            // moved away.
            _showPosY = _moreInfoRoot.localPosition.y;
            HideInfoPanel(true);
        }
    }

    public void ToggleInfoPanel(bool immediate) {
        if (_showingMoreInfo) {
            HideInfoPanel(immediate);
        } else {
            ShowInfoPanel(immediate);
        }
    }

    public void HideInfoPanel(bool immediate) {
        if (immediate) {
            _moreInfoRoot.localPosition = new Vector3(_moreInfoRoot.localPosition.x, _hiddenPosY);
            _moreInfoRoot.gameObject.SetActive(false);
            _showingMoreInfo = false;
        } else {
            _moreInfoRoot.DOLocalMoveY(_hiddenPosY, _slideTime).OnComplete(() => {
                // _showingMoreInfo changes only when the slide finishes, so a toggle made during a
                // slide chooses the same direction again.
                _showingMoreInfo = false;
                _moreInfoRoot.gameObject.SetActive(false);
            });
        }
    }

    void ShowInfoPanel(bool immediate) {
        if (immediate) {
            _moreInfoRoot.localPosition = new Vector3(_moreInfoRoot.localPosition.x, _showPosY);
            _moreInfoRoot.gameObject.SetActive(true);
            _showingMoreInfo = true;
        } else {
            _moreInfoRoot.gameObject.SetActive(true);
            _moreInfoRoot.DOLocalMoveY(_showPosY, _slideTime).OnComplete(() => {
                _showingMoreInfo = true;
            });
        }
    }
}
