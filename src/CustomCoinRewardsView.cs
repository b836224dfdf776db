/*
 * Plays the coin-reward presentation as a blocking step after the reels stop. Awake finds the
 * machine singleton and its CustomCoinRewards mechanic and registers the coroutine with
 * OnReelsStopBlocking, and OnDestroy removes it. On a triggered spin each coin symbol moves to the
 * overlay layer and flies to one shared point. The last coin's arrival pays out, and after a hold
 * every symbol flies back and returns to the symbols layer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Holoville.HOTween;
using DG.Tweening;

public class CustomCoinRewardsView : MonoBehaviour {
    private SlotMachine _slotMachine;
    private CustomCoinRewards _customCoinRewards;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _customCoinRewards = _slotMachine._model.GetCustomMechanics<CustomCoinRewards>();
        _slotMachine.OnReelsStopBlocking.Add(OnReelsStopBlocking);
    }

    private void OnDestroy() {
        _slotMachine.OnReelsStopBlocking.Remove(OnReelsStopBlocking);
    }
    private System.Collections.IEnumerator OnReelsStopBlocking() {
        if (_customCoinRewards != null && _customCoinRewards._triggered) {
            // Start positions are stored in _symbolPositions order so the return loop can index
            // them by the same i.
            List<Vector3> initialPositions = new List<Vector3>();
            for(int i = 0; i < _customCoinRewards._symbolPositions.Count; i++) {
                CustomCoinRewards.SymbolPosition symbolPosition = _customCoinRewards._symbolPositions[i];
                ReelSymbol symbol = ReelManagerView.instance.GetSymbols(symbolPosition._col)[symbolPosition._row];
                // All coins fly to the reels holder position moved 1000 units along negative z, so
                // they stack at one point over the reels.
                Vector3 finalPos = _slotMachine._reelsHolder.position + new Vector3(0, 0, -1000);
                bool isLastCoin = i == _customCoinRewards._symbolPositions.Count - 1;
                initialPositions.Add(symbol._SymbolRoot.position);
                HelperMethods.ChangeLayer(symbol.gameObject, Layers.reelsOverlayLayerMask);
                Animate(symbol, finalPos, 0.5f, new Vector3(1.4f, 1.4f, 1), () => {
                    if (isLastCoin) {
                        double coinRewardAmount = 0;
                        // During free spins the spew amount is 0 and it targets the free-spin
                        // balance when one exists, while the win text still shows the full
                        // _winAmount.
                        if (!SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins) {
                            coinRewardAmount = _customCoinRewards._winAmount;
                        }
                        CreditBalance creditBal = CreditBalance.instanceTotalCredits;
                        if (_slotMachine._model._isFreeSpinningOrWonFreeSpins && CreditBalance.instanceFreeSpin != null) {
                            creditBal = CreditBalance.instanceFreeSpin;
                        }
                        SpewManager.instance.SpewFakeCoins(coinRewardAmount, 0.1f, symbol._SymbolRoot, Vector3.zero, creditBal, 1, false, null, CoinSpewType.Normal);
                        _slotMachine._regularWinMessages.ShowWinAmount(_customCoinRewards._winAmount, symbol._SymbolRoot.position + new Vector3(0, 0, -20), new Vector3(0, 50, 0), 1.6f, 1, 1);
                    }
                });
            }
            // Covers the 0.5 s outbound tweens plus a 1 s hold.
            yield return new WaitForSeconds(1.5f);
            for (int i = 0; i < _customCoinRewards._symbolPositions.Count; i++) {
                CustomCoinRewards.SymbolPosition symbolPosition = _customCoinRewards._symbolPositions[i];
                ReelSymbol symbol = ReelManagerView.instance.GetSymbols(symbolPosition._col)[symbolPosition._row];
                Animate(symbol, initialPositions[i], 0.5f, Vector3.one, () => {
                    HelperMethods.ChangeLayer(symbol.gameObject, Layers.symbolsLayerMask);
                });
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Position and scale run as two tweens of equal length; only the eased position tween fires
    /// the callback.
    /// </summary>
    public void Animate(ReelSymbol symbol, Vector3 finalPos, float duration, Vector3 scale, Action callback) {
        HOTween.To(symbol._SymbolRoot, duration, new TweenParms()
            .Prop("position", finalPos)
            .Ease(EaseType.EaseOutQuad)
            .OnComplete(() => {
                if (callback != null) { callback(); }
            }));
        HOTween.To(symbol._SymbolRoot, duration, new TweenParms()
            .Prop("localScale", scale));
    }
}
