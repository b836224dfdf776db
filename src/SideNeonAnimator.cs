/*
 * Makes this object's Image and/or SpriteRenderer pulse forever: the alpha fades to 0.6 over 1 s
 * and back again, or to 0 on objects named side-t or side-b.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SideNeonAnimator : MonoBehaviour {
    private const float Duration = 1f;
    private const float FinalValue = 0.6f;

    void Start() {
        var finalValue = FinalValue;
        if (name == "side-t" || name == "side-b") {
            finalValue = 0f;
        }

        Image image = GetComponent<Image>();
        if (image != null) {
            image.DOFade(finalValue, Duration).SetLoops(-1, LoopType.Yoyo);
        }

        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null) {
            spriteRenderer.DOFade(finalValue, Duration).SetLoops(-1, LoopType.Yoyo);
        }
    }
}
