/*
 * Drives the on-screen side of the respin mechanic held in the CustomRespins model, subscribing to
 * the slot machine's reel-stop, spin-start and disable events in Awake and removing them in
 * OnDestroy. After a spin's reels stop, OnReelsStopped records newly locked positions in
 * _lockedAnimations, hides those symbols and plays their animations through OffScreenCameras,
 * builds outline VFX and starts the respin audio. The OnReelsHaveStopped coroutine then either
 * dims the unlocked symbols or, once respins have ended, removes the VFX, sound and locked
 * animations. _lockedAnimations is the shared record of which positions already animate, read by
 * the reel-stop, spin-start and teardown code.
 */
using ZENLANIX;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

public class CustomRespinsView : MonoBehaviour {
	public WildsMultiplierAnimation _animationPrefab;
	public Transform _animationGenericPrefab;
	public Transform _respinTextVfx;
	public SpriteRenderer _blackLayer;
	public Transform _newLockedSymbolVFX;
	public Transform[] _respinOutlineVfx;
	public GameEvent _destroyOutlineVFXEvent;
	public float _destroyOutlineVFXDelay;
	public bool _destroyOldFrameVFX = true;

	[Header("Audio")]
	public FCSoundClip _respinSound;
	public FCSoundClip _animationSound;
	public FCSoundClip _respinStartSound;
	public FCSoundClip _respinCheersSound;
	public FCSoundClip _reelStartSound;
	public tk2dCamera _secondaryCameraPrefab;

	[SerializeField] private float _delayAfterDarken = 1f;
	[SerializeField] private float _delayAfterReset = 0.3f;

	[SerializeField, Tooltip("Use this flag if you want to replay the animation on all locked symbols every time a new one is landed.")]
	private bool _replayLockedSymAnim = false;
	public bool _syncAudioWithMusic = true;

	//Callbacks
	public System.Action OnNewRespin;
	public System.Action OnRespinsOver;

	//private vars
	private WildsMultiplierAnimation _animation;
	/// <summary>
	/// Locked positions whose animation is already playing; each position is added once in
	/// OnReelsStopped, and the list is emptied only when respins end.
	/// </summary>
	private List<SymbolPosition> _lockedAnimations = new List<SymbolPosition>();
	private List<Transform> _instantiatedOutlineVfxs = new List<Transform>();
	/// <summary>
	/// Outline on the model's start reel; it is built once per respin sequence and destroyed only
	/// by DestroyOutlineVfx with reelOne true, so the per-spin outline rebuild leaves it in place.
	/// </summary>
	private Transform _instantiatedOutlineVfxReelOne;
	private List<Transform> _instantiatedRespinTextVfxs; 
	private SlotMachineModel _smModel;
	private SlotMachine _sm;
	/// <summary>
	/// Source of the respin loop while it plays; the PlaySoundEffect callbacks set and clear it,
	/// and Update reads it for music sync.
	/// </summary>
	private AudioSource _respinSoundSource;
	private AudioSource _respinCheersSoundSource;

	//Accessors
	public CustomRespins _model {
		get;
		protected set;
	}

	/// <summary>
	/// Static, so clips set through SetRespinSounds are shared by every instance and outlive this
	/// one.
	/// </summary>
	public static FCSoundClip[] _respinHitSounds;
	public static CustomRespinsView instance;

	void Awake() {
		// SlotMachine.instance and its model must already exist here, because the respins model
		// and the event subscriptions come from them.
		_sm = SlotMachine.instance;
		_smModel = _sm._model;
		_model = _smModel.GetCustomMechanics<CustomRespins>();

		_sm.OnReelStop += OnReelStop;
		_sm.OnSpinStarted += OnSpinStarted;
		_sm.OnBeforeDisable += OnBeforeDisable;
		OffScreenCameras.instance._secondaryCameraPrefab = _secondaryCameraPrefab;
		_instantiatedRespinTextVfxs = new List<Transform>();
		instance = this;
	}

	void OnDestroy() {
		_sm.OnReelStop -= OnReelStop;
		_sm.OnSpinStarted -= OnSpinStarted;
		_sm.OnBeforeDisable -= OnBeforeDisable;
		StopRespinAnimation();
		OffScreenCameras.instance._secondaryCameraPrefab = null;
	}

	void Update() {
		if (_syncAudioWithMusic) {
			AudioSource musicSource = AudioPlayer.instance._musicAudioSource;
			if (_respinSoundSource != null && _respinSoundSource.isPlaying && musicSource != null) {
				// Keeps the loop aligned with the music. The target is the music's sample position
				// wrapped to the loop's length, e.g. music at 100000 samples with a 44100-sample
				// loop gives 11800; any difference snaps the loop to that target.
				int timeDiff = ((musicSource.timeSamples) % _respinSoundSource.clip.samples) - _respinSoundSource.timeSamples;
				if (Mathf.Abs(timeDiff) > 0) {
					_respinSoundSource.timeSamples = ((musicSource.timeSamples) % _respinSoundSource.clip.samples);
				}
			}
		}
	}

	void OnBeforeDisable() {
		StopRespinSound(true);
	}

	void OnReelStop(int reelId) {
		if (DebugGameplayTracker.StatsRun()) {
			return;
		}

		// Runs while respins are active and also on the spin where they end, so locked positions
		// are handled the same way on the final spin.
		if (_model._active || _model._endedRespins) {
			ReelSymbol[] reel = ReelManagerView.instance.GetSymbols(reelId);
			for (int i = 0, j = reel.Length; i < j; ++i) {
				ReelSymbol reel1Symbol = reel[i];
				if (_model._lockedPositions.Contains(reel1Symbol._VisibleSymbolPosition)) {
					bool removed = false;
					// A position that already animates off screen has its reel symbol swapped to
					// the replacement symbol and hidden, so only the animation shows there; a
					// newly locked one keeps its symbol until OnReelsStopped hides it.
					if (_lockedAnimations.Contains(reel1Symbol._VisibleSymbolPosition)) {
						reel1Symbol.ClearData();
						reel1Symbol.SetSpriteData(new SymbolSpriteData(_model._replacementSymbol), false);
						reel1Symbol.HideSymbol();
						removed = true;
					}

					// Only 2D symbols are passed to OffScreenCameras; those that were not replaced
					// get their mask set back to the reel first.
					ReelSymbol2D reel2DSymbol = reel1Symbol as ReelSymbol2D;
					if (reel2DSymbol != null) {
						if (!removed) {
							reel2DSymbol.SetMaskIdToReel();
						}
						OffScreenCameras.instance.UpdateReelSymbol(reel1Symbol, true);
					}
				}
			}
		}
	}

	public void OnReelsStopped() {
		// Skipped on the spin where respins end; teardown for that spin happens in
		// OnReelsHaveStopped.
		if (_model._active && !_model._endedRespins) {
			PlayRespinAnimation();

			// The start-reel outline uses the fourth prefab, so _respinOutlineVfx needs at least
			// four entries, and the outline is built only while the field is empty.
			if (_instantiatedOutlineVfxReelOne == null && _respinOutlineVfx != null && _respinOutlineVfx.Length > 0) {
				ReelController reel1 = ReelSpinManager.instance._reels[_model._startReel];
				_instantiatedOutlineVfxReelOne = FCUtils.InstantiateAsChild(_respinOutlineVfx[3], reel1.transform, false);
			}

			CreateOutlineVfx();

			// A position is new when the model has it locked but _lockedAnimations does not yet
			// hold it; each new one gets a one-off VFX at its symbol.
			List<SymbolPosition> lockedSyms = new List<SymbolPosition>();
			if (_model._active) {
				for (int i = 0, j = _model._lockedPositions.Count; i < j; i++) {
					SymbolPosition symPos = _model._lockedPositions[i];
					if (!_lockedAnimations.Contains(symPos)) {
						lockedSyms.Add(symPos);

						if (_newLockedSymbolVFX != null) {
							ReelSymbol visSym = ReelManagerView.instance.GetVisibleSymbol(symPos);
							Instantiate(_newLockedSymbolVFX, visSym.GetPosition(), Quaternion.identity);
						}
					}
				}
			}

			// New positions are recorded and hidden so the off-screen animation takes the symbol's
			// place; without the replay flag, only the new ones start animating.
			for (int i = 0, j = lockedSyms.Count; i < j; i++) {
				SymbolPosition symPos = lockedSyms[i];
				ReelSymbol sym = ReelManagerView.instance.GetSymbols(symPos._reel)[symPos._position];
				_lockedAnimations.Add(symPos);
				sym.HideSymbol();
				if (!_replayLockedSymAnim) {
					OffScreenCameras.instance.PlayAnimation(sym);
				}
			}

			// With the replay flag, every animation of the locked symbol is stopped, then all
			// locked positions, old and new, start together again.
			if (_replayLockedSymAnim) {
				OffScreenCameras.instance.DisableSpecificAnimation(_model._symbol);
				for (int i = 0, j = _lockedAnimations.Count; i < j; i++) {
					SymbolPosition symPos = _lockedAnimations[i];
					ReelSymbol2D sym = (ReelSymbol2D)ReelManagerView.instance.GetSymbols(symPos._reel)[symPos._position];
					OffScreenCameras.instance.PlayAnimation(sym);
				}
			}

			// Until the model reports respins started, a stop only raises OnNewRespin; the hit,
			// loop, start and cheer sounds play on later stops.
			if (!_model._startedRespins) {
				if (OnNewRespin != null) {
					OnNewRespin();
				}
			}
			else {
				PlayRandomHitSound();
					
				// In sync mode the loop plays at music volume, aligned to the music's position,
				// and Update keeps it aligned. Otherwise the music is muted while the loop plays
				// and its volume is restored when the loop finishes.
				if (_syncAudioWithMusic) {
					if (FCSoundClip.IsValid(_respinSound)) {
						AudioPlayer.instance.PlaySoundEffect(_respinSound, 0f, GameSettings.instance._soundSettings._musicVolume, delegate(AudioSource src) {
							_respinSoundSource = src;
							if (AudioPlayer.instance._musicAudioSource != null) {
								_respinSoundSource.timeSamples = ((AudioPlayer.instance._musicAudioSource.timeSamples) % _respinSoundSource.clip.samples);
							}
						}, delegate(AudioSource src) {
							_respinSoundSource = null;
						});
					}
				}
				else {
					if (FCSoundClip.IsValid(_respinSound)) {
						if (AudioPlayer.instance._musicAudioSource != null) {
							AudioPlayer.instance._musicAudioSource.volume = 0;
						}
						AudioPlayer.instance.PlaySoundEffect(_respinSound, 0f, GameSettings.instance._soundSettings._musicVolume, delegate(AudioSource src) {
							_respinSoundSource = src;
						}, delegate(AudioSource src) {
							if (AudioPlayer.instance._musicAudioSource != null) {
								AudioPlayer.instance._musicAudioSource.volume = GameSettings.instance._soundSettings._musicVolume;
							}
						});
					}
				}

				if (FCSoundClip.IsValid(_respinStartSound)) {
					AudioPlayer.instance.PlaySoundEffect(_respinStartSound);
				}

				if (FCSoundClip.IsValid(_respinCheersSound)) {
					AudioPlayer.instance.PlaySoundEffect(_respinCheersSound, 0f, 1f, delegate(AudioSource src) {
						_respinCheersSoundSource = src;
					}, delegate(AudioSource src) {
						_respinCheersSoundSource = null;
					});
				}
			}

			if (_blackLayer != null) {
				_blackLayer.gameObject.SetActive(true);
				// From() reverses the tween, so the layer fades in from transparent to its current
				// alpha over half a second.
				_blackLayer.DOFade(0f, 0.5f).From();
			}
			
		}
	}

	public IEnumerator OnReelsHaveStopped() {
		// On the final spin the sound stops, all outlines including the start-reel one are removed
		// after _destroyOutlineVFXDelay, and the respin text VFX are destroyed.
		if (_model._endedRespins) {
			StopRespinSound(false);
			StartCoroutine(DestroyOutlineVfx(true, _destroyOutlineVFXDelay));
			if (_instantiatedRespinTextVfxs.Count > 0) {
				for (int i = 0, j = _instantiatedRespinTextVfxs.Count; i < j; ++i) {
					Destroy(_instantiatedRespinTextVfxs[i].gameObject);
				}
				_instantiatedRespinTextVfxs.Clear();
			}

			// A positive bonus-credit value in the spin summary marks a credit win, which skips
			// the wait below.
			bool wonCredits = false;
			double playerBonusCredits = 0;
			if (_sm._model._currentSpinResultSummary.TryGetMechanicData<double>("SMB_BONUS_CREDITS", out playerBonusCredits) && playerBonusCredits > 0) {
				wonCredits = true;
			}

			if (OnRespinsOver != null) {
				OnRespinsOver();
			}

			// Without a credit win, the locked animations stay on screen for up to 1.5 seconds, or
			// until the player tries to spin.
			if (!wonCredits) {
				float endTime = Time.time + 1.5f;
				while (Time.time < endTime && !_sm._triedToSpin) {
					yield return 1;
				}
			}

			// Locked animations are paused, the symbol's animations are disabled, and the hidden
			// reel symbols are shown again before the list is cleared for the next sequence.
			for (int i = 0, j = _lockedAnimations.Count; i < j; ++i) {
				OffScreenCameras.instance.PauseAnimation(_lockedAnimations[i], true);
			}
			OffScreenCameras.instance.DisableSpecificAnimation(_model._symbol);
			for (int i = 0, j = _lockedAnimations.Count; i < j; ++i) {
				ReelSymbol reelSymbol = ReelManagerView.instance.GetVisibleSymbol(_lockedAnimations[i]);
				reelSymbol.ShowSymbol();
			}
			_lockedAnimations.Clear();

			if (_blackLayer != null) {
				// The colour is saved and restored after fading out, so the next From fade in
				// OnReelsStopped reaches the original alpha.
				Color blackLayerColor = _blackLayer.color;
				_blackLayer.DOFade(0f, 0.5f).OnComplete(() => {
					_blackLayer.color = blackLayerColor;
					_blackLayer.gameObject.SetActive(false);
				});
			}
		}

		// During respins every unlocked symbol is darkened, held for _delayAfterDarken, reset,
		// then held for _delayAfterReset; a delay of zero or less skips its wait.
		if (_model._active && !_model._endedRespins) {
			DarkSymbolsWhenNotInPaylines dark = GetComponent<DarkSymbolsWhenNotInPaylines>();
			for (int reel = 0; reel < ReelManagerView.instance._NumReels; reel++) {
				ReelSymbol[] visSyms = ReelManagerView.instance.GetSymbols(reel);
				for (int symPos = 0, symPosTot = visSyms.Length; symPos < symPosTot; symPos++) {
					ReelSymbol visSym = visSyms[symPos];
					if (!_model.ContainsLockedPosition(new SymbolPosition(reel, symPos))) {
						dark.DarkenSymbol(visSym);
					}
				}
			}

			if (_delayAfterDarken > 0f) {
				yield return new WaitForSeconds(_delayAfterDarken);
			}

			for (int reel = 0; reel < ReelManagerView.instance._NumReels; reel++) {
				ReelSymbol[] visSyms = ReelManagerView.instance.GetSymbols(reel);
				for (int symPos = 0, symPosTot = visSyms.Length; symPos < symPosTot; symPos++) {
					ReelSymbol visSym = visSyms[symPos];
					if (!_model.ContainsLockedPosition(new SymbolPosition(reel, symPos))) {
						dark.ResetSymbol(visSym);
					}
				}
			}

			if (_delayAfterReset > 0f) {
				yield return new WaitForSeconds(_delayAfterReset);
			}
		}
	}

	void OnSpinStarted() {
		StopRespinAnimation();
		
		// The condition reduces to (active and not yet started) or ended; on those spins the
		// reel-start sound plays, and each locked symbol is shown and its animation played again.
		if ((!(_model._startedRespins && _model._active) && _model._active) || _model._endedRespins) { 
			if (FCSoundClip.IsValid(_reelStartSound)) {
				AudioPlayer.instance.PlaySoundEffect(_reelStartSound);
			}

			for (int i = 0, j = _lockedAnimations.Count; i < j; ++i) {
				ReelSymbol reelSymbol = ReelManagerView.instance.GetVisibleSymbol(_lockedAnimations[i]);
				reelSymbol.ShowSymbol();
				OffScreenCameras.instance.PlayAnimation(reelSymbol);
			}
		}
	}

	public void SetRespinSounds(FCSoundClip[] clips) {
		_respinHitSounds = clips;
	}

	void PlayRandomHitSound() {
		if (_respinHitSounds != null && _respinHitSounds.Length > 0) {
			// Random.Range with int bounds excludes the upper bound, so any index from 0 to
			// Length-1 can be picked.
			FCSoundClip clip = _respinHitSounds[Random.Range(0, _respinHitSounds.Length)];
			AudioPlayer.instance.PlaySoundEffect(clip);
		}
	}

	void StopRespinSound(bool stopRespinLoop) {
		if (_respinSoundSource != null) {
			// Both sources fade over one second; the music volume is restored here too, because
			// the non-sync path muted it.
			AudioPlayer.instance.FadeAudioSource(_respinSoundSource, 1f, 0, 0, false, true, false);
			if (AudioPlayer.instance._musicAudioSource != null) {
				AudioPlayer.instance._musicAudioSource.volume = GameSettings.instance._soundSettings._musicVolume;
			}
		}
		if (_respinCheersSoundSource != null) {
			AudioPlayer.instance.FadeAudioSource(_respinCheersSoundSource, 1f, 0, 0, false, true, false);
		}
	}

	void PlayRespinAnimation() {
		if (_animationPrefab != null) {
			WildsMultiplierAnimation animation = Instantiate(_animationPrefab);
			// The banner goes to a fixed point shifted by -300 on z; the text VFX keeps its prefab
			// position as an offset from that point.
			Vector3 respinPos = new Vector3(512f, 386f, 0f) + new Vector3(0f, 0f, -300f);

			animation._t.parent = _sm._t;
			animation._t.position = respinPos;

			animation.Animate("+1 respin", true);
			// Kept so StopRespinAnimation can destroy it at the next spin start or on destroy.
			_animation = animation;

			if (_respinTextVfx != null) {
				Transform instantiated = Instantiate(_respinTextVfx);
				instantiated.SetParent(this.transform);
				instantiated.position = _respinTextVfx.position + respinPos;
				_instantiatedRespinTextVfxs.Add(instantiated);
			}

			if (FCSoundClip.IsValid(_animationSound)) {
				AudioPlayer.instance.PlaySoundEffect(_animationSound);
			}
		}

		if (_animationGenericPrefab != null) {
			Transform animPrefabInstantiated = (Transform)Instantiate(_animationGenericPrefab);
			animPrefabInstantiated.transform.SetParent(_sm._t, false);
			animPrefabInstantiated.position = new Vector3(512f, 386f, 0f);
		}
	}

	void StopRespinAnimation() {
		if (_animation != null) {
			Destroy(_animation.gameObject);
		}
	}

	/// <summary>
	/// The start reel outline is destroyed only when reelOne is true.
	/// </summary>
	IEnumerator DestroyOutlineVfx(bool reelOne, float delay) {
		// The event is raised before the delay, so listeners react as soon as teardown begins.
		if (_destroyOutlineVFXEvent != null) {
			_destroyOutlineVFXEvent.Raise();
		}
		if (delay > 0f) {
			yield return new WaitForSeconds(delay);
		}

		if (reelOne && _instantiatedOutlineVfxReelOne != null) {
			Destroy(_instantiatedOutlineVfxReelOne.gameObject);
			_instantiatedOutlineVfxReelOne = null;
		}

		for (int i = 0, j = _instantiatedOutlineVfxs.Count; i < j; i++) {
			Destroy(_instantiatedOutlineVfxs[i].gameObject);
		}
		_instantiatedOutlineVfxs.Clear();
	}

	void CreateOutlineVfx() {
		if (_respinOutlineVfx == null || _respinOutlineVfx.Length == 0) {
			return;
		}

		if (_destroyOldFrameVFX) {
			StartCoroutine(DestroyOutlineVfx(false, 0f));
		}

		// Scans the reels from index 1, skipping reel 0, and groups consecutive rows that show the
		// model's symbol into runs. A run closes at the first row that doesn't match, or at the
		// last row, and gets the outline prefab for its length.
		for (int reelId = 1, j = ReelManagerView.instance._NumReels; reelId < j; reelId++) {
			ReelSymbol[] reel = ReelManagerView.instance.GetSymbols(reelId);

			int lockedSymInRow = 0;
			for (int symbolRowId = 0, symbolTot = reel.Length; symbolRowId < symbolTot; symbolRowId++) {
				bool isLocked = reel[symbolRowId]._SymbolValue == _model._symbol;
				if (isLocked) {
					lockedSymInRow++;
				}

				bool isLastSymInRow = symbolRowId == symbolTot - 1;
				if (lockedSymInRow > 0) {
					if (!isLocked || (isLocked && symbolRowId == symbolTot - 1)) {
						// symTop is the run's last row: the current row if the run reaches the
						// bottom, otherwise the row before. E.g. with 4 rows where rows 1 and 2
						// match, the run closes at row 3 with count 2 and symTop 2, and the second
						// prefab sits between rows 1 and 2.
						int symTop = (isLocked && isLastSymInRow) ? symbolRowId : symbolRowId - 1;
						Transform prefab = _respinOutlineVfx[lockedSymInRow - 1];
						Vector3 pos = Vector3.zero;

						// One row uses its own position, two use the midpoint, three use the
						// middle row and four use the reel's position; any other count logs an
						// error and leaves the outline at the origin.
						switch (lockedSymInRow) {
							case 1:
								pos = reel[symTop].GetPosition();
								break;
							case 2: {
									Vector3 posA = reel[symTop - 1].GetPosition();
									Vector3 posB = reel[symTop].GetPosition();
									pos = new Vector3(posA.x, (posA.y+posB.y)/2f, posA.z);
								}
								break;
							case 3: 
								pos = reel[symTop - 1].GetPosition();
								break;
							case 4:
								pos = ReelManagerView.instance.GetReelPosition(reelId);
								break;
							default:
								ZENLANIX.Debug.LogError("Can't figure out where to put VFX. Symbols in a row:" + lockedSymInRow);
								break;
						}

						Transform vfx = prefab.InstantiateAsChild(ReelSpinManager.instance._reels[reelId].transform);

						vfx.position = pos;
						_instantiatedOutlineVfxs.Add(vfx);

						// Resetting the count lets a later run on the same reel start fresh.
						lockedSymInRow = 0;
					}
				}
			}
		}
	}
}
