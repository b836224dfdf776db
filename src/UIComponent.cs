/*
 * Caches its transform, game object and starting local position, plus a width and height read from
 * whichever sprite reference is set.
 */
using UnityEngine;

public class UIComponent : MonoBehaviour
{
    //Either works
    public tk2dSprite _spriteForSize;
    public tk2dSlicedSprite _slicedSpriteForSize;

    [HideInInspector]
    public float _height;
    [HideInInspector]
    public float _width;

    [HideInInspector]
    public Vector3 _startPosition;

    [HideInInspector]
    public Transform _t;
    [HideInInspector]
    public GameObject _go;

    public virtual void Awake()
    {
        _t = transform;
        _go = gameObject;

        // The plain sprite's bounds win when both are set; when neither is set, _width and _height
        // keep their existing values.
        if (_spriteForSize != null)
        {
            Bounds b = _spriteForSize.GetBounds();
            _width = b.size.x;
            _height = b.size.y;
        }
        else if (_slicedSpriteForSize != null)
        {
            _width = _slicedSpriteForSize.dimensions.x;
            _height = _slicedSpriteForSize.dimensions.y;
        }

        _startPosition = _t.localPosition;
    }
}
