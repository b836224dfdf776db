/*
 * Shows the completion panel for a quest map. Init picks the reward sprite, skin and text by map
 * index, stores the map and starts the intro animation, whose named events play sounds.
 * StartRewardAnimation hands the reward image to the map for its own animation, fades out the text
 * and the black layer, and schedules Close after _hideDelay. Hiding is refused until Close clears
 * _animating.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TimedEventQuestMapComplete : WindowV2 {

    [Header("Linked Objects")]
    public Sprite[] _rewardSprites;

    [Header("UI")]
    public Image _rewardImage;
    public SkeletonAnimation _rewardSkel;
    public GenericAnimation _animator;
    public CanvasGroup _textCanvasGroup;
    public TextBoxProxy _completeText;
    public float _hideDelay;

    public string[] _rewardSkins;
    public string[] _rewardTexts;

    [Header("Sounds")]
    public FCSoundClip _gemShow;
    public FCSoundClip _bannerMove;

    TimedEventQuestMap _map;
    bool _animating;

    /// <summary>
    /// _animating starts true, so CanHide blocks hiding until the reward sequence reaches Close.
    /// </summary>
    private void Awake() {
        _animating = true;
    }

    /// <summary>
    /// mapIndex indexes all three reward arrays, so each array needs an entry for it whenever its
    /// target object is set.
    /// </summary>
    public void Init(int mapIndex, TimedEventQuestMap map) {
        if (_rewardImage != null) {
            _rewardImage.sprite = _rewardSprites[mapIndex];
        }
        if (_rewardSkel != null) {
            _rewardSkel.initialSkinName = _rewardSkins[mapIndex];
            _rewardSkel.Reset();
        }
        if (_completeText != null) {
            _completeText.text = _rewardTexts[mapIndex];
        }
        _map = map;

        if (_animator != null) {
            _animator.OnEvent += AnimatorOnEvent;
            _animator.Play();
        }
    }

    void AnimatorOnEvent(string eventName) {
        switch (eventName) {
            case "ShowGem": {
                AudioPlayer.instance.PlaySoundEffect(_gemShow);
                break;
            }
            case "BannerMove": {
                AudioPlayer.instance.PlaySoundEffect(_bannerMove);
                break;
            }
        }
    }

    public void StartRewardAnimation() {
        if (_rewardImage != null) {
            _map.ShowMapCompleteAnimation(_rewardImage.transform);
        }
        if (_rewardSkel != null) {
            _rewardSkel.gameObject.SetActive(false);
        }
        _textCanvasGroup.DOFade(0f, 0.2f);
        UiManager.instance.RemoveBlackLayer(0.2f);

        // Close runs only after _hideDelay seconds; until then CanHide returns false.
        HelperMethods.CallAfterDelay(Close, _hideDelay);
    }

    protected override bool CanHide() {
        return !_animating;
    }

    void Close() {
        _animating = false;
        CloseButton();
    }
}
