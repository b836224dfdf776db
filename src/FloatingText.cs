/*
 * Shows a text that fades in, keeps a running total of the values given to it, pops its scale on
 * each new value, and fades out then destroys its GameObject once no value has arrived for the
 * stay time. Init must run first, because Update does nothing until Init has set the setup and
 * active flags.
 */
using DG.Tweening;
using UnityEngine;

public class FloatingText : MonoBehaviour
{
	public TextBoxProxy _text;
	public Vector3 _onUpdateScale;
	public float _floatingTextAnimTime = 0.5f;
	public float _floatingTextFadeTime = 0.2f;
	public float _floatTextStayTime = 3f;
	public float _scaleDownTime = 0.3f;

	public bool _active { get; private set; }

	private float _lastUpdateTime;
	private double _value;
	private string _rawText;
	private bool _setup;
	private Tween _scaleTween;

	public void Init(string text, double value)
	{
		_lastUpdateTime = Time.time;
		_rawText = text;
		// The total starts at zero so the first UpdateValue leaves it equal to the first value.
		// _rawText is a format string whose {0} receives the total: "+{0}" given 5 and then 3
		// shows +5 and then +8.
		_value = 0;
		UpdateValue(value);

		_setup = true;
		_active = true;

		var c = _text.color;
		c.a = 0f;
		_text.color = c;

		DOTween.ToAlpha(() => _text.color, col => _text.color = col, 1f, _floatingTextFadeTime);
		gameObject.SetActive(true);
	}

	void Update()
	{
		if (_setup && _active && _lastUpdateTime + _floatTextStayTime < Time.time)
		{
			// Cleared before the fade starts, so the fade-out and destroy tween is created only
			// once.
			_active = false;

			DOTween.ToAlpha(() => _text.color, col => _text.color = col, 0f, _floatingTextFadeTime).OnComplete(() => { Destroy(gameObject); });
		}
	}
	
	public void UpdateValue(double value)
	{
		_value += value;
		_text.text = string.Format(_rawText, _value);
		_lastUpdateTime = Time.time;

		if (_scaleTween != null)
		{
			// Stops the previous pop tween so that only one tween drives localScale.
			_scaleTween.Kill();
		}

		transform.localScale = _onUpdateScale;
		_scaleTween = transform.DOScale(Vector3.one, _scaleDownTime).OnComplete(() => { _scaleTween = null; });
	}
}
