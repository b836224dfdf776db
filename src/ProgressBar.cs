/*
 * Scales a bar between _minSize and _maxSize through a sliced sprite's width or a transform's x
 * scale, and Init captures the full size lazily on the first SetValue.
 */
using UnityEngine;

public class ProgressBar : ProgressBarControlBase
{
    public Transform _barT;
    public tk2dSlicedSprite _bar;

    public float _minSize;
    public float _maxSize;

    float _barSize;

    public void Init()
    {
        if( _bar != null )
        {
            _barSize = _bar.dimensions.x;
        }

        if( _barT != null )
        {
            _barSize = _barT.localScale.x;
        }

        // If both targets are set, the transform's x scale becomes the full size.
        _maxSize = _barSize;
    }

    public override void SetValueRange( float minVal, float maxVal ) { }

    public override void SetValue( float percent, bool immediate = false, float overrideDelay = 0.0f )
    {
        if( _maxSize == 0.0f )
            Init();

        // Mathf.Lerp clamps percent to 0..1; e.g. 0.25 with sizes 0 and 200 gives 50.
        float tmp = Mathf.Lerp( _minSize, _maxSize, percent );

        if( _bar != null )
        {
            _bar.dimensions = new Vector2( tmp, _bar.dimensions.y );
            _bar.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
        }

        if( _barT != null )
        {
            Vector3 scale = new Vector3( tmp, _barT.localScale.y, _barT.localScale.z );
            _barT.localScale = scale;
        }
    }
}
