/*
 * Plays the grand jackpot banner as a single coroutine. It works out the winnings from the
 * ProgressiveLite prize pool and the last bet, then adds them to the player's credits at once. It
 * then runs the Spine in and loop animations, coin effect and trigger sound. After the in time it
 * starts a count-up sound loop and counts the banner's own balance and the last-win display up to
 * the winnings. It also adds the winnings to the spin's total payout. Finally it fades the loop,
 * plays the out animation, clears the tourney jackpot counter and destroys itself.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Spine.Unity;

public class DragonsPearlGrandJackpot : CustomSingleSymbolReelJackpotBanner
{
    public FCSoundClip _triggerSound;
    public SkeletonAnimation _anim;
    public float _animInTime;
    public string _animIn;
    public string _animLoop;
    public float _animOutTime;
    public string _animOut;
    public float _countUpTime;
    public float _delayBeforeClose;

    public override IEnumerator PlayAnimationCor()
    {
        ProgressiveLite progLite = SlotMachine.instance._model.GetCustomMechanics<ProgressiveLite>();
        // The ulong cast applies to the prize pool before it is divided by PRIZEPOOL_MOD, and the
        // result is scaled by the last bet.
        double winnings = (ulong)progLite._prizePoolWinnings / ProgressiveLite.PRIZEPOOL_MOD * SlotMachine.instance._model._lastBetAmount;
        Brain.instance._credits.AddCredits(winnings, false, CreditBalanceModel.Giver.SlotMachineWin);
        // Hidden so the banner's balance appears only when the count-up starts.
        _creditBalance.gameObject.SetActive(false);

        _anim.state.SetAnimation(0, _animIn, false);
        _anim.state.AddAnimation(0, _animLoop, true, _animInTime);

        Core.Get<BigWinText>().StartCoins(true, new Vector3(512f, 0f, 0f), null);

        AudioPlayer.instance.PlaySoundEffect(_triggerSound);
        yield return new WaitForSeconds(_animInTime);

        AudioSource countUpSource = null;
        // Passes the sum of count-up, close delay and out time as the last argument, so the loop
        // is sized to the rest of the banner.
        AudioPlayer.instance.PlaySoundEffect(
            _countUpLoop, 0f, 1f, (src) => { countUpSource = src; },
            null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, _countUpTime + _delayBeforeClose + _animOutTime
        );

        _creditBalance.gameObject.SetActive(true);
        _creditBalance.Reset();
        // Waits one frame after Reset before the count-up starts.
        yield return null;

        _creditBalance.AddCredits(winnings, false, false, CreditBalanceModel.Giver.SlotMachineWin, "", 0, _countUpTime);
        CreditBalance.instanceLastWin.AddCredits(winnings, false, false, CreditBalanceModel.Giver.SlotMachineWin, "", 0, _countUpTime);
        SlotMachine.instance._model._currentSpinResultSummary._totalPayout += winnings;

        yield return new WaitForSeconds(_countUpTime);

        // With the one-second fade after it, the total hold equals _delayBeforeClose. For example,
        // 3 gives a 2 second wait plus the 1 second fade.
        yield return new WaitForSeconds(_delayBeforeClose - 1f);
        countUpSource.DOFade(0f, 1f);
        yield return new WaitForSeconds(1f);

        Core.Get<BigWinText>().StopCoins();
        _creditBalance.gameObject.SetActive(false);

        _anim.state.SetAnimation(0, _animOut, false);
        yield return new WaitForSeconds(_animOutTime);

        if (progLite._tourneyKey.IsNotEmpty())
        {
            JackpotCounterManager.instance.SetWin(progLite._tourneyKey, 0);
        }

        Destroy(gameObject);
    }
}
