/*
 * One pickable tile in the pick game. Awake caches the button and the shared
 * MultiStagePickGameView, and Init then registers the select callback, picks a Spine skin and
 * clones the vfx prefabs. A click marks the item picked, fires the callback, stores its position
 * and advance graphic on the parent view and reveals the parent's current pick. ShowPrize formats
 * the prize for its type and dims reveals that were not collected. It then either runs the pick
 * animation coroutine or swaps the button sprite.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PickItem : MonoBehaviour
{
    public Sprite _selectedSprite;
    public Image _buttonImage;

    public TextBoxProxy _prizeText;
    public TextBoxProxy _nonCollectedPrizeText;
    public TextBoxProxy _creditsText;
    public GameObject _multiplierObject;
    public TextBoxProxy _multiplierText;
    public Color _multiplierColor;
    public GameObject _advanceSprite;
    public GameObject _collectAllSprite;

    [Header("PickItem Animation")]
    public SkeletonAnimation _pickAnim;
    public GameObject _pulseVfx;
    public GameObject _pickVfx;
    public GameObject _prizeIncreaseVfx;

    Button _button;
    MultiStagePickGameView _parentView;
    string _animIdle = "00_static_highlighted";
    string _animPicked = "01_anim02";
    string _animUnselected = "00_static_unselected";

    /// <summary>
    /// PickGameLevel.ShowUnPickedItems reads this to tell which items still need a reveal.
    /// </summary>
    public bool _picked = false;

    Action OnPickCallback;

    void Awake()
    {
        _button = GetComponent<Button>();
        _prizeText.gameObject.SetActive(false);
        _parentView = MultiStagePickGameView._instance;
    }

    /// <summary>
    /// Needs Awake to have run, since it uses the cached button. The skin name is the prefix plus
    /// the lowercased object name; for example, prefix "gem_" on an object named "Pick1" gives
    /// "gem_pick1".
    /// </summary>
    public void Init(Action clickCallback, string _animSkinPrefix) {
        // += appends, so each Init call adds another subscriber.
        OnPickCallback += clickCallback;
        _button.interactable = false;

        if (_pickAnim != null)
        {
            var transformName = transform.name;
            _pickAnim.initialSkinName = _animSkinPrefix + transformName.ToLower();
            _pickAnim.Reset();
            _pickAnim.state.AddAnimation(0, _animIdle, false, 0);
        }
        // From here the field holds the clone parented to this item, and EnablePick and ShowPrize
        // toggle that clone.
        _pulseVfx = Instantiate(_pulseVfx, transform);

        if (_prizeIncreaseVfx != null) {
            _prizeIncreaseVfx = Instantiate(_prizeIncreaseVfx, transform);
            _prizeIncreaseVfx.SetActive(false);
        }
    }

    public void OnClick()
    {
        // Clicks are ignored while the parent view reports picks disabled, even if the button is
        // still interactable.
        if (!_parentView.PicksEnabled)
            return;

        _picked = true;

        // The callback runs before _currentPick is read below, so any change it makes to the
        // parent view is seen by the code that follows.
        if (OnPickCallback != null)
            OnPickCallback();

        var rectTransform = gameObject.GetComponent<RectTransform>();

        _parentView._lastPickPosition = rectTransform.position;

        var prize = _parentView._currentPick;
        // The parent view gets the collect-all graphic for collect-all prizes and the advance
        // graphic for every other type.
        _parentView._advanceImage = prize._prizeType == MultiStagePickGame.PrizeType.COLLECT_ALL ? _collectAllSprite : _advanceSprite;

        ShowPrize(prize, true);
    }

    IEnumerator PlayPickAnimation(double prizeAmount, bool collected) {
        if (collected)
        {
            // play pick anim
            _pickAnim.state.SetAnimation(0, _animPicked, false);

            Instantiate(_pickVfx, transform);

            // Only prizes above 10 are credited to the balance with a coin burst. For example, a
            // prize of 8 plays the animation and vfx but adds no credits.
            if (prizeAmount > 10)
            {
                var balance = _parentView._totalCoinsCreditBalance;

                balance.AddCredits(
                    prizeAmount,
                    giver: CreditBalanceModel.Giver.SlotMachineWin,
                    timeOverride: _parentView.CreditCountUpTime(prizeAmount)
                );
                _parentView._coinPile.Explode(1f, transform.position);
            }

            // Holds the picked animation for 0.3 seconds before settling into the unselected pose;
            // uncollected reveals go straight to that pose.
            yield return new WaitForSeconds(0.3f);
        }
        _pickAnim.state.SetAnimation(0, _animUnselected, false);
    }

    public void EnablePick(bool enabled)
    {
        _button.interactable = enabled;
        _pulseVfx.gameObject.SetActive(enabled);
    }

    void ShowPrize(MultiStagePickGame.PickInfo prize, bool collected) {
        // Collected and uncollected reveals write to separate text boxes, and the credits label is
        // shown only for collected ones.
        TextBoxProxy prizeText = collected ? _prizeText : _nonCollectedPrizeText;
        prizeText.gameObject.SetActive(true);
        _creditsText.gameObject.SetActive(collected);
        _pulseVfx.gameObject.SetActive(false);
        _button.interactable = false;
        prizeText.text = HelperMethods.ConvertToShortNumberNotation(prize._prize);

        // Multiplier prizes hide the prize and credits text and show the value in the multiplier
        // text instead. A collected multiplier object is handed to the parent view.
        if (prize._prizeType == MultiStagePickGame.PrizeType.MULTIPLIER) {
            _multiplierObject.SetActive(true);
            _multiplierText.color = _multiplierColor;
            prizeText.gameObject.SetActive(false);
            _creditsText.gameObject.SetActive(false);
            _multiplierText.text = HelperMethods.ConvertToShortNumberNotation(prize._prize);

            if (collected) {
                _parentView._multiplierText = _multiplierObject;
            }
            else {
                var color = Color.white;
                // White at half alpha, so uncollected reveals show dimmed.
                color.a *= 0.5f;
                _multiplierObject.GetComponent<Image>().color = color;
                _multiplierText.color = color;
            }
        }
        else if (prize._prizeType == MultiStagePickGame.PrizeType.COLLECT_ALL) {
            prizeText.gameObject.SetActive(true);
            _advanceSprite.SetActive(false);
            _collectAllSprite.SetActive(true);
        }
        else
        {
            if (prize._prizeType == MultiStagePickGame.PrizeType.ADVANCE) {
                if (_parentView.FinalLevel)
                {
                    // On the final level the advance prize appends a second line to the credits
                    // text instead of showing the advance graphic.
                    _creditsText.text += "\nAnd COMPLETE";
                }
                else {
                    _advanceSprite.SetActive(true);
                }
            }
        }

        if (!collected) {
            var color = Color.white;
            color.a *= 0.5f;
            prizeText.color = color;
            if(_collectAllSprite != null)
                _collectAllSprite.GetComponent<Image>().color = color;
            if(_advanceSprite != null)
                _advanceSprite.GetComponent<Image>().color = color;
        }

        // Without a Spine pick animation, the button just swaps to the selected sprite.
        if (_pickAnim != null)
        {
            StartCoroutine(PlayPickAnimation(prize._prize, collected));
        }
        else
        {
            _buttonImage.sprite = _selectedSprite;
        }
        
    }

    public void ShowUnpickedPrize(bool collected, MultiStagePickGame.PickInfo prize) {
        ShowPrize(prize, collected);

        // Only collected reveals play the pick sound, once per item.
        if(collected)
            _parentView.PlayPickSound();
    }

    public void ShowPrizeIncreasedVfx(){
        if(_prizeIncreaseVfx != null)
            _prizeIncreaseVfx.SetActive(true);
    }
}
