/*
 * Wraps a payline effect's particle system and trail: Simplify turns the particles off, and Clear
 * empties the particles and collapses the trail for one frame so its history is erased.
 */
using UnityEngine;
using System.Collections;

public class PaylineFx : MonoBehaviour {

	public Transform _t { get; private set; }
	public bool _busy;

	[SerializeField]
	ParticleSystem _fx;
	[SerializeField]
	TrailRenderer _trail;

	public AnimationSettings _settings;
	public Material _lineMaterial = null;
	
	[System.Serializable]
	public class AnimationSettings {
		public Gradient _lineColors;
		public float _headAnimationTime = 0.5f;
		public float _tailAnimationTime = 0.5f;
		public float _lineWidth = 10;
	}

	void Awake() {
		_t = transform;
	}

	public void Simplify() {
		if (_fx != null) {
			_fx.gameObject.SetActive(false);
		}
	}

	public void Colorize(Color color) {
	}

	private void SetRendererMaterialColor(Material material, Color color, string prop = "_TintColor") {
		if (material == null) {
			return;
		}
		if (material.HasProperty(prop)) {
			material.SetColor(prop, color);
		}
	}

	public void Clear() {
		if (_fx != null) {
			_fx.Clear(true);
		}
		if (_trail != null) {
			Brain.instance.StartCoroutine(ClearCor());
		}
	}

	private IEnumerator ClearCor() {
		// A negative trail time for one frame drops the existing points; the saved time is
		// restored on the next frame unless the trail has been destroyed meanwhile.
		float t = _trail.time;
		_trail.time = -1;
		yield return null;
		if (_trail == null || _trail.gameObject == null) {
			yield break;
		}
		_trail.time = t;
	}
}
