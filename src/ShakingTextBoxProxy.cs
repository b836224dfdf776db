/*
 * A text box that jiggles its text vertically whenever the text changes. Each set wraps the value
 * in TextMesh Pro voffset markup with a random offset between minus and plus the amplitude, then
 * pushes it to the base proxy's text targets. Update sets the plain value again once 0.3 seconds
 * pass since the last set. Because that set also updates the time, this repeats every 0.3 seconds.
 */
using System.Globalization;
using UnityEngine;

[ExecuteInEditMode]
public class ShakingTextBoxProxy : TextBoxProxy {

	string _originalValue;
	
	float _changeTime;

	[SerializeField] private float _defaultAmplitude = 0.2f;
	private float _amplitude = 0.2f;
	
	void Update() {
		if(Time.time - _changeTime >= 0.3f) {
			_amplitude = 0;
			text = _originalValue;
			_amplitude = _defaultAmplitude;
		}
	}
	void OnEnable() {
		_amplitude = _defaultAmplitude;
	}
	public override string text{
		get {
			return _value;
		}
		set {
			_changeTime = Time.time;
			_originalValue = value;
			_value = value;
			
			// add voffset markup
			float randomOffset = Random.Range(-_amplitude, _amplitude);
			string markupOpen = "<voffset=" + randomOffset.ToString("0.00", CultureInfo.InvariantCulture) + "em>";
			string markupClose = "</voffset>";
			
			// make sure it isn't 0 (we use "0.00" as the way to remove the effect when it's not in use)
			if (markupOpen != "<voffset=0.00em>")
			{
				// Commas are kept outside the offset by closing the tag before each one and
				// reopening it after, so "1,000" shifts its digit groups while the comma stays
				// level.
				_value = markupOpen + _value + markupClose;
				
				// put closing tag before each comma
				_value = _value.Replace(",", markupClose + "," + markupOpen);
			}
		
			// Before initialization, it only records that a set is pending.
			if(!_initialized) { _waitingForTextSet = true; return; }

			if(_useChildTexts && _childTexts != null) {
				for(int i = 0; i < _childTexts.Length; i++) {
					if(_childTexts[i] != null) { _childTexts[i].text = _value; }
				}
			}

			if(_tmpro != null) { _tmpro.text = _value; }
			if(_tmProUGUI != null) { _tmProUGUI.text = _value; }
			if(_sf != null) { _sf._text = _value; }
		}
	}
}
