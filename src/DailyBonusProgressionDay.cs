/*
 * Drives one day circle in the daily bonus progression bar. SetData chooses the completed or
 * incomplete art, the label and the multiplier text. The two coroutines animate the current day
 * turning complete and the next day sending its multiplier to the gift box.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusProgressionDay : MonoBehaviour
{
  public RectTransform _circleComplete; //Green button with Check mark
  public Image _circleCompleteImg;
  public RectTransform _circleIncomplete; //Blue Button with "Day 1" text
  public Image _circleIncompleteImg;
  public TextBoxProxy _multiplier;
  public TextBoxProxy _dayText;

  /// <summary>
  /// Completed days hide their multiplier, and only incomplete days show the "Nx" text.
  /// </summary>
  public void SetData(bool completed, int day, int multiplier)
  {
    _circleComplete.gameObject.SetActive(completed);
    _circleIncomplete.gameObject.SetActive(!completed);
    _multiplier.gameObject.SetActive(!completed); //We will hide it if the day is already complete to be re-used for the gift box
    _dayText.text = "Day " + day;
    _multiplier.text = multiplier + "x";
  }

  /// <summary>
  /// Scales the circle up, then cross-fades. The complete image is forced to alpha 0 before being
  /// enabled, so it fades in rather than popping. The incomplete circle is disabled only after the
  /// fade ends.
  /// </summary>
  public System.Collections.IEnumerator AnimateCompletedDay(float scaleUpTime, float scaleUpAmount, AnimationCurve scaleUpCurve, float changeArtDelay, float changeArtTime)
  {
    RectTransform rt = GetComponent<RectTransform>();
    rt.DOScale(new Vector3(scaleUpAmount, scaleUpAmount, 1), scaleUpTime).SetEase(scaleUpCurve);

    yield return new WaitForSeconds(changeArtDelay);

    //Switch images
    _circleIncompleteImg.DOFade(0, changeArtTime);
    _circleComplete.gameObject.SetActive(true);
    Color _fadeColor = _circleCompleteImg.color;
    _fadeColor.a = 0;
    _circleCompleteImg.color = _fadeColor;
    _circleCompleteImg.DOFade(1, changeArtTime);

    yield return new WaitForSeconds(changeArtTime);

    _circleIncomplete.gameObject.SetActive(false);
  }

  /// <summary>
  /// Returns right after starting the multiplier's move and scale tweens, so callers cannot wait on
  /// it for the move to finish.
  /// </summary>
  public System.Collections.IEnumerator AnimateNextDay(float scaleUpTime, float scaleUpAmount, AnimationCurve scaleUpCurve, 
    float multiplierMoveDelay, float multiplierMoveTime, float multiplierScaleAmount, AnimationCurve multiplierScaleCurve, Vector3 multpiplierEndPos)
  {
    //Scale up icon
    RectTransform rt = GetComponent<RectTransform>();
    rt.DOScale(new Vector3(scaleUpAmount, scaleUpAmount, 1), scaleUpTime).SetEase(scaleUpCurve);

    yield return new WaitForSeconds(multiplierMoveDelay);

    //Move multiplier up to gift box
    RectTransform mult = _multiplier.GetComponent<RectTransform>();
    mult.DOScale(new Vector3(multiplierScaleAmount, multiplierScaleAmount, 1), multiplierMoveTime).SetEase(multiplierScaleCurve);
    mult.DOMove(multpiplierEndPos, multiplierMoveTime);
  }
}
