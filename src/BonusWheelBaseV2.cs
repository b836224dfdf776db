/*
 * Turns a wheel by setting its Rigidbody2D rotation with MoveRotation each frame, and plays
 * optional music and sound cues around the spin. A SetSlicePrizes overload builds the slices and
 * sets _sliceDistance, so one must run before a spin. SetTargetSlice records the slice to end on,
 * and Spin starts DoSpin unless one is already running. DoSpin spins up along a curve and runs at
 * full speed for a minimum time. It continues to a point _spinDownOffset slices before the target
 * angle, then plays the spin-down curve.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FC;
using Debug = FC.Debug;


public class BonusWheelBaseV2 : MonoBehaviour
{
	public BonusWheelSlice _slicePrefab;
	public Color[] _sliceColors;
	public BonusWheelSlice[] _premadeSlices;
	/// <summary>
	/// When set, premade slices are also reset to the origin and rotated like generated ones.
	/// </summary>
	public bool _setPremadeSlicesRotation;
	public Rigidbody2D _spinRoot;
	public List<BonusWheelSlice> _slices;
	public Transform _pegImages;
	
	[Header("Spin Config")]
	public FloatRange _spinUpTime;
	public float _speed;
	public float _minSpinTime;
	public AnimationCurve _spinUp;
	public AnimationCurve _spinDown;
	public float _spinDownOffset;
	
	[Header("Sounds")]
	public bool _overrideBGM;
	public bool _playSpinDownSound;
	public FCMusicClip _bgmSound;
	public bool _playSpinUpSound;
	public FCSoundClip _spinUpSound;
	public FCSoundClip _spinDownSound;
	public FCSoundClip _landSound;
	public FCSoundClip _loopSound;
	public FCSoundClip _wheelInSFX;
	public FCSoundClip _wheelOutSFX;
	public FCSoundClip _wheelAnticipationSFX;

	protected int _targetSliceIndex;
	private Coroutine _spinCor;

	public float _sliceDistance { get; private set; }

	public virtual void Awake()
	{
		// Bonus music plays only with the override on and a valid clip; OnDestroy switches back to
		// music 0 under the same override.
		if (_overrideBGM && FCMusicClip.IsValid(_bgmSound))
		{
			MusicController.instance.PlayBonusMusic(_bgmSound);
		}
	}

	public void SetSlicePrizes(BonusWheelPrize[] prizes, double prizeBase)
	{
		_sliceDistance = 360f / prizes.Length;
		_slices = new List<BonusWheelSlice>();
		
		for (int i = 0; i < prizes.Length; i++)
		{
			BonusWheelSlice slice = null;
			if (_premadeSlices != null && i < _premadeSlices.Length)
			{
				slice = _premadeSlices[i];

				if (_setPremadeSlicesRotation)
				{
					slice._t.localPosition = Vector3.zero;
					slice._t.localRotation = Quaternion.Euler(0, 0, _sliceDistance * i);
				}
			}
			else
			{
				slice = GameObject.Instantiate(_slicePrefab.gameObject).GetComponent<BonusWheelSlice>();
				slice._t.SetParent(_spinRoot.transform, false);
				slice._t.localPosition = Vector3.zero;
				slice._t.localRotation = Quaternion.Euler(0, 0, _sliceDistance * i);

				// In this overload only generated slices are added to _slices; premade ones are
				// not.
				_slices.Add(slice);
			}

			Color col = Color.white;
			if (_sliceColors != null && _sliceColors.Length > 0 && prizes[i]._type != BonusWheelPrizeType.Jackpot)
			{
				// Colours wrap by modulo, so with 3 colours slice 4 gets colour 1; jackpot slices
				// stay white.
				col = _sliceColors[i % _sliceColors.Length];
			}

			double value = prizes[i]._type == BonusWheelPrizeType.CoinValue ? prizes[i].GetCoinTotal(prizeBase) : prizes[i]._value;
			slice.SetData(i, col, value, prizes[i]._type, false);
		}

		if (_pegImages != null)
		{
			// Moving the pegs to the last sibling draws them over the slices in UI ordering.
			_pegImages.SetAsLastSibling();
		}
	}

	public void SetSlicePrizes(BonusWheelSlice[] slices, BonusWheelPrize[] prizes = null)
	{
		_sliceDistance = 360f / slices.Length;
		_slices = new List<BonusWheelSlice>();

		for (int i = 0, n = slices.Length; i < n; i++)
		{
			// This overload always instantiates copies of the given slices; without prizes every
			// slice gets CoinValue 0, and colours are indexed by i without wrapping.
			var slice = GameObject.Instantiate(slices[i]).GetComponent<BonusWheelSlice>();
			slice._t.SetParent(_spinRoot.transform, false);
			slice._t.localPosition = Vector3.zero;
			slice._t.localRotation = Quaternion.Euler(0, 0, _sliceDistance * i);
			_slices.Add(slice);

			BonusWheelPrizeType type = BonusWheelPrizeType.CoinValue;
			double value = 0;
			Color col = Color.white;

			if (prizes != null && prizes.Length > 0)
			{
				type = prizes[i]._type;
				value = prizes[i]._value;
			}

			if (_sliceColors != null && _sliceColors.Length > 0)
			{
				col = _sliceColors[i];
			}

			slice.SetData(i, col, value, type, false);
		}

		if (_pegImages != null)
		{
			_pegImages.SetAsLastSibling();
		}
	}

	public void SetTargetSlice(int targetSliceIndex)
	{
		Debug.Log("BonusWheelBaseV2.SetTargetSlice: " + targetSliceIndex);
		_targetSliceIndex = targetSliceIndex;
	}

	public void Spin()
	{
		// A second Spin while one is running is ignored; DoSpin clears _spinCor at its end.
		if (_spinCor == null)
		{
			_spinCor = StartCoroutine(DoSpin());
		}
	}

	protected IEnumerator DoSpin()
	{
		if (FCSoundClip.IsValid(_wheelAnticipationSFX))
		{
			AudioPlayer.instance.PlaySoundEffect(_wheelAnticipationSFX);
		}
		
		// Spin Up
		float spinTime = 0;
		float spinUpTime = _spinUpTime.GetRandomValue();
		// distance accumulates the wheel angle in degrees from its current rotation and only
		// decreases, so the wheel turns clockwise.
		float distance = _spinRoot.rotation;
		// With 45-degree slices, target slice 3 gives -135.
		float targetAngle = -_targetSliceIndex * _sliceDistance;

		if (_playSpinUpSound && FCSoundClip.IsValid(_spinUpSound))
		{
			AudioPlayer.instance.PlaySoundEffect(_spinUpSound);
		}
		
		while (spinTime < spinUpTime)
		{
			spinTime += Time.deltaTime;
			// The curve is sampled at the fraction of spin-up elapsed, clamped to 1, and scaled by
			// _speed in degrees per second.
			float speed = _spinUp.Evaluate(Mathf.Min(1f, spinTime / spinUpTime)) * _speed * Time.deltaTime;
			distance -= speed;
			_spinRoot.MoveRotation(distance);

			yield return null;
		}

		AudioSource spinLoopSource = null;
		
		if (FCSoundClip.IsValid(_loopSound))
		{
			// The callback keeps the looping source so it can be faded later.
			AudioPlayer.instance.PlaySoundEffect(_loopSound, 0, 1, (AudioSource source) =>
			{
				spinLoopSource = source;
			});
		}
		
		// Full Speed
		while (spinTime < _minSpinTime)
		{
			spinTime += Time.deltaTime;
			distance -= Time.deltaTime * _speed;
			_spinRoot.MoveRotation(distance);
			
			yield return null;
		}

		// findAngle
		distance %= 360;

		float landDistance = targetAngle;
		float spinDownDistance = -_spinDownOffset * _sliceDistance;

		// With 45-degree slices, offset 2, target -135 and distance -280: landDistance moves to
		// -495, and the wheel runs at full speed down to -405, leaving 90 degrees for the
		// spin-down to reach -495.
		while (distance + spinDownDistance < landDistance)
		{
			landDistance -= 360;
		}

		while (distance > landDistance - spinDownDistance)
		{
			distance -= Time.deltaTime * _speed;
			_spinRoot.MoveRotation(distance);

			yield return null;
		}

		if (_playSpinDownSound)
		{
			if (FCSoundClip.IsValid(_spinDownSound))
			{
				AudioPlayer.instance.PlaySoundEffect(_spinDownSound);
			}
			
			if (spinLoopSource != null)
			{
				// The loop fades as the spin-down starts when the spin-down sound is enabled;
				// otherwise it fades on landing.
				AudioPlayer.instance.FadeAudioSource(spinLoopSource, 0.2f, 0, 0);
			}
		}

		spinTime = 0;
		// Unlike spin-up, the spin-down curve is sampled in seconds up to its last key time; the
		// clamp makes the final frame sample that end time.
		float spinDownTime = _spinDown.keys[_spinDown.length - 1].time;

		while (spinTime < spinDownTime)
		{
			spinTime += Time.deltaTime;
			if (spinTime > spinDownTime)
			{
				spinTime = spinDownTime;
			}

			var speed = _spinDown.Evaluate(spinTime) * _speed * Time.deltaTime;

			distance -= speed;
			_spinRoot.MoveRotation(distance);

			yield return null;
		}

		if (FCSoundClip.IsValid(_landSound))
		{
			AudioPlayer.instance.PlaySoundEffect(_landSound);
		}

		if (!_playSpinDownSound && spinLoopSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(spinLoopSource, 0.2f, 0, 0);
		}

		// Clearing the handle lets Spin start again.
		_spinCor = null;
	}

	private void OnDestroy()
	{
		if (_overrideBGM)
		{
			MusicController.instance.PlayMusic(0); // Resume regular music in BonusGameController.
		}
	}
	
	public void PlayWheelInSfx() // called when wheel is fully scrolled in
	{
		if (FCSoundClip.IsValid(_wheelInSFX))
		{
			AudioPlayer.instance.PlaySoundEffect(_wheelInSFX);
		}
	}

	public void PlayWheelOutSfx() // called as the wheel is scrolling out
	{
		if (FCSoundClip.IsValid(_wheelOutSFX))
		{
			AudioPlayer.instance.PlaySoundEffect(_wheelOutSFX);
		}
	}
}
