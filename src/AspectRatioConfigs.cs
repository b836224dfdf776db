using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;
using Sirenix.OdinInspector;

// There are three main concepts in use here:
// AspectRatioConfigs defines a class of AspectRatioConfig objects.
// An AspectRatioConfig defines a single scale and position (scaler triple and position offset vector)
// associated with a single aspect ratio available on a device.
// An AspectRatioConfigLerper implements a GetLerper() function. When called with a current aspect ratio,
// the Lerper will find the two AspectRatioConfig objects that bound that aspect ratio (or return
// the two boundary objects if the aspect ratio is lower or higher than all of the aspect ratios defined
// in the configs). The Lerper will also calculate a parametric value in the range [0, 1]. The Lerper
// supports functions to lerp between the two candidate position vectors and scale triples.
[Serializable]
public class AspectRatioConfig
{
	/// <summary>
	/// Width divided by height; these are the values expected in _ar for each named device shape.
	/// </summary>
	public const float AR_IPAD = 4.0f / 3.0f;
	public const float AR_ANDROID_TABLET = 16.0f / 10.0f;
	public const float AR_IPHONE4 = 15.0f / 10.0f;
	public const float AR_1080P = 16.0f / 9.0f;
	public const float AR_IPHONEX = 2.1653333f;

	public enum ASPECT_RATIO
	{
		iPad, // 1.333
		AndroidTablet, // 1.6
		iPhone4, // 1.5
		Phone1080p, // 1.777
		iPhoneX, // 2.165
	}

	[SerializeField]
	public ASPECT_RATIO _type = ASPECT_RATIO.iPad;
	[SerializeField]
	public bool _enabled = false;
	[SerializeField]
	public float _ar;
	[SerializeField]
	public Vector3 _scale = Vector3.one;
	[SerializeField]
	public Vector3 _offset = Vector3.zero;
	[SerializeField]
	public Vector3 _tourneyScale = Vector3.one;
	[SerializeField]
	public Vector3 _tourneyOffset = Vector3.zero;
	[SerializeField]
	public Vector2 _sizeDeltaOffset = Vector2.zero;
	[SerializeField]
	public Vector2 _sizeDeltaOffsetTourney = Vector2.zero;
}
public class AspectRatioConfigLerper
{
	public float _ar { get; private set; }
	public float _ratio { get; private set; }
	public AspectRatioConfig _low;
	public AspectRatioConfig _high;

	public override string ToString()
	{
		return "ar=" + _ar.ToString("N4") + " ratio=" + _ratio.ToString("N4") + " low=" + _low + " high=" + _high;
	}

	public void CalcRatio(float ar)
	{
		_ar = ar;
		// Equal bounds happen when the aspect ratio is outside all enabled configs or exactly
		// matches one; ratio 1 then picks _high.
		if (_high._ar == _low._ar)
		{
			_ratio = 1.0f;
			return;
		}

		float dArHighLow = _high._ar - _low._ar;
		float dArArLow = ar - _low._ar;
		// Example: low 1.5, high 1.7778, ar 1.6 gives 0.1 / 0.2778 = 0.36.
		_ratio = Mathf.Clamp01(dArArLow / dArHighLow);
	}

	public Vector3 LerpScale(bool hasTourneyOffset)
	{
		// Tournament values are used only when both the tournament layout is active and the
		// element opted in.
		bool tourney = HelperMethods.UseTournamentLayout() && hasTourneyOffset;
		return Vector3.Lerp(tourney ? _low._tourneyScale : _low._scale, tourney ? _high._tourneyScale : _high._scale, _ratio);
	}

	public Vector3 LerpOffset(bool hasTourneyOffset)
	{
		bool tourney = HelperMethods.UseTournamentLayout() && hasTourneyOffset;
		return Vector3.Lerp(tourney ? _low._tourneyOffset : _low._offset, tourney ? _high._tourneyOffset : _high._offset, _ratio);
	}

	public Vector2 LerpSizeDeltaOffset(bool hasTourneyOffset)
	{
		bool tourney = HelperMethods.UseTournamentLayout() && hasTourneyOffset;
		return Vector2.Lerp(tourney ? _low._sizeDeltaOffsetTourney : _low._sizeDeltaOffset, tourney ? _high._sizeDeltaOffsetTourney : _high._sizeDeltaOffset, _ratio);
	}
}
[Serializable]
public class AspectRatioConfigs
{
	[SerializeField]
	[CustomContextMenu("Add Defaults", "Reset")]
	public AspectRatioConfig[] _configs;

	/// <summary>
	/// Assumes _configs is sorted by ascending _ar; low is the last enabled entry at or below ar,
	/// high the first enabled entry at or above it.
	/// </summary>
	public AspectRatioConfigLerper GetLerper(GameObject go, float ar)
	{
		AspectRatioConfigLerper ret = new AspectRatioConfigLerper();
		int cnt = (_configs == null) ? 0 : _configs.Length;
		if (cnt == 0)
		{
			// Logging does not stop execution; an empty list will throw when falling back to
			// _configs[0].
			ZENLANIX.Debug.LogError("AspectRatioConfigs.GetLerper: configs list is null or empty", go);
		}
		if (cnt < 2)
		{
			ZENLANIX.Debug.LogError("AspectRatioConfigs.GetLerper: configs list has < 2 entries. " + cnt, go);
		}
		for (int i = cnt - 1; i >= 0; i--)
		{
			AspectRatioConfig config = _configs[i];
			// A null entry is logged but then dereferenced on the next line.
			if (config == null)
			{
				ZENLANIX.Debug.LogError("AspectRatioConfigs.GetLerper: config index " + i + " while finding low is null", go);
			}
			if (config._enabled && (ar >= config._ar))
			{
				ret._low = config;
				break;
			}
		}
		if (ret._low == null)
		{
			// Below every enabled ratio both ends fall back to edge configs, even disabled ones;
			// the clamp in CalcRatio keeps the result within them.
			ret._low = _configs[0];
		}
		for (int i = 0, j = cnt; i < j; i++)
		{
			AspectRatioConfig config = _configs[i];
			if (config == null)
			{
				ZENLANIX.Debug.LogError("AspectRatioConfigs.GetLerper: config index " + i + " while finding high is null", go);
			}
			if (config._enabled && (ar <= config._ar))
			{
				ret._high = config;
				break;
			}
		}
		if (ret._high == null)
		{
			ret._high = _configs[cnt - 1];
		}
		ret.CalcRatio(ar);
		return ret;
	}
}
public class TransformScaler : MonoBehaviour
{
	public bool _delayOneFrame = false;
	public bool _hasTourneyLayout = false;
	public AspectRatioConfigs _config;

	void Awake()
	{
		StartCoroutine(LerpTransformCor());
	}

	IEnumerator LerpTransformCor()
	{
		if (_delayOneFrame)
		{
			// Optional wait lets layout or the current aspect ratio settle before scaling.
			yield return new WaitForEndOfFrame();
		}
		Transform t = transform;
		float myAr = LetterboxWidescreen.CurrentAr;
		ZENLANIX.Debug.Log("TransformScaler: Current AR = " + myAr);
		AspectRatioConfigLerper lerper = _config.GetLerper(gameObject, myAr);
		ZENLANIX.Debug.Log("TransformScaler: Current AR = " + myAr + ", Lerper = " + lerper + ", " + t.transform.GetFullHierarchyPath(), this);

		// Scale is replaced, but position and sizeDelta are added to, so running this twice on one
		// object doubles the offsets.
		t.localScale = lerper.LerpScale(_hasTourneyLayout);
		t.localPosition += lerper.LerpOffset(_hasTourneyLayout);

		RectTransform rect = t.GetComponent<RectTransform>();
		if (rect != null)
		{
			Vector2 lerp = lerper.LerpSizeDeltaOffset(_hasTourneyLayout);
			rect.sizeDelta = rect.sizeDelta + lerp;
		}
	}
}
