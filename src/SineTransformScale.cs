/*
 * Makes the target transform's X and Y scale swing between _minValue and _maxValue along a sine
 * wave each frame, keeping Z at 1.
 */
using UnityEngine;

public class SineTransformScale : MonoBehaviour
{
	public Transform _transform;
	public float _minValue;
	public float _maxValue;
	public float _timeScale = 1f;

	void Update()
	{
		if( _transform == null )
			return;

		// _timeScale is in radians per second; at 1 a full cycle takes about 6.28 seconds.
		float sinValue = Mathf.Sin( Time.time * _timeScale );

		// converting [-1, +1] to [0,1]
		sinValue = (sinValue + 1f) * 0.5f;

		//now need to scale to [min, max]
		float finalValue = Mathf.Lerp( _minValue, _maxValue, sinValue );

		Vector3 v3 = new Vector3( finalValue, finalValue, 1f );

		_transform.localScale = v3;
	}
}
