using UnityEngine;
using DG.Tweening;

/// <summary>
/// Scales the given transform to nothing and back up.
/// </summary>
public class ScaleFSWAnimator : FullScreenWindowAnimator {
	public Transform _mainPanel; // This is an animated object, not the root of the FSW prefab (which never animates)
	public float _showTime = 0.5f;
	public float _hideTime = 0.5f;
	public Ease _ease = Ease.Linear;
	
	void Awake() {
		// The panel starts hidden so that Show grows it from zero.
		_mainPanel.localScale = Vector3.zero;
	}
	
	public override YieldInstruction Show(object sender, System.Action cb = null) {
		return DoAnimate(Vector3.one, _showTime, cb);
	}

	public override YieldInstruction Hide(object sender, System.Action cb = null) {
		return DoAnimate(Vector3.zero, _hideTime, cb);
	}

	YieldInstruction DoAnimate(Vector3 scale, float time, System.Action cb) {
		// With no panel there is nothing to wait on. In that case cb is never invoked.
		if(_mainPanel == null) { return null; }

		var tween = _mainPanel.DOScale(scale, time).SetEase(_ease).OnComplete(()=> {
			if(cb != null) { cb(); }
		});

		if(tween != null) { return tween.WaitForCompletion(); }
		return null;
	}
}
