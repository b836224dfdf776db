/*
 * Collects small self-driven effect components: tooltips that start auto-hiding once the slot
 * machine intro completes, a mask id passed to every symbol mask, delayed material-float and
 * particle playback with optional auto-stop run on the shared Brain coroutine host, particle
 * sorting copied from the parent canvas, a sound played on each enable, and a random on-enable
 * activation.
 */
using System.Collections;
using UnityEngine;

public class MachineTooltipTutorial : MonoBehaviour
{
	[Header("Tooltips"), SerializeField]
	private Tooltip[] _tooltips;

	[Header("Settings"), SerializeField]
	private bool _autoHideTooltipsAfterIntroComplete = true;

	/// <summary>
	/// SlotMachine.instance must exist by Awake, since the subscription dereferences it; OnDestroy
	/// removes the same handler.
	/// </summary>
	private void Awake()
	{
		AddCallbacks();
	}

	private void OnDestroy()
	{
		RemoveCallbacks();
	}

	private void AddCallbacks()
	{
		SlotMachine.instance.OnIntroComplete += OnIntroComplete;
	}

	private void RemoveCallbacks()
	{
		SlotMachine.instance.OnIntroComplete -= OnIntroComplete;
	}

	private void OnIntroComplete()
	{
		if (_autoHideTooltipsAfterIntroComplete)
		{
			int i = 0;
			for (int num = _tooltips.Length; i < num; i++)
			{
				_tooltips[i].StartAutoHide(true);
			}
		}
	}
}
public class MaskedAnimation : MonoBehaviour
{
	public FCSymbolMask[] _masks;

	public void SetMaskId(int uniqueMaskId, int maskMask)
	{
		if (_masks != null)
		{
			FCSymbolMask[] masks = _masks;
			for (int i = 0; i < masks.Length; i++)
			{
				masks[i].SetUniqueId(uniqueMaskId, maskMask);
			}
		}
	}
}
public class MaterialPlayer : MonoBehaviour
{
	[System.Serializable]
	public class MaterialSettings
	{
		public MeshRenderer meshRenderer;

		public Material material;

		public string property;

		public float startValue;

		public float endValue;

		public float lerpDuration;
	}

	[Header("Effect Settings"), SerializeField]
	private float _playDelay;

	[SerializeField]
	private float _stopDelay;

	[Header("Auto Play"), SerializeField]
	private bool _autoPlay;

	[SerializeField]
	private float _autoPlayDelay;

	[Header("Auto Stop"), SerializeField]
	private bool _autoStop;

	[SerializeField]
	private float _autoStopDelay;

	[Header("Materials"), SerializeField]
	private MaterialSettings[] _materials = new MaterialSettings[0];

	/// <summary>
	/// Reading meshRenderer.material gives this renderer its own material instance, so the lerps
	/// below change only this renderer; entries without a renderer use the assigned material as is.
	/// </summary>
	private void Awake()
	{
		int i = 0;
		for (int num = _materials.Length; i < num; i++)
		{
			MaterialSettings materialSettings = _materials[i];
			if (materialSettings.meshRenderer != null)
			{
				materialSettings.material = materialSettings.meshRenderer.material;
			}
		}
	}

	private void OnEnable()
	{
		if (_autoPlay)
		{
			// Coroutines run on Brain rather than here, so a started play or auto-stop keeps going
			// even if this object is disabled afterwards.
			Brain.instance.StartCoroutine(PlayRoutine(true, _autoPlayDelay));
		}
	}

	public void Play(bool play)
	{
		Brain.instance.StartCoroutine(PlayRoutine(play, play ? _playDelay : _stopDelay));
	}

	/// <summary>
	/// Waits delay, then lerps every material; a play with _autoStop lerps all of them back after
	/// _autoStopDelay, counted from when the forward lerps start.
	/// </summary>
	private IEnumerator PlayRoutine(bool play, float delay)
	{
		yield return new WaitForSeconds(delay);
		PlayMaterialEffects(play);
		if (play && _autoStop)
		{
			yield return new WaitForSeconds(_autoStopDelay);
			PlayMaterialEffects(false);
		}
	}

	private void PlayMaterialEffects(bool play)
	{
		int i = 0;
		for (int num = _materials.Length; i < num; i++)
		{
			Brain.instance.StartCoroutine(LerpRoutine(i, play));
		}
	}

	/// <summary>
	/// Lerps by elapsed time: startValue 0, endValue 1 and lerpDuration 0.5 give 0.4 at 0.2 s, and
	/// the final SetFloat writes exactly 1. Stopping runs from endValue to startValue; a duration
	/// of 0 or less sets the end value at once.
	/// </summary>
	private IEnumerator LerpRoutine(int index, bool play)
	{
		MaterialSettings setting = _materials[index];
		float startValue = (play ? setting.startValue : setting.endValue);
		float endValue = (play ? setting.endValue : setting.startValue);
		float time = 0f;
		while (time < setting.lerpDuration)
		{
			setting.material.SetFloat(setting.property, Mathf.Lerp(startValue, endValue, time / setting.lerpDuration));
			time += Time.deltaTime;
			yield return null;
		}
		setting.material.SetFloat(setting.property, endValue);
	}
}
public class ParticlePlayer : MonoBehaviour
{
	[Header("Effect Settings"), SerializeField]
	private float _playDelay;

	[SerializeField]
	private float _stopDelay;

	[Header("Auto Play"), SerializeField]
	private bool _autoPlay;

	[SerializeField]
	private float _autoPlayDelay;

	[Header("Auto Stop"), SerializeField]
	private bool _autoStop;

	[SerializeField]
	private float _autoStopDelay;

	[Header("Emitters"), SerializeField]
	private ParticleSystem[] _emitters;

	private void OnEnable()
	{
		if (_autoPlay)
		{
			Brain.instance.StartCoroutine(PlayEmittersRoutine(true, _autoPlayDelay));
		}
	}

	public void PlayEffect(bool play)
	{
		Brain.instance.StartCoroutine(PlayEmittersRoutine(play, play ? _playDelay : _stopDelay));
	}

	/// <summary>
	/// Same timing as MaterialPlayer: wait, start or stop every non-null emitter, and for a play
	/// with _autoStop stop them again after _autoStopDelay.
	/// </summary>
	private System.Collections.IEnumerator PlayEmittersRoutine(bool play, float delay)
	{
		yield return new WaitForSeconds(delay);
		SetEmittersEnabled(play);
		if (play && _autoStop)
		{
			yield return new WaitForSeconds(_autoStopDelay);
			SetEmittersEnabled(false);
		}
	}

	private void SetEmittersEnabled(bool enable)
	{
		int i = 0;
		for (int num = _emitters.Length; i < num; i++)
		{
			if (!(_emitters[i] == null))
			{
				if (enable)
				{
                    _emitters[i].Play();
				}
				else
				{
                    _emitters[i].Stop();
				}
			}
		}
	}
}
public class ParticleSortToCanvas : MonoBehaviour
{
	private ParticleSystemRenderer[] _particles;

	private Canvas _parentCanvas;

	/// <summary>
	/// Copies the parent canvas's sorting layer and order to every child particle renderer,
	/// inactive ones included, once at Awake.
	/// </summary>
	private void Awake()
	{
		_particles = GetComponentsInChildren<ParticleSystemRenderer>(true);
		_parentCanvas = GetComponentInParent<Canvas>();
		for (int i = 0; i < _particles.Length; i++)
		{
			_particles[i].sortingLayerName = _parentCanvas.sortingLayerName;
			_particles[i].sortingOrder = _parentCanvas.sortingOrder;
		}
	}
}
public class PlaySound : MonoBehaviour
{
	public FCSoundClip _sound;

	public float _delay;

	/// <summary>
	/// Plays on every enable, after _delay when positive; a clip failing FCSoundClip.IsValid is
	/// skipped.
	/// </summary>
	private void OnEnable()
	{
		StartCoroutine(DoPlay());
	}

	private IEnumerator DoPlay()
	{
		if (_delay > 0f)
		{
			yield return new WaitForSeconds(_delay);
		}
		if (FCSoundClip.IsValid(_sound))
		{
			AudioPlayer.instance.PlaySoundEffect(_sound);
		}
	}
}
public class RandomActivation : MonoBehaviour
{
	public float _chanceToActivate;

	public GameObject _objectToEnable;

	private void OnEnable()
	{
		// Random.value lies in [0, 1] inclusive, so a chance of 0.3 activates on about 30% of
		// enables and 1 or more always activates; otherwise the object is deactivated.
		_objectToEnable.SetActive(Random.value <= _chanceToActivate);
	}
}
