/*
 * Switches between the normal background and the free-spins background, fading sprite pieces,
 * particles, tinted meshes and optionally the reel backgrounds. When callbacks are enabled, Awake
 * picks the events that switch it on (free-spins start, or each spin start while free-spin visuals
 * are active) and off (free-spins end, or after the summary), and OnDestroy removes the same pair.
 * ToggleFreeSpinsBackground can also be called directly. Tint alphas recorded in Awake let each
 * fade-in restore meshes that a fade-out left transparent.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class FreeSpinsBackgroundChangeController : MonoBehaviour
{
	/// <summary>
	/// Duration in seconds of the mesh tint fades and the reel background switch.
	/// </summary>
	private const float VFXAnimationTime = 0.3f;

	[Header("Free Spins")]
	[SerializeField]
	private GameObject _freeSpinsBg;
	[SerializeField]
	private GameObject _freeSpinsVfxParent;
	[SerializeField]
	private Transform _freeSpinsVfxPrefab;
	[SerializeField]
	private ParticleSystem[] _freeSpinsParticles;
	[SerializeField]
	private MeshRenderer[] _vfxMeshes;
	[Header("Normal Spins")]
	[SerializeField]
	private SpriteRenderer[] _normalBg;
	[SerializeField]
	private SpriteRenderer[] _normalBgTablet;
	[SerializeField]
	private GameObject _normalParent;
	[SerializeField]
	private Transform _normalVfxParent;
	[SerializeField]
	private Transform _normalVfxPrefab;
	[Header("Timings")]
    [SerializeField]
	private float _inTransitionTime;
    [SerializeField]
	private float _outTransitionTime;
    [SerializeField]
	private float _vfxDisableDelay;
	[Header("Behaviour")]
	[SerializeField]
	private bool _useCallbacks;
	[SerializeField]
	private bool _switchOnFSStart;
	[SerializeField]
	private bool _switchOffOnFSEnd;
	[SerializeField]
	private bool _tweenReelBackground;

	private SpriteRenderer[] _usednormalBgPieces;

	private float[] _vfxMeshAlphas;

	private SlotMachine _slotMachine;

	private void Awake()
	{
		_slotMachine = SlotMachine.instance;

		// OnDestroy reads the same flags to unsubscribe, so they must not change after Awake.
		if (_useCallbacks)
		{
			if (_switchOnFSStart)
			{
				_slotMachine.OnStartFreeSpins += OnStartFreeSpins;
			}
			else
			{
				_slotMachine.OnSpinStart += OnSpinStart;
			}

			if (_switchOffOnFSEnd)
			{
				_slotMachine.OnEndFreeSpins += OnEndFreeSpins;
			}
			else
			{
				_slotMachine.OnAfterFreeSpinsSummary += OnAfterFreeSpinsSummary;
			}
		}

		if (_freeSpinsVfxPrefab != null)
		{
			Transform vfx = _freeSpinsVfxPrefab.InstantiateAsChild(_freeSpinsVfxParent.transform);
			// The spawned prefab's particle systems, inactive ones included, replace any assigned
			// in the inspector.
			_freeSpinsParticles = vfx.GetComponentsInChildren<ParticleSystem>(true);
		}
		
		if (_normalVfxPrefab != null)
		{
			_normalVfxPrefab.InstantiateAsChild(_normalVfxParent);
		}

		// Widescreen layouts fade the _normalBg pieces, and other layouts fade the tablet set.
		_usednormalBgPieces = Brain._widescreen ? _normalBg : _normalBgTablet;

		if (_vfxMeshes != null)
		{
			_vfxMeshAlphas = new float[_vfxMeshes.Length];
			for (int i = 0, length = _vfxMeshes.Length; i < length; i++)
			{
				// Reading material gives each renderer its own material instance, so the stored
				// alpha and later tint tweens affect only that mesh.
				_vfxMeshAlphas[i] = _vfxMeshes[i].material.GetColor("_GlobalTint").a;
			}
		}
	} 	
	
	private void OnDestroy()
	{
		if (_useCallbacks)
		{
			if (_switchOnFSStart)
			{
				_slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
			}
			else
			{
				_slotMachine.OnSpinStart -= OnSpinStart;
			}

			if (_switchOffOnFSEnd)
			{
				_slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
			}
			else
			{
				_slotMachine.OnAfterFreeSpinsSummary -= OnAfterFreeSpinsSummary;
			}
		}
	}
	
	private void OnStartFreeSpins(int fsCount)
	{
		OnSpinStart();
	}
	
	private void OnSpinStart()
	{
		// A spin start switches only when free-spin visuals are active, so ordinary spins leave
		// the background alone.
		if (_slotMachine._inFreeSpinModeVfx)
		{
			ToggleFreeSpinsBackground(true);
		}
	}
	
	private void OnAfterFreeSpinsSummary(double winnings)
	{
		OnEndFreeSpins(winnings);
	}

	private void OnEndFreeSpins(double winnings)
	{
		ToggleFreeSpinsBackground(false);
	}
	
	public void ToggleFreeSpinsBackground(bool active)
	{
		if (active)
		{
			if (_usednormalBgPieces != null && _usednormalBgPieces.Length > 0)
			{
				for (int i = 0, length = _usednormalBgPieces.Length; i < length; i++)
				{
					SpriteRenderer piece = _usednormalBgPieces[i];
					if (piece == null)
					{
						continue;
					}
					
					// Each piece is deactivated only after its fade reaches zero. With no pieces,
					// the whole normal parent is switched off at once.
					piece.DOFade(0f, _inTransitionTime).OnComplete(() => { piece.SafeSetStatus(false); });
				}
			}
			else
			{
				_normalParent.SafeSetStatus(false);
			}
			
			_normalVfxParent.SafeSetStatus(false);
			

			_freeSpinsBg.SafeSetStatus(true);
			_freeSpinsVfxParent.SafeSetStatus(true);

			if (_freeSpinsParticles != null)
			{
				for (int i = 0, length = _freeSpinsParticles.Length; i < length; i++)   
				{
					_freeSpinsParticles[i].enableEmission = true;
					// Play(true) also starts child particle systems.
					_freeSpinsParticles[i].Play(true);
				}
			}

			for (int i = 0, length = _vfxMeshes.Length; i < length; i++)
			{
				Material vfxMaterial = _vfxMeshes[i].material;

				Color originalColour = vfxMaterial.GetColor("_GlobalTint");
				Color newColour = new Color(originalColour.r, originalColour.g, originalColour.b, 0);
				
				// From() animates from zero alpha up to the material's starting tint, so the meshes
				// fade in.
				vfxMaterial.SetColor("_GlobalTint", new Color(originalColour.r, originalColour.g, originalColour.b, _vfxMeshAlphas[i]));
				vfxMaterial.DOColor(newColour, "_GlobalTint", VFXAnimationTime).From();
			}

			if (_tweenReelBackground)
			{
				SetReelsBackground(true);
			}
		}
		else
		{
			if (_usednormalBgPieces != null)
			{
				for (int i = 0, length = _usednormalBgPieces.Length; i < length; i++)   
				{
					SpriteRenderer piece = _usednormalBgPieces[i];
					if (piece == null)
					{
						continue;
					}
					
					piece.SafeSetStatus(true);
					Color originalColor = piece.color;
					// Pieces are made visible at zero alpha, so the fade starts from transparent.
					originalColor.a = 0;
					piece.color = originalColor;

					piece.DOFade(1f, _outTransitionTime);
				}
			}

			// Two independent timers follow. After _vfxDisableDelay, emission stops so live
			// particles can finish, and mesh tints fade out. After _outTransitionTime, the objects
			// swap. With 0.5 and 1, particles stop at 0.5 s and the normal parents return at 1 s.
			HelperMethods.CallAfterDelay(()=>
			{
				if (_freeSpinsParticles != null)
				{
					for (int i = 0, length = _freeSpinsParticles.Length; i < length; i++)   
					{
						_freeSpinsParticles[i].enableEmission = false;
					}
				}
				
				if (_vfxMeshes != null)
				{
					for (int i = 0, length = _vfxMeshes.Length; i < length; i++)
					{
						Material vfxMaterial = _vfxMeshes[i].material;
				
						Color originalColour = vfxMaterial.GetColor("_GlobalTint");
						Color newColour = new Color(originalColour.r, originalColour.g, originalColour.b, 0);
						
						vfxMaterial.DOColor(newColour, "_GlobalTint", VFXAnimationTime);
					}
				}

				if (_tweenReelBackground)
				{
					SetReelsBackground(false);
				}
				

			}, _vfxDisableDelay);
			
			HelperMethods.CallAfterDelay(() =>
			{
				_freeSpinsBg.SafeSetStatus(false);
				_freeSpinsVfxParent.SafeSetStatus(false);
				_normalVfxParent.SafeSetStatus(true);
				_normalParent.SafeSetStatus(true);
				
			}, _outTransitionTime);
		}
	}

	void SetReelsBackground(bool val)
	{
		for (int i = 0; i < ReelManagerView.instance._NumReels; i++)
		{
			ReelController reelController2D = ReelManagerView.instance.GetReel(i);
			// Only 2D reel controllers that have a scrolling background are switched, and this
			// component's instance ID is passed along with the state.
			if (reelController2D is ReelController2D controller && controller._scrollingBg != null)
			{
				controller._scrollingBg.SetFreeSpins(val, VFXAnimationTime, GetInstanceID());
			}
		}
	}
}
