/*
 * Runs a free-spin overlay effect. On Start, the background sprite's colour is tweened to 60%
 * black over one second. StopFreeSpinEffect stops the five particle systems, fades the background
 * to fully transparent over 1.5 seconds, and marks the effect over. Update then destroys the
 * object once the fade has nearly finished.
 */
using Holoville.HOTween;
using UnityEngine;

public class FreeSpinEffect : MonoBehaviour
{
    public ParticleSystem _ovalParticles;
    public ParticleSystem _leftBorderParticles;
    public ParticleSystem _rightBorderParticles;
    public ParticleSystem _topBorderParticles;
    public ParticleSystem _bottomBorderParticles;
    public tk2dSprite _darkenBackgroundSprite;

    private bool _effectOver;

	/// <summary>
	/// Cached in Awake so other code can reach this transform without looking it up.
	/// </summary>
	[HideInInspector] public Transform _t;

	private void Awake()
	{
		_t = transform;
	}

	// Use this for initialization
    private void Start ()
    {
        HOTween.To(_darkenBackgroundSprite, 1.0f, new TweenParms().Prop("color", new Color(0.0f, 0.0f, 0.0f, 0.6f)).Ease( EaseType.EaseInQuad ) );
    }
	
	// Update is called once per frame
    private void Update ()
    {
        if (_effectOver)
        {
            // The small threshold lets destruction happen as the eased fade approaches zero,
            // without requiring an exact 0 alpha.
            if (_darkenBackgroundSprite.color.a <= 0.001)
                Destroy(gameObject);
        }
    }

    public void StopFreeSpinEffect()
    {
        _ovalParticles.Stop();
        _leftBorderParticles.Stop();
        _rightBorderParticles.Stop();
        _topBorderParticles.Stop();
        _bottomBorderParticles.Stop();
        HOTween.To(_darkenBackgroundSprite, 1.5f,
            new TweenParms().Prop("color", new Color(0.0f, 0.0f, 0.0f, 0.0f)).Ease(EaseType.EaseInQuad));
        // Before this flag is set, Update never destroys the object, even if the alpha is low.
        _effectOver = true;
    }
}
