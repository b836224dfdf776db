/*
 * Removes itself from its GameObject as soon as it wakes. After that, none of its other lifecycle
 * callbacks run and its serialized settings take no effect.
 */
using UnityEngine;

public class ClonedSpineDisabler: MonoBehaviour
{
    [SerializeField] 
    private Sprite _placeholderSprite;

    [SerializeField]
    private bool _createPlaceholder = true;

    private SkeletonAnimation[] _animations;
    private GameObject placeholderObj;
    private SpriteRenderer _spriteRenderer;

    private void Awake()
    {
        Destroy(this);
    }
}
