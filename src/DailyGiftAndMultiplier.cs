/*
 * Coroutine that morphs this gift icon and multiplier label into another instance's colour,
 * position, scale and size, after copying the label text to the target. All tweens start together.
 * The yield waits for the longer of the two durations, so a caller that yields on it resumes when
 * everything is done: move 0.5 and scale 0.8 waits 0.8 seconds.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DailyGiftAndMultiplier : MonoBehaviour
{
	public CanvasGroup _cg ;
	public Image _gift ;
	public RectTransform _giftRt ;
	public TextBoxProxy _multiplier ;
	public RectTransform _multiplierRt ;

	public IEnumerator AnimateTo( DailyGiftAndMultiplier target, float moveTime, Ease moveEase,
		float scaleTime, AnimationCurve scaleCurve, bool animateText = true )
	{
		// Copy stuff.
		target._multiplier.text = _multiplier.text ;

		// Move stuff.
		_gift.DOColor( target._gift.color, moveTime ) ;
		_giftRt.transform.DOMove( target._giftRt.transform.position, moveTime ).SetEase( moveEase ) ;
		_giftRt.transform.DOScale( target._giftRt.transform.localScale, scaleTime ).SetEase( scaleCurve ) ;
		_giftRt.DOSizeDelta( target._giftRt.sizeDelta, scaleTime ).SetEase( scaleCurve ) ;

		// When false, the label stays where it is and only its text is copied.
		if( animateText )
		{
			_multiplierRt.transform.DOMove( target._multiplierRt.transform.position, moveTime ).SetEase( moveEase ) ;
			_multiplierRt.transform.DOScale( target._multiplierRt.transform.localScale, scaleTime ).SetEase( scaleCurve ) ;
			_multiplierRt.DOSizeDelta( target._multiplierRt.sizeDelta, scaleTime ).SetEase( scaleCurve ) ;
		}

		// Wait.
		yield return new WaitForSeconds( Mathf.Max( moveTime, scaleTime ) ) ;
	}
}
