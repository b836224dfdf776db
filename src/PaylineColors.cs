/*
 * Editor context-menu commands fill _colors with _numColors hues, each a golden-ratio step from
 * the last, with saturation fading toward 0.5, and set the alpha of every entry in _colors to
 * 0.65.
 */
using UnityEngine;

public class PaylineColors : MonoBehaviour {

	public Color[] _colors;
	public Color[] _colors8;
	public int _numColors = 30;

	[ContextMenu("Generate Colors")]
	void GenerateColors() {
		_colors = new Color[_numColors];
		float h = Random.value;
		for (int i = 0; i < _colors.Length; i++) {
			h += 0.618034f;
			h %= 1;
			_colors[i] = Color.HSVToRGB(h, Mathf.Lerp(1.0f, 0.5f, (float)i / _colors.Length), 1.0f);
		}
	}

	[ContextMenu("Set Alpha 0.65")]
	void SetAlpha() {
		for (int i = 0; i < _colors.Length; i++) {
			Color c = _colors[i];
			c.a = 0.65f;
			_colors[i] = c;
		}
	}
}
