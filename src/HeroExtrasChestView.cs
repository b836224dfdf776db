/*
 * Shows progress toward an extras chest as a progress bar fed by XP gained for heroes, and
 * switches on a collect overlay when a chest is earned. Awake loads the persisted extras chest
 * model; InitForChestAnim can swap in another model, and AddExtrasExp then updates that model and
 * the bar.
 */
#region

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class HeroExtrasChestView : MonoBehaviour
{
  [Header("UI")]
  public ProgressBarControl _progressBar;
  public GameObject         _collectOverlay;
  public Transform          _extrasRootTf;

  [Header("Data")]
  public HeroCollectTuning       _tuning;
  public HeroCollectPersistedData _pd;
  public Button _collectButton    { get; private set; }

  /// <summary>
  /// True from when a level-up is detected until the delayed check confirms an earned chest; stays
  /// true if CheckForEarnedExtrasChest returns false.
  /// </summary>
  public bool _levelingUp { get; private set; }

  private ExtrasChestModel _model;

  private void Awake()
  {
    // Set default model
    _model = _pd._extrasChestModel;

    float totalXp = _tuning.GetCurrentExtrasChestTuning(_model)._xpNeeded;
    _progressBar._valueMax = totalXp;
    _progressBar._valueCur = _model._xpEarned;
    _progressBar.SetValue(_model._xpEarned, true, 0f);

    _collectButton = _collectOverlay.GetComponentInChildren<Button>();
    // The overlay shows when at least one chest is waiting to be redeemed.
    ToggleCollectExtrasOverlay(_pd._extrasChestModel._readyToRedeem > 0);

    // Hide the extras root if no hero is at max level
    ToggleExtrasRoot(_pd.HasHeroAtMaxLevel());
  }

  public void InitForChestAnim(ExtrasChestModel model)
  {
    _model = model;
  }

  public void AddExtrasExp(float newXp, HeroModel hero)
  {
    // With a hero, the tuning converts the raw XP; with null, the raw XP is used unchanged.
    float totalXp = hero != null ? _tuning.GetExtrasChestExpGain(newXp, hero, _model) : newXp;

    // Adds to the model's stored XP and uses the sum. Example: 80 earned plus 30 gained against
    // 100 needed gives 110, which takes the level-up branch.
    totalXp = _model._xpEarned += totalXp;
    float chestXpNeeded = _tuning.GetCurrentExtrasChestTuning(_model)._xpNeeded;
    _progressBar._valueMax = chestXpNeeded;
    if (totalXp >= chestXpNeeded)
    {
      _progressBar.SetValue(totalXp, false, 0);
      _levelingUp = true;

      // After one second, a confirmed chest shows the overlay and resets the model's XP to 0,
      // dropping the 10 over in the example above.
      StartCoroutine(DelayedCallCor(() =>
                                    {
                                      if (_tuning.CheckForEarnedExtrasChest(_model))
                                      {
                                        _progressBar.SetValue(totalXp, true, 0);
                                        ToggleCollectExtrasOverlay(true);
                                        _model._xpEarned = 0.0f;

                                        _levelingUp = false;
                                      }
                                    },
                                    1f));
    }
    else
    {
      _progressBar.SetValue(totalXp, false, 0f);
      _levelingUp = false;
    }
  }

  private IEnumerator DelayedCallCor(System.Action function, float delay)
  {
    yield return new WaitForSeconds(delay);
    function?.Invoke();
  }

  public void ToggleCollectExtrasOverlay(bool active)
  {
    _collectOverlay.SetActive(active);
  }

  public void ToggleExtrasRoot(bool active)
  {
    _extrasRootTf.gameObject.SetActive(active);
  }
}
