/*
 * Sets a UI fill's width to progress across _fillBounds, either instantly or with a DOTween size
 * tween, and hides the fill whenever progress is zero.
 */
using DG.Tweening;
using UnityEngine;

public class ProgressBarSimple : MonoBehaviour
{
    public RectTransform _fill;
    public FloatRange _fillBounds;

    public void SetProgress( float progress, float animTime = 0.0f )
    {
        Vector2 size = _fill.sizeDelta;
        // e.g. _min 10, a length of 100 and progress 0.5 give a width of 60.
        size.x = _fillBounds._min + _fillBounds.GetLength() * progress;
        // Finishing any running tween first keeps an earlier animation from overwriting the new
        // size.
        _fill.DOComplete();

        if( Mathf.Approximately( animTime, 0.0f ) )
        {
            _fill.sizeDelta = size;
            if( Mathf.Approximately( progress, 0.0f ) )
            {
                _fill.gameObject.SetActive( false );
            }
            else
            {
                _fill.gameObject.SetActive( true );
            }
        }
        else
        {
            if( !Mathf.Approximately( progress, 0.0f ) )
            {
                _fill.gameObject.SetActive( true );
            }

            _fill.DOSizeDelta( size, animTime ).SetId( _fill )
                .OnComplete(
                    () =>
                    {
                        if( Mathf.Approximately( progress, 0.0f ) )
                        {
                            _fill.gameObject.SetActive( false );
                        }
                    }
                );
        }
    }
}
