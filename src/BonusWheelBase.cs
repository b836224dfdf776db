/*
 * Drives a physics-based prize wheel. Init builds or reuses one slice per prize, colours each
 * slice and fills in its value, and SetWinningSlice queues one target slice index per spin.
 * DoSpin, which this class never starts itself, begins the spin-up that Update applies to the
 * Rigidbody2D's angular velocity. It then holds at speed until the hold time passes or
 * ForceStopOnClick is called, and waits until _lastPass plus a random stop offset reaches the
 * target before SlowDownCor eases the wheel over the remaining slices. _lastPass and _lastHit are
 * never written in this class, only read. The two Invoke methods report each spin's prize and the
 * summed total to listeners.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FC;
using Debug = FC.Debug;


public class BonusWheelBase : MonoBehaviour, iWheel
{
	[Header("UI Config")]
	public BonusWheelSlice _slicePrefab;
	public BonusWheelSlice[] _premadeSlices;
	public Color _goldSliceColor;
	public Color[] _sliceColors;
	public Rigidbody2D _spinRoot;
	public RectTransform _stopButton;
	/// <summary>
	/// Indices of slices drawn in _goldSliceColor and flagged as gold in SetData; gold slices do
	/// not advance the colour cycle.
	/// </summary>
	public int[] _goldSlices;
	public bool _willAnimatePrizeAmounts;		// customize slice value or use config from prizes config
	public bool _useJackpot;
	
	[Header("Spin Config")]
	public float _spinSpeed;
	public AnimationCurve _spinUp;
	public AnimationCurve[] _spinDown;
	public int _stopOffsetMin;
	public int _stopOffsetMax;
	public float _spinHoldTime;
	
	/// <summary>
	/// Number of slices the wheel still travels while slowing down; DoSpin starts the slow-down
	/// when (_lastPass + this) modulo the slice count equals the target.
	/// </summary>
	protected int _stopOffset;
	private float _spinHoldTimeCurr;	// for spin holds
	
	public event Action<double> OnAllSpinsComplete;
	public event Action<double> OnSingleSpinComplete;
	public event Action OnSpinStart;

	protected List<BonusWheelSlice> _slices;
	protected double _multiplier = 1;

	protected BonusWheelPrize[] _prizeValues;
	
	[HideInInspector] public int _lastHit;
	[HideInInspector] public int _lastPass;
	[HideInInspector] public bool _spinning;
	
	public static BonusWheelBase instance;
	
	[HideInInspector] public int[] _targetSlice;
	[HideInInspector] public int _currentSpin;
	[HideInInspector] public int _numSpins;

	protected int _numSlices;
	protected float _sliceDistance;
	private float _spinUpRotationTime; // how long spinning up lasts
	private bool _rotating;
	private float _rotationTime;
	private bool _didForceStop;

	protected virtual void Awake()
	{
		// A duplicate wheel is only logged; the newer one still replaces instance.
		if( instance != null )
		{
			Debug.LogError("Whoops, more than one Bonus Wheel");
		}

		instance = this;

		// Turns the UiManager physics flag on while a wheel exists and reapplies its settings;
		// OnDestroy turns it off again.
		UiManager._needsPhysics = true;
		UiManager.instance.SetPhysicsSettings();
	}
	
	protected virtual void OnDestroy()
	{
		instance = null;

		UiManager._needsPhysics = false;
		UiManager.instance.SetPhysicsSettings();
	}

	public bool WillAnimatePrizeAmounts()
	{
		return _willAnimatePrizeAmounts;
	}

	public void Init( BonusWheelPrize[] prizes, double prizeBase, bool show = true )
	{
		_numSlices = prizes.Length;
		_prizeValues = prizes;
		// With 8 prizes each slice spans 45 degrees, and a generated slice i is rotated to 45 * i.
		_sliceDistance = 360f/_numSlices;

		_slices = new List<BonusWheelSlice>();
		// The int overload of Random.Range excludes its upper bound, hence the +1: with min 2 and
		// max 4 the offset is 2, 3 or 4.
		_stopOffset = UnityEngine.Random.Range(_stopOffsetMin, _stopOffsetMax + 1);

		int colori = 0;
		// Jackpot slices are marked only when this wheel uses the jackpot and the tournament data
		// says the progressive can be won.
		var canWinnableSp = _useJackpot && TournamentDataManager.instance != null && TournamentDataManager.instance.CanWinProgressive(); 
		
		for( int i = 0; i < _numSlices; i++ )
		{
			BonusWheelSlice slice = null;
			
			// Premade slices fill the first indices as they are; only prizes beyond them get a new
			// slice from the prefab, parented to the spin root and rotated into place.
			if( _premadeSlices != null && i < _premadeSlices.Length )
			{
				slice = _premadeSlices[i];
			}
			else
			{
				slice = GameObject.Instantiate(_slicePrefab.gameObject).GetComponent<BonusWheelSlice>();
				slice._t.SetParent( _spinRoot.transform, false );
				slice._t.localPosition = Vector3.zero;
				slice._t.localRotation = Quaternion.Euler(0, 0, _sliceDistance * i);
			}
			
			Color col = Color.white;
			
			// Gold slices take the gold colour, and other non-jackpot slices take the next
			// _sliceColors entry. Jackpot slices stay white. colori only advances on coloured
			// slices, so with colours A,B and gold at index 1, slices 0, 2 and 3 get A, B, A.
			if( _goldSlices.Contains(i) )
			{
				col = _goldSliceColor;
			}
			else if( _sliceColors != null && colori < _sliceColors.Length && prizes[i]._type != BonusWheelPrizeType.Jackpot)
			{
				col = _sliceColors[colori];
				colori++;
			}

			// Shows the raw prize value when amounts are animated or the prize is not a coin
			// value; otherwise it shows the coin total computed from prizeBase.
			double value = _willAnimatePrizeAmounts || prizes[i]._type != BonusWheelPrizeType.CoinValue ? prizes[i]._value : prizes[i].GetCoinTotal(prizeBase);
			
			slice.SetData( i, col, value, prizes[i]._type, _goldSlices.Contains(i) );

			if (prizes[i]._type == BonusWheelPrizeType.Jackpot && canWinnableSp)
			{
				slice.SetAsJackpotSlice();
			}

			// Wraps the colour index back to the first entry once every colour has been used.
			if( colori >= _sliceColors.Length )
			{
				colori = 0;
			}
			
			_slices.Add( slice );
		}

		// Passing show as false builds the slices without calling the virtual Show.
		if( show == true ) Show();
	}
	
	public void SetWinningSlice( int[] index )
	{
		_targetSlice = index;
		_currentSpin = 0;
		_numSpins = _targetSlice.Length;
	}
	
	void Update()
	{
		if( _rotating )
		{
			_rotationTime += Time.deltaTime;
			// Angular velocity follows the spin-up curve at the elapsed time, scaled by
			// -_spinSpeed (negative is clockwise in Unity 2D), until the curve's last key time is
			// reached.
			_spinRoot.angularVelocity = _spinUp.Evaluate( _rotationTime ) * -_spinSpeed;

			if( _rotationTime >= _spinUpRotationTime )
			{
				_rotating = false;
			}
		}
	}

	protected IEnumerator DoSpin()
	{
		if( OnSpinStart != null )
		{
			OnSpinStart();
		}

		_rotating = true;
		// Spin-up lasts until the curve's last key time; after it ends, the body keeps the last
		// velocity Update set.
		_spinUpRotationTime = _spinUp.keys[_spinUp.length - 1].time;
		yield return new WaitForSeconds( _spinUpRotationTime );
		
		// Wait until we hit the spin hold time or play forced a stop
		while (true)
		{
			// The hold ends once _spinHoldTime seconds have accumulated or ForceStopOnClick has
			// set the flag.
			if (_didForceStop || _spinHoldTimeCurr >= _spinHoldTime)
			{
				break;
			}
			
			_spinHoldTimeCurr += Time.deltaTime;
			yield return 0;
		}

		// With 10 slices, offset 3 and target 7, the slow-down begins when _lastPass modulo 10 is
		// 4, so the 3 remaining slices end on slice 7.
		while( (_lastPass + _stopOffset) % _numSlices != _targetSlice[_currentSpin] )
		{
			yield return 1;
		}
		
		// Picks one spin-down curve at random; _spinUpRotationTime is reused here to hold that
		// curve's length.
		int randomIndexForSpinDown = UnityEngine.Random.Range(0, _spinDown.Length);
		var randomSpinDown = _spinDown[randomIndexForSpinDown];
		_spinUpRotationTime = randomSpinDown.keys[randomSpinDown.length - 1].time;
		Debug.Log("BonusWheel.SpinCor: targetSlice: " + _targetSlice[_currentSpin] + ", randomSpinDown: " + randomIndexForSpinDown + ", stopOffset: " + _stopOffset);

		if (_stopButton != null)
		{
			_stopButton.gameObject.SetActive(false);
		}
		
		yield return StartCoroutine( SlowDownCor( _stopOffset, randomSpinDown) );
		// Stops the wheel once the slow-down finishes or exits early.
		_spinRoot.angularVelocity = 0f;
	}
	
	IEnumerator SlowDownCor( int slicesUntilFinal, AnimationCurve slowDownCurve )
	{
		float totalDegreesToTravel = slicesUntilFinal * _sliceDistance;
		float slowDownStartRotation = _spinRoot.rotation;

		float halfSliceWidth = _sliceDistance / 2;
		// With 36-degree slices at rotation -100: sliceSinceStart is (int)(-118/36) = -3,
		// currentPosOnSlice is 100 - (2*36 + 18) = 10, and the extra distance is drawn from -9 to
		// 25 and added to offset * 36.
		int sliceSinceStart = (int)((slowDownStartRotation - halfSliceWidth) / _sliceDistance);

		float currentPosOnSlice = Math.Abs(slowDownStartRotation) - (((Math.Abs(sliceSinceStart) - 1) * _sliceDistance) + halfSliceWidth);
		float extraDistance = UnityEngine.Random.Range(-currentPosOnSlice + 1, _sliceDistance - currentPosOnSlice - 1);
		totalDegreesToTravel += extraDistance;

		Debug.Log("BonusWheel.SlowDownCor: current rotation: " + slowDownStartRotation + ", totalDegreesToTravel: " + totalDegreesToTravel + " extraDistance: " + extraDistance );
	
		float percentToStopping = 0f;

		do
		{
			if (percentToStopping > 0.9f && (_targetSlice[_currentSpin] + 1)%_numSlices == _lastHit)
			{
				// We hit our next target too early, just exit early so we don't catch up.
				Debug.Log("BonusWheel: Overshot our target!" + "Position on slow down start slice was: " + currentPosOnSlice + ", extraDistance: " + extraDistance + ", percentToStopping: " + percentToStopping);
				yield break;
			}

			float degreesTraveled = Math.Abs(_spinRoot.rotation - slowDownStartRotation);
			percentToStopping = degreesTraveled / totalDegreesToTravel;
			
			// Speed follows the curve at the fraction travelled; Math.Min keeps at least 0.4
			// degrees per second clockwise so the wheel cannot stall before reaching 100%.
			_spinRoot.angularVelocity = Math.Min(-0.4f, -(slowDownCurve.Evaluate(percentToStopping) * _spinSpeed));
			
			yield return 1;
		}
		while (percentToStopping < 1f);
	}

	protected void InvokeOnSingleSpinComplete()
	{
		// we are using spin value so we have to multiply it with current multiplier before sending click event
		if( OnSingleSpinComplete != null )
		{
			OnSingleSpinComplete( _prizeValues[_targetSlice[_currentSpin]]._value * _multiplier );
		}
	}
	
	protected void InvokeOnAllSpinsComplete()
	{
		// The last spin's single-spin event fires here, whether or not anyone listens for all spins.
		if( OnSingleSpinComplete != null )
		{
			OnSingleSpinComplete( _prizeValues[_targetSlice[_currentSpin]]._value * _multiplier );
		}

		if( OnAllSpinsComplete != null )
		{
			double winnings = 0;
			
			for(int i = 0, n = _targetSlice.Length; i < n; i++)
			{
				// The total sums the raw prize values of every target, without the _multiplier
				// applied in the single-spin event.
				winnings += _prizeValues[_targetSlice[i]]._value;
			}

			OnAllSpinsComplete( winnings );
		}
	}

	public void ForceStopOnClick()
	{
		// Only sets the flag, which DoSpin's hold loop reads.
		_didForceStop = true;
	}

	public virtual void Show() { }
	public virtual void Hide() { }
	public virtual void ShowSpinButton() { }
	public virtual void HideSpinButton() { }
}
