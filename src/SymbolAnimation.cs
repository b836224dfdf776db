using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using DG.Tweening;

/// <summary>
/// Attach this script to your symbol animation
/// It has lots of options that cover most use cases
/// This class manages a reference to all components that make up the symbol animation, 
/// animates these components, and broadcasts events that indicated in which state the animation is in.
/// 
/// A symbol can be completely static, using a sprite, or have some custom (timeline/sprite animation/particle) animation on top.
/// The static part is optional.
/// 
/// In addition to symbol animation you can also have a special 'static' that should be used for special symbols.
/// This is usually because special symbols should neither blurr nor dim during spinning, but stay on during the whole game.
/// </summary>
public class SymbolAnimation : MonoBehaviour 
{
	/// <summary>
	/// Which camera should be used for the symbol animation. Note that the symbol camera is used for all 3d symbols in Cluster Pays games where this component can not be used since it's 2d.
	/// </summary>
	public enum UsedCamera { Reels, Symbols, None }
	public UsedCamera _usedCamera;

	public FCSymbolMask _mask;

    /// <summary>
    /// Use this property to access the transform. The variable t is just for performance to cache the result of 'transform'.
    /// </summary>
    public Transform _t { get; private set; }

    /// <summary>
    /// This value is reset once the spin is stopped. So accessing this value during the game is fine, it contains the symbol type id, but accessing it after the game ist not.
    /// </summary>
    [HideInInspector]
    public SymbolValue _symbolValue;

    /// <summary>
    /// This is necessary because pooling is active at the moment.
    /// </summary>
    [HideInInspector]
    public int _poolIndex;

    /// <summary>
    /// This is the game object where the symbol animation is played which is not the special animation of the special symbol (because mechanic is different).
    /// It is usually a spine animation but can also be a game object which consists of particle systems and other components.
    /// </summary>
    public GameObject _animatedGameObject;

    /// <summary>
    /// The game object which should be used for special symbols during the symbol animation.
    /// </summary>
    public GameObject _specialAnimatedGameObject;
    /// <summary>
    /// Because during the special symbol animation another symbol does not behind the mask you should exchange its id to 'special stays always above anything mechanic'.
    /// </summary>
    public FCSymbolMask _specialAnimationMask;

    /// <summary>
    /// If you need a second special symbol animation you can set it up in this variable.
    /// </summary>
    public GameObject _specialAnimatedGameObject2;
    /// <summary>
    /// See variable above.
    /// </summary>
    public FCSymbolMask _specialAnimationMask2;

    /// <summary>
    /// This animation is fired if you use a tall symbol.
    /// </summary>
    public GameObject _smallAnimForTallSymbol;
    /// <summary>
    /// Ff this variable is set to true the _smallAnimForTallSymbol is played in addition to _specialAnimatedGameObject.
    /// </summary>
    public bool _playAnimationWithSmall;

    /// <summary>
    /// Sometimes aach time one of your symbols lands on the screen another animation should be played (in addition to your symbol animation). This object can be specified for this purpose.
    /// </summary>
    public GameObject _landingAnimation;

    /// <summary>
    /// A list of all animations which is used if any animation is played. To play a specific animation use the static objects above.
    /// </summary>
    public SkeletonAnimation[] _animations;

    /// <summary>
    /// If you symbol has a static part, insert it here but only if it's a spine animation.
    /// </summary>
    public SkeletonAnimation _staticAnimation;
    /// <summary>
    /// If you symbol has a static part, insert it here but only if it's a sprite renderer.
    /// </summary>
    public SpriteRenderer _staticAnimationSR;

    /// <summary>
    /// This game object is activated after the symbol animation has stopped.
    /// </summary>
    public GameObject _specialStatic;

    /// <summary>
    /// You can activate a blurred reel tint representation, which should be used if the symbol is used for the blurred reel animation.
    /// </summary>
    public GameObject _reelTint;

    /// <summary>
    /// This game object is shown around your symbol to mark it as framed (frame animation).
    /// </summary>
    public GameObject _frame;

    /// <summary>
    /// If you symbol has a blur animation during spinning, set this variable to the game object which represents your symbol in this case.
    /// </summary>
    public GameObject _blurredStatic;

    /// <summary>
    /// If you have a static symbol (without any animation), insert the sprite here.
    /// </summary>
    public Sprite _normalSprite;
    /// <summary>
    /// If you have a static symbol with highlight effect, insert the sprite for the highlight. It should actually be a copy of the sprite above with a highlight effect.
    /// </summary>
    public Sprite _highlightSprite;
    /// <summary>
    /// If you have blurred key visual overlay for tile-overlapped payline drawing, insert the sprite with a highlight effect here. It should be basically the same like the highlight sprite but with a frame around the sprite.
    /// </summary>
    public Sprite _blurredSprite;
    /// <summary>
    /// If this is true the payline animation only brightens the color of a static symbol instead of using the highlight sprite above.
    /// </summary>
    public bool _onlyColorHighlight;

    /// <summary>
    /// If you have a skull symbol for a collector set it here.
    /// </summary>
    public Texture2D _defaultRainbow;

    /// <summary>
    /// This is the default sprite provider to handle the switching of the symbols jackpot art.
    /// </summary>
    public SymbolArtProvider _artProvider;

    /// <summary>
    /// Instead of playing a spine animation if you use static sprites for your symbol this option plays a tween scale animation (like a breathing animation). Either set this to true or animate the symbol otherwise using the animation bool below. Use this setting if you only want to use a tween scale animation (coded in script) while you have a static symbol.
    /// </summary>
    public bool _useTweenAnimation;
    /// <summary>
    /// Use this setting if you not only want to use a tween scale animation (coded in script) while you have a static symbol but in addition a animated children animation (sprites, particles, whatever the symbol prefab has included).
    /// </summary>
    public bool _playAnimatedChildrenDuringTweenAnimation;

    /// <summary>
    /// This section is the specific part for the HOTween when you turn on the option to use it with _useTweenAnimation, but you should consider to port everything from HOTween to DOTween.
    /// </summary>
    [Serializable]
    public class TweenAnimationSettings
    {
        public bool _nonUniformScale;
        public float _scale = 1.13f;
        public Vector3 _scaleV3 = Vector3.one;
    }
    public TweenAnimationSettings _tweenSettings = new TweenAnimationSettings();

	[Space(10)]
	[Header("VFX Settings")]
	/// <summary>
	/// Set a transform here if you want to mask the particle attached to this transform.
	/// </summary>
	public Transform _fx;

	/// <summary>
	/// This section covers static child animations, which means they are active even if there is no symbol animation. Usually they are used to get masked themself for symbols like coins.
	/// </summary>
	[Space(10)]
	public SkeletonAnimation[] _staticChildAnimationsForMasking;
	
	/// <summary>
	/// This section helps to get a play and remove animators from a game object structure. They help to hide until it should played or automatically play an animator of a symbol.
	/// </summary>
	[Serializable]
	public class AnimChildren
	{
		public bool _initiated;
		/// <summary>
		/// A list of playable spine animations that should be part of the current symbol.
		/// </summary>
		public List<SkeletonAnimation> _animations = new List<SkeletonAnimation>();
		/// <summary>
		/// A list of playable particle systems that should be part of the current symbol.
		/// </summary>
		public List<ParticleSystem> _particles = new List<ParticleSystem>();
		/// <summary>
		/// A list of playable animators that should be part of the current symbol.
		/// </summary>
		public List<Animator> _animators = new List<Animator>();

		/// <summary>
		/// Call this function to play all animators, particles and animations that included in this symbol.
		/// </summary>
		public void Play()
		{
			PlayAnimators(_animators);
			PlayParticles(_particles);
			PlayAnimations(_animations);
		}
		
		/// <summary>
		/// Call this function to stop all animators that included in this symbol.
		/// </summary>
		public void Rewind()
		{
			StopAnimators(_animators);
		} 

		public void ResetParticles()
		{
			StopParticles(_particles);
		} 

		/// <summary>
		/// This function is used to rewind all spine animations that are not configured as loop animations.
		/// </summary>
		public void RewindNonLoopingSpineAnimations()
		{
			RewindNonLoopingAnim(_animations);
		}

		public void Pause()
		{
			PauseAnimations(_animations);
		}

		/// <summary>
		/// Particles and animators can be skipped, but spine animations under the object are always
		/// collected. Calling Init again appends duplicates; Clear empties the lists first.
		/// </summary>
		public void Init(GameObject go, bool appendAnimators = true, bool appendParticles = true)
		{
			if (appendParticles)
				AppendParticles(go);
			if (appendAnimators)
				AppendAnimators(go);
            
			AppendSpine(go);

			// Set only at the end, after all child lists have been filled.
			_initiated = true;
		}

		public void Clear()
		{
			_particles.Clear();
			_animators.Clear();
			_animations.Clear();
		}

		public void AppendParticles(GameObject go)
		{
			ParticleSystem[] particles = go.GetComponentsInChildren<ParticleSystem>(true);

			for (int i = 0, count = particles.Length; i < count; ++i)
			{
                ParticleSystem ps = particles[i];
                // Children are searched including inactive ones, but a particle system is kept
                // only if its own object is active at the time of the call. A system switched off
                // in the prefab is therefore never played by these children.
                if (ps != null && ps.gameObject.activeSelf)
					_particles.Add(ps);
			}
		}

		public void AppendAnimators(GameObject go)
		{
			Animator[] animators = go.GetComponentsInChildren<Animator>(true);
			
			for (int i = 0, count = animators.Length; i < count; ++i)
			{
				Animator an = animators[i];				
                if (an != null)
					_animators.Add(an);
			}
        }

        public void AppendSpine(GameObject go)
		{
            SkeletonAnimation[] spineAnimations = go.GetComponentsInChildren<SkeletonAnimation>(true);
			
			for (int i = 0, count = spineAnimations.Length; i < count; ++i)
			{
                SkeletonAnimation anim = spineAnimations[i];				
                if (anim != null)
					_animations.Add(anim);
			}
		}

		public static void PlayParticles(List<ParticleSystem> ps)
		{
			if (ps == null)
				return;

			for (int i = 0; i < ps.Count; ++i)
			{
				if (ps[i] != null)
					ps[i].Play();
			}
		}

		public static void StopParticles(List<ParticleSystem> ps)
		{
			if (ps == null)
				return;

			for (int i = 0, count = ps.Count; i < count; ++i)
			{
                if (ps[i] != null)
                {
                    ps[i].Stop();  
                    // Clear also removes particles already emitted. Stop alone would let them
                    // finish their lifetime.
                    ps[i].Clear();
                }
			}
		}

        public static void PlayAnimators(List<Animator> ans)
		{
			if (ans == null)
				return;

            for (int i = 0, count = ans.Count; i < count; ++i)
            {
                Animator an = ans[i];
                if (an != null)
                {
                    an.enabled = true;
                    // The animator is enabled first because StopAnimators disables it. Its current
                    // layer-0 state then restarts from normalized time 0.
                    an.Play(an.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 0);
                }
            }
		}

        public static void StopAnimators(List<Animator> ans)
		{
			if (ans == null)
				return;

			for (int i = 0, count = ans.Count; i < count; ++i)
			{
				Animator an = ans[i];
				if (an != null)
					an.enabled = false;
			}
		}
        
		public static void PlayAnimations(List<SkeletonAnimation> anims)
		{
			if (anims == null)
				return;

			for (int i = 0, count = anims.Count; i < count; ++i)
			{
				SkeletonAnimation anim = anims[i];
				if (anim != null && anim.state != null)
				{
					// Time scale is set back to 1 because Pause sets it to 0. Track 0 is moved to
					// time 0, and Update(0) applies that pose at once without advancing.
					anim.timeScale = 1.0f; 
					Spine.TrackEntry entry = anim.state.GetCurrent(0);
					if (entry != null)
						entry.Time = 0.0f;
					anim.Update(0.0f);
				}
			}
		}
        
        static void PauseAnimations(List<SkeletonAnimation> anims)
        {
			if (anims == null)
				return;

			for (int i = 0, count = anims.Count; i < count; ++i)
			{
                SkeletonAnimation anim = anims[i];
                if (anim != null)
					anim.timeScale = 0;
			}
        }

		public static void RewindNonLoopingAnim(List<SkeletonAnimation> anims)
		{
			if (anims == null)
				return;

			for (int i = 0, count = anims.Count; i < count; ++i)
			{
				SkeletonAnimation anim = anims[i];
				if (anim != null)
					anim.Reset();
			}
		}

        public void SetMaskId()
        {
            for (int i = 0, count = _animations.Count; i < count; ++i)
                _animations[i].SetMaskId();
        }
	}

	public AnimChildren _animatedChildren;
	public AnimChildren _special1AnimatedChildren;
	public AnimChildren _special2AnimatedChildren;

	/// <summary>
	/// Skeleton animations in this list are reset once when the symbol starts.
	/// </summary>
	public List<SkeletonAnimation> _resetOnStart;

    bool _isPlaying;
    public int _framePlayed;

    #region Dimming and playing highlighted symbols

	public bool _rewindOnEachPulse = true;

	/// <summary>
	/// If this variable is set to false the static animation is NOT hidden during playing any animation.
	/// </summary>
	public bool _hideStaticDuringSpineAnimation = true;
    
    Holoville.HOTween.Tweener _tweener = null;

    #endregion


    #region Dimming (Dark) effect

    /// <summary>
    /// Settings for dimming effect.
    /// Color of "dimmable" objects doing "special anim" can be tinted when they go to rewind.
    /// </summary>
    [Serializable]
    public class DarkeningSettings
    {
        public bool _darkenSpecial1;
        public bool _darkenSpecial2;

        public Color _special1TintColor = new Color(0, 0, 0, 0.5f);
        public Color _special2TintColor = new Color(0, 0, 0, 0.5f);
    }

    #endregion

    #region Events

    /// <summary>
    /// Event emitted when vonverting the paytable to a symbol
    /// </summary>
    public event Action<SymbolAnimation, SymbolValue> OnPaytableCreate;

    public void EmitOnPaytableCreate(SymbolValue sv)
    {
        if (OnPaytableCreate != null)
            OnPaytableCreate(this, sv);
    }
    #endregion

    public int _maskId { get; private set; }
    public int _maskMask { get; private set; }
	public bool _useReelIdAsMaskMod;

    private void Awake()
    {
        _t = transform;

        _smooth = GetComponent<SmoothPaylineAnimationParts>();

        // The main children are always rebuilt here, replacing any serialized value. Special 1
        // children are not built in Awake.
        _animatedChildren = new AnimChildren();

        if (_animatedGameObject != null)
            _animatedChildren.Init(_animatedGameObject, appendParticles: _autoAppendParticles);

        if (_specialAnimatedGameObject2 != null)
        {
            _special2AnimatedChildren = new AnimChildren();
            _special2AnimatedChildren.Init(_specialAnimatedGameObject2, appendParticles: _autoAppendParticles);
        }
		// Particles under _fx join the main children, so they play and reset together with the
		// main animation.
		if (_fx != null)
		{
			_animatedChildren.AppendParticles(_fx.gameObject);
		}

        _spawnedGos = new List<GameObject>();
    }

    public List<GameObject> _spawnedGos { get; private set; }

    public SmoothPaylineAnimationParts _smooth { get; private set; }

    void Start()
    {
		// If Play or a special state already ran before Start, the symbol is not forced back to
		// static.
		if (!_isPlaying)
		{
			MakeStatic();
		}
		if (_resetOnStart != null)
		{
			foreach (SkeletonAnimation skel in _resetOnStart)
				skel.Reset();
		}
    }

    public void MakeStatic()
    {
        if (_staticAnimation != null)
        {
            _staticAnimation.gameObject.SetActive(true);
			// The static spine stays on and every other animation is hidden. _animations must be
			// assigned and hold no null entries.
			for (int i = 0, count = _animations.Length; i < count; ++i)
				if (_animations[i] != _staticAnimation)
					_animations[i].gameObject.SetActive(false);
        }
        else if (_staticAnimationSR != null)
        {
            _staticAnimationSR.gameObject.SetActive(true);
			for (int i = 0, count = _animations.Length; i < count; ++i)
				_animations[i].gameObject.SetActive(false);
        }
        else if (_normalSprite != null)
        {
            // A sprite child is created only when no static renderer exists. It is then stored, so
            // later calls take the sprite-renderer branch and never create a second child. The
            // layer is copied so the same camera renders it.
            GameObject go = new GameObject("static");
            go.transform.SetParent(transform);
            go.layer = gameObject.layer;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            _staticAnimationSR = go.AddComponent<SpriteRenderer>();
            _staticAnimationSR.sprite = _normalSprite;
        }

        // All animated and special objects are hidden after the static part is shown, so only the
        // static symbol remains visible.
        FCUtils.SafeSetStatus(_animatedGameObject, false);
        FCUtils.SafeSetStatus(_specialAnimatedGameObject, false);
        FCUtils.SafeSetStatus(_specialAnimatedGameObject2, false);
        FCUtils.SafeSetStatus(_smallAnimForTallSymbol, false);
        FCUtils.SafeSetStatus(_specialStatic, false);
		FCUtils.SafeSetStatus(_fx, false);
        FCUtils.SafeSetStatus(_blurredStatic, false);
    }

    /// <summary>
    /// The Special Static does not play any effect, its unaffected from any highlight!
    /// </summary>
    public void MakeStaticSpecial()
    {
        // Marks the symbol as busy so Start does not switch it back to static.
        _isPlaying = true;

        FCUtils.SafeSetStatus(_specialStatic, true);

        FCUtils.SafeSetStatus(_animatedGameObject, false);
        FCUtils.SafeSetStatus(_specialAnimatedGameObject, false);
        FCUtils.SafeSetStatus(_specialAnimatedGameObject2, false);

        FCUtils.SafeSetStatus(_staticAnimation, false);
        FCUtils.SafeSetStatus(_staticAnimationSR, false);
        FCUtils.SafeSetStatus(_blurredStatic, false);
    }

    public void SetBlurredStatic(bool status)
    {
    }

    /// <summary>
    /// Immediately called after the symbol has been dropped for visuals.
    /// </summary>
    public void Attached(ReelSymbol symbol)
    {
        if (OnAttach != null)
            OnAttach(this, symbol);
    }

    public event Action<SymbolAnimation, ReelSymbol> OnAttach;

    public event Action<SymbolAnimation, ReelSymbol, PaylineController.PaylineAnimationState> OnPlay;
    public void Play(ReelSymbol symbol, PaylineController.PaylineAnimationState state)
    {
        // Play runs at most once per frame. Pause resets _framePlayed to 0, so after a pause Play
        // is allowed again even if Time.frameCount has not changed.
        if (Time.frameCount == _framePlayed)
            return;

        FCUtils.SafeSetStatus(_animatedGameObject, true);
        FCUtils.SafeSetStatus(_fx, true);
        FCUtils.SafeSetStatus(_specialAnimatedGameObject, false);
        FCUtils.SafeSetStatus(_specialAnimatedGameObject2, false);
        FCUtils.SafeSetStatus(_blurredStatic, false);

        // The playing flag and frame are stored before any child plays, so the same-frame guards
        // in Play and Rewind see this call.
        _isPlaying = true;
        _framePlayed = Time.frameCount;

        if (_useTweenAnimation)
        {
            // if we use a scale breathing animation with static symbol sprites ...
            if (_staticAnimation != null)
                PlayTweenAnimation(_staticAnimation.transform);
            else if (_staticAnimationSR != null)
                PlayTweenAnimation(_staticAnimationSR.transform);

            if (_playAnimatedChildrenDuringTweenAnimation && _animatedChildren != null)
                _animatedChildren.Play();
        }
        else
        {
            // With a spine animation the static part is hidden unless configured otherwise. In
            // tween mode the static part must stay visible because it is the object being scaled.
            if (_hideStaticDuringSpineAnimation)
            {
                FCUtils.SafeSetStatus(_staticAnimation, false);
                FCUtils.SafeSetStatus(_staticAnimationSR, false);
            }

            if (_animatedChildren != null)
                _animatedChildren.Play();
        }

        if (OnPlay != null)
            OnPlay(this, symbol, state);
    }

    public event Action<SymbolAnimation, ReelSymbol, PaylineController.PaylineAnimationState> OnPlaySpecial;
    public void PlaySpecialAnimation1(ReelSymbol symbol, PaylineController.PaylineAnimationState state = null)
    {
        _isPlaying = true;

        FCUtils.SafeSetStatus(_specialAnimatedGameObject, true);
        FCUtils.SafeSetStatus(_specialAnimatedGameObject2, false);

        FCUtils.SafeSetStatus(_animatedGameObject, false);
        FCUtils.SafeSetStatus(_staticAnimation, false);
        FCUtils.SafeSetStatus(_staticAnimationSR, false);
        FCUtils.SafeSetStatus(_specialStatic, false);
        FCUtils.SafeSetStatus(_blurredStatic, false);

        if (OnPlaySpecial != null)
            OnPlaySpecial(this, symbol, state);
    }

	public void PlaySpecialAnimation2(ReelSymbol symbol, PaylineController.PaylineAnimationState state, int reelId = -1)
    {
        _isPlaying = true;

		// Masks are updated only when a second special mask exists. A reelId of -1 keeps the
		// current mask id, and the special 2 spine children still reapply it.
		if (_specialAnimationMask2 != null)
		{
			if (reelId != -1)
				SetMaskIdToReel(reelId);
			if (_special2AnimatedChildren != null)
			{
				_special2AnimatedChildren.SetMaskId();
			}
		}
		
        // The object is activated before its children play, so the children start on active
        // objects.
        FCUtils.SafeSetStatus(_specialAnimatedGameObject2, true);
		if (_special2AnimatedChildren != null)
			_special2AnimatedChildren.Play();
		
        FCUtils.SafeSetStatus(_specialAnimatedGameObject, false);

        FCUtils.SafeSetStatus(_animatedGameObject, false);
        FCUtils.SafeSetStatus(_staticAnimation, false);
        FCUtils.SafeSetStatus(_staticAnimationSR, false);
        FCUtils.SafeSetStatus(_specialStatic, false);
        FCUtils.SafeSetStatus(_blurredStatic, false);
    }

    public void PlaySmallAnim()
    {
        _isPlaying = true;

        FCUtils.SafeSetStatus(_smallAnimForTallSymbol, true);
        FCUtils.SafeSetStatus(_specialAnimatedGameObject2, true);

        FCUtils.SafeSetStatus(_specialAnimatedGameObject, false);
        FCUtils.SafeSetStatus(_animatedGameObject, false);
        FCUtils.SafeSetStatus(_staticAnimation, false);
        FCUtils.SafeSetStatus(_staticAnimationSR, false);
        FCUtils.SafeSetStatus(_specialStatic, false);
    }

    public event Action<SymbolAnimation> OnPause;
    public void Pause()
    {
        StopTweenAnimation();
        DestroySpawnedObjects();

        // Clearing the frame lets Play and Rewind run again in this same frame.
        _isPlaying = false;
        _framePlayed = 0;

        FCUtils.SafeSetStatus(_animatedGameObject, false);
        FCUtils.SafeSetStatus(_fx, false);

        if (OnPause != null)
            OnPause(this);
    }

	public void Rewind()
    {
        // A rewind in the same frame as Play is ignored. Without this guard, the animators started
        // by Play would be disabled again right away.
        if (Time.frameCount == _framePlayed)
            return;

        if (_animatedChildren != null)
        {
            _animatedChildren.Rewind();
			if (_stopParticlesOnRewind)
				_animatedChildren.ResetParticles();
        }
    }

	public bool _stopParticlesOnRewind = true;
	public bool _autoAppendParticles = true;

    public bool _darkened { get; set; }

    #region Tweener

    private void PlayTweenAnimation(Transform tr)
    {
        if (tr == null) return;

        // A tweener that still exists has not completed, because OnComplete sets it to null. It is
        // restarted from the start scale instead of stacking a second tween on the same transform.
        if (_tweener != null)
        {
            _tweener.Restart();
            _tweener.Play();
            return;
        }

        float time = 2;

        time = SlotMachine._paylineAnimTime;
        // With _nonUniformScale the vector is used as it is. Otherwise the single value goes on
        // all three axes, e.g. 1.13 gives (1.13, 1.13, 1.13).
        Vector3 scale = _tweenSettings._nonUniformScale ? _tweenSettings._scaleV3 : new Vector3(_tweenSettings._scale, _tweenSettings._scale, _tweenSettings._scale);

        EaseType type = EaseType.EaseOutBack;

        type = EaseType.EaseInOutSine;

        // The tween runs for half the payline time and loops twice as a yoyo, so it scales up and
        // back down within one payline animation. For example, a payline time of 2 s gives 1 s up
        // to the target scale and 1 s back to the start scale. When the tween finishes it clears
        // the playing state and drops the tweener, so the next Play builds a new one.
        _tweener = HOTween.To(tr, time / 2, new TweenParms()
            .Prop("localScale", scale)
            .Ease(type)
            .Loops(2, Holoville.HOTween.LoopType.Yoyo)
            .OnComplete(() =>
            {
                _isPlaying = false;
                _framePlayed = 0;
                _tweener = null;
            }));
    }

    private void StopTweenAnimation()
    {
        if (_tweener != null)
        {
            // The tween is paused, not killed. The next PlayTweenAnimation restarts the same
            // tweener.
            _tweener.Pause();
        }
    }
    #endregion

    private void DestroySpawnedObjects()
    {
        if (_spawnedGos == null)
            return;

        // Spawned objects are destroyed and the list emptied, so each object is destroyed only
        // once.
        for (int i = 0, count = _spawnedGos.Count; i < count; ++i)
            Destroy(_spawnedGos[i]);

        _spawnedGos.Clear();
    }

	public void SetMaskIdToReel(int reelId)
	{
		// Nothing happens when no mask is assigned, so the mask id properties keep their old
		// values.
		if (_mask != null || _specialAnimationMask != null || _specialAnimationMask2 != null)
		{
			bool overlappingMask = SlotMachine.instance._themeConfig._overlappingMasks;
			int uniqueMaskId = FCSymbolMask.GetMaskIdForReel(reelId, overlappingMask, gameObject, _useReelIdAsMaskMod);
			// With overlapping masks the id is also used as the compare mask. Otherwise 255
			// compares all eight bits.
			SetMaskId(uniqueMaskId, overlappingMask ? uniqueMaskId : 255);
		}
    }

	public void SetMaskId(int uniqueMaskId, int uniqueMaskMask)
	{
		_maskId = uniqueMaskId;
		_maskMask = uniqueMaskMask;

        if (_mask != null)
        {
            _mask.SetUniqueId(uniqueMaskId, uniqueMaskMask);

            if (_staticAnimation != null && _staticAnimation.useMaskMaterial)
                _staticAnimation.SetMaskId();

			// When _mask is set, this array must be assigned and hold no null entries.
			for (int i = 0, count = _staticChildAnimationsForMasking.Length; i < count; ++i)
			{
				SkeletonAnimation anim = _staticChildAnimationsForMasking[i];
				anim.SetMaskId();
			}
        }

        if (_specialAnimationMask != null)
        {
            _specialAnimationMask.SetUniqueId(uniqueMaskId, uniqueMaskMask);
        }
        if (_specialAnimationMask2 != null)
        {
            _specialAnimationMask2.SetUniqueId(uniqueMaskId, uniqueMaskMask);
        }
    }

    public event Action<SymbolAnimation> OnReelStop;
    public void ReelStopped()
    {
        if (OnReelStop != null)
            OnReelStop(this);
    }

    public void SetStaticMaterial(Material material)
    {
        if(_staticAnimationSR != null)
            _staticAnimationSR.material = material;
    }

    public event Func<SymbolAnimation, Sprite> OnGetNormalSprite;
}
public class SymbolAnimationBlinking : MonoBehaviour
{
    DG.Tweening.Tweener _tweener;
    SymbolAnimation _symbolAnimation;

    void Awake()
    {
        _symbolAnimation = GetComponent<SymbolAnimation>();

        if (_symbolAnimation != null)
        {
            _symbolAnimation.OnPlay += OnPlay;
            _symbolAnimation.OnPause += OnPause;
        }
    }

    void OnPlay(SymbolAnimation anim, ReelSymbol symbol, PaylineController.PaylineAnimationState state)
    {
        PlayAnimation();
    }

    void OnPause(SymbolAnimation anim)
    {
        StopAnimation();
    }

    #region Pulse FX

    private void PlayAnimation()
    {
        if (_symbolAnimation == null || _symbolAnimation._staticAnimationSR == null)
            return;

        // A live tweener is reused and restarted. OnComplete nulls it, so a finished blink creates
        // a fresh tween that reads the current colour.
        if (_tweener != null)
        {
            _tweener.Restart();
            _tweener.Play();
            return;
        }

        float time = SlotMachine._paylineAnimTime;

        SpriteRenderer sr = _symbolAnimation._staticAnimationSR;

        // Each yoyo step lasts a sixth of the payline time, and 6 loops make 3 dim-and-back blinks
        // that fill that time. For example, 2 s gives steps of about 0.333 s. The target colour is
        // dark and mostly transparent, and the last loop ends on the original colour.
        _tweener = DOTween.To(() => sr.color, x => sr.color = x, new Color(0.4f, 0.4f, 0.4f, 0.2f), time / 3 * 0.5f)
            .SetLoops(6, DG.Tweening.LoopType.Yoyo)
            .OnComplete(() =>
            {
                _tweener = null;
            });
    }

	private void StopAnimation()
    {
        if (_tweener != null)
        {
            // Pausing leaves the colour wherever the tween stopped. Only a later restart or
            // completion returns it to the start colour.
            _tweener.Pause();
        }
    }
    #endregion

}
public class SymbolAnimationBlinkingRev : MonoBehaviour
{
    public Sprite _spriteReplace;
    public Sprite _spriteReplaceFS;

    SymbolAnimation _symbolAnimation;
    SymbolAnimationFreeSpinsSkin _fsSkin;

    Sprite _offSprite;
    System.Collections.IEnumerator _animCor;

    CustomAnimationsBoardState _boardState;

    void Awake()
    {
        _symbolAnimation = GetComponent<SymbolAnimation>();

        if (_symbolAnimation != null)
        {
            _symbolAnimation.OnPlay += OnPlay;
            _symbolAnimation.OnPause += OnPause;
            _symbolAnimation.OnAttach += OnAttach;
        }

        _fsSkin = GetComponent<SymbolAnimationFreeSpinsSkin>();

        // A free-spins skin needs a free-spins replacement sprite.
        if (_fsSkin != null && _spriteReplaceFS == null)
            ZENLANIX.Debug.LogError("Bad symbol configuration");

        _spinAnim = GetComponent<SymbolAnimationSpinning>();

        // The off sprite is the spinning component's default sprite if there is one. Otherwise it
        // is the sprite shown at Awake, which requires a SymbolAnimation with a static sprite
        // renderer on the same object.
        if (_offSprite == null)
        {
            if (_spinAnim != null && _spinAnim._defaultSpite != null)
                _offSprite = _spinAnim._defaultSpite;
            else
            {
                SpriteRenderer sr = _symbolAnimation._staticAnimationSR;
                _offSprite = sr.sprite;
            }
        }
    }

    void OnPlay(SymbolAnimation anim, ReelSymbol symbol, PaylineController.PaylineAnimationState state)
    {
        // The previous blink coroutine is stopped so two loops never swap sprites on the same
        // renderer.
        if (_animCor != null)
            StopCoroutine(_animCor);

        _animCor = PlayAnimation(state);
        StartCoroutine(_animCor);
    }

    void OnPause(SymbolAnimation anim)
    {
        StopAnimation();
    }

    void OnAttach(SymbolAnimation anim, ReelSymbol symbol)
    {
        // On every attach the sprite returns to the off state, so a reused symbol never shows a
        // leftover replacement sprite.
        _symbolAnimation._staticAnimationSR.sprite = _offSprite;

        // The board state is looked up only once, and only after the theme has loaded.
        if (_boardState == null && SlotMachine.instance._themeLoaded)
        {
            _boardState = SlotMachine.instance._model.GetCustomMechanics<CustomAnimationsBoardState>();
            if (_boardState == null)
                ZENLANIX.Debug.LogError("CustomAnimationsBoardState mechanics needed to work.");
        }
    }

    System.Collections.IEnumerator PlayAnimation(PaylineController.PaylineAnimationState state)
    {
        if (_symbolAnimation == null || _symbolAnimation._staticAnimationSR == null)
            yield break;

        if (_spriteReplace == null)
            yield break;

        SpriteRenderer sr = _symbolAnimation._staticAnimationSR;

        if (IsSpecial(state))
        {
            // Each cycle shows the replacement for 0.25 s and the off state for 0.10 s, 0.35 s in
            // all. It repeats until StopAnimation stops the coroutine.
            while (true)
            {
                Sprite newSprite = _spriteReplace;

                // The free-spins sprite is chosen again on every cycle, so switching the skin on
                // or off during the blink takes effect on the next cycle.
                if (_fsSkin != null && _fsSkin._active && _spriteReplaceFS != null)
                    newSprite = _spriteReplaceFS;

                if (_spinAnim != null)
                    _spinAnim.Apply();
                else
                    sr.sprite = newSprite;

                yield return new WaitForSeconds(0.25f);

                if (_spinAnim != null)
                    _spinAnim.Restore();
                else
                    sr.sprite = _offSprite;

                yield return new WaitForSeconds(0.10f);
            }
        }
        {
            Sprite newSprite = _spriteReplace;

            if (_fsSkin != null && _fsSkin._active && _spriteReplaceFS != null)
                newSprite = _spriteReplaceFS;

            sr.sprite = newSprite;
        }
    }

    SymbolAnimationSpinning _spinAnim;

    void StopAnimation()
    {
        if (_animCor != null)
        {
            StopCoroutine(_animCor);
            _animCor = null;
        }

        // Put the symbol back to its off look whether it was stopped during the on phase or the
        // off phase.
        if (_spinAnim != null)
            _spinAnim.Restore();
        else
            _symbolAnimation._staticAnimationSR.sprite = _offSprite;
    }

    bool IsSpecial(PaylineController.PaylineAnimationState state)
    {
        return true;
    }

}
