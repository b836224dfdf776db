/*
 * Tweens float or color shader properties on a set of renderers between configured start and end
 * values, forward or reversed. It plays forward on enable when _runOnEnable is set. When a sibling
 * AnimationEventsListener reports a 'disable' event, it plays in reverse and then deactivates the
 * object. Every tween carries the component's instance id, so OnDestroy can kill them all.
 */
using DG.Tweening;
using UnityEngine;
public class MaterialPropAnimator : MonoBehaviour
{
    [SerializeField]
    private Entry[] _animatedMaterials;

    [System.Serializable]
    public class Entry
    {
        public MeshRenderer _renderer;
        public string _propertyName;
        public PropType _propertyType;
        public float _floatStartValue;
        public float _floatEndValue;
        public Color _colorStartValue;
        public Color _colorEndValue;
        public float _duration = 0.5f;
    }

    public enum PropType
    {
        Float,
        Color,
    }

    [SerializeField]
    private bool _runOnEnable;

    void Awake()
    {
        AnimationEventsListener animatedPanel = GetComponent<AnimationEventsListener>();
        if (animatedPanel)
        {
            animatedPanel.OnEventReceived += OnEvent;
        }
    }

    void OnEvent(string eventName)
    {
        if (eventName == "disable")
        {
            Animate(false, true);
        }
    }

    private void OnEnable()
    {
        if (_runOnEnable)
        {
            Animate(true, false);
        }
    }

    void OnDestroy()
    {
        DOTween.Kill(GetInstanceID());
    }

    public void Animate(bool direct, bool disableOnComplete)
    {
        // Inactive objects are not animated.
        if (!gameObject.activeSelf)
            return;

        if (_animatedMaterials == null)
            return;

        Tweener t = null;

        foreach (var s in _animatedMaterials)
        {
            // Entries with no renderer or material are skipped. Renderer.material gives this
            // renderer its own material instance, so other objects sharing the material are
            // unaffected.
            if (s._renderer == null || s._renderer.material == null)
                continue;

            var mat = s._renderer.material;

            switch (s._propertyType)
            {
                case PropType.Float:

                    // direct plays start to end, and false swaps the pair. The property is set to
                    // the starting value first, so the tween always begins there.
                    float startValue = direct ? s._floatStartValue : s._floatEndValue;
                    float endValue = direct ? s._floatEndValue : s._floatStartValue;

                    mat.SetFloat(s._propertyName, startValue);

                    var tween = mat.DOFloat(endValue, s._propertyName, s._duration).SetId(GetInstanceID());

                    if (t == null)
                        t = tween;

                    break;
                case PropType.Color:

                    Color startColor = direct ? s._colorStartValue : s._colorEndValue;
                    Color endColor = direct ? s._colorEndValue : s._colorStartValue;

                    mat.SetColor(s._propertyName, startColor);

                    var tween2 = mat.DOColor(endColor, s._propertyName, s._duration).SetId(GetInstanceID());

                    if (t == null)
                        t = tween2;

                    break;
            }
        }

        // Deactivation hangs on the first tween created, so it happens when the first valid
        // entry's tween finishes.
        if (disableOnComplete && t != null)
        {
            t.OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
