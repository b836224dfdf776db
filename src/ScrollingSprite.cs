/*
 * Scrolls a strip of tiled sprites as a background and fades matching free-spins overlay sprites
 * in or out. Setup measures one tile's height in world units. ScrollBg accumulates an offset in
 * _pos and, for the vertical direction, places each tile from that offset modulo the tile height
 * so the strip wraps. On enable the strip is measured and moved back to its starting offset.
 */
using DG.Tweening;
using UnityEngine;

public class ScrollingSprite : MonoBehaviour
{
    public float _startPos { get; private set; }

    public SpriteRenderer[] _parts;
    public SpriteRenderer[] _partsFS;

    public enum ScrollDirection
    {
        Horizontal,
        Vertical
    }
    public ScrollDirection _scrollDirection;

    float _spriteHeight;
    public float _targetHeight;
    public float _scrollSpeed;
    public float _pos;
    public bool _isSetup { get; private set; }

    void Awake()
    {
        // The inspector value of _pos is remembered so OnEnable can return the strip to it.
        _startPos = _pos;
    }

    void OnEnable()
    {
        if( !gameObject.activeInHierarchy )
            return;

        Setup();
        // Scrolling by the start offset minus the current offset makes _pos equal _startPos again.
        ScrollBg( -_pos + _startPos );
    }

    public void Hide()
    {
        gameObject.SetActive( false );
        enabled = false;
    }

    public void Show()
    {
        gameObject.SetActive( true );
        enabled = true;
    }

    public void ApplySkin( Sprite sprite, Sprite spriteFS )
    {
        Color transparent = new Color( 1, 1, 1, 0 );

        for( int i = 0; i < _parts.Length; ++i )
        {
            SpriteRenderer part = _parts[i];
            part.gameObject.SetActive( true );
            part.sprite = sprite;

            if( i < _partsFS.Length )
            {
                SpriteRenderer partFS = _partsFS[i];
                if( partFS != null )
                {
                    if( spriteFS == null )
                    {
                        partFS.gameObject.SetActive( true );
                    }
                    else
                    {
                        partFS.gameObject.SetActive( true );
                        partFS.sprite = spriteFS;
                        partFS.color = transparent;
                    }
                }
            }
        }
    }

    public void SetFreeSpins( bool val, float animTime, int tweenId )
    {
        if( _partsFS != null )
        {
            foreach( SpriteRenderer part in _partsFS )
            {
                part.DOFade( val ? 1 : 0, animTime ).SetId( tweenId );
            }
        }
    }

    public void Setup()
    {
        // Tile height in world units; e.g. a 512-pixel sprite at 100 pixels per unit is 5.12 tall.
        _spriteHeight = _parts[0].sprite.rect.height * ( 1f / _parts[0].sprite.pixelsPerUnit );
        _isSetup = true;
    }

    public void ScrollBg( float scrollAmount )
    {
        if( !enabled )
            return;

        scrollAmount = -scrollAmount;

        _pos -= scrollAmount;

        // C# % keeps the sign of _pos, so negative offsets give a negative remainder.
        float partPos = _pos % _spriteHeight;
        partPos += _spriteHeight / 2.0f;

        if( _scrollDirection == ScrollDirection.Vertical )
        {
            for( int i = 0; i < _parts.Length; i++ )
            {
                var part = _parts[i];
                part.transform.localPosition = new Vector3( 0, Mathf.Floor( _targetHeight - i * _spriteHeight - partPos + _spriteHeight - 50 ) );
            }
        }
    }
}
