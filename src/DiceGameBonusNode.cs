/*
 * A single dig spot in the bonus board: it remembers its position index and its owning bonus,
 * forwards clicks to it, and plays the reveal. The reveal shows either a chest or coins with its
 * own sound and effect, fading out the mound and fading in the prize.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DiceGameBonusNode : MonoBehaviour
{
    public Image _moundImage;
    public Image _holeImage;
    public Image _coinImage;
    public CanvasGroup _prizeCg;

    public FCSoundClip _coinsSound;
    public FCSoundClip _chestSound;

    public GameObject _revealCoinsVfx;
    public GameObject _revealChestVfx;

    public TextBoxProxy _coinRewardText;

    private DiceGameBonus _bonus;
    
    public int _prizeIndex { get; private set; }

    /// <summary>
    /// The mound is hidden when the spot was picked in an earlier session, so it appears already
    /// dug.
    /// </summary>
    public void Init(DiceGameBonus bonus, int prizeIndex, bool alreadyPicked)
    {
        _bonus = bonus;
        _prizeIndex = prizeIndex;

        if (alreadyPicked)
        {
            _moundImage.gameObject.SetActive(false);
        }
    }

    public void SetCoinReward(double coinReward)
    {
        _coinRewardText.text = "<sprite=0>" + coinReward.ToString("N0");
    }
    
    public IEnumerator RevealPrize(Sprite chest)
    {
        FCSoundClip revealSfx = _coinsSound;

        // A non-null sprite means the chest jackpot, which replaces the coin image and hides the
        // coin amount text.
        if (chest != null)
        {
            _coinImage.sprite = chest;
            revealSfx = _chestSound;
            _coinRewardText.gameObject.SetActive(false);

            if (_revealChestVfx != null)
            {
                _revealChestVfx.SetActive(true);
            }
        }
        else
        {
            if (_revealCoinsVfx != null)
            {
                _revealCoinsVfx.SetActive(true);
            }
        }

        AudioPlayer.instance.PlaySoundEffect(revealSfx);

        // The mound is deactivated only after its fade completes, so it stays visible while
        // fading.
        _moundImage.DOFade(0, 0.8f).OnComplete(() => { _moundImage.gameObject.SetActive(false); });
        _prizeCg.gameObject.SetActive(true);

        // Yields until the prize has fully faded in, so the bonus coroutine waits for the reveal
        // to finish.
        yield return _prizeCg.DOFade(1, 0.8f).WaitForCompletion();
    }

    public void OnClick()
    {
        _bonus.PrizeClicked(this);
    }
}
