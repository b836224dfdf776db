using DG.Tweening;
using UnityEngine;

/// <summary>
/// The small quest reward popup left on screen after the reward window has gone: it fades out
/// and removes its detached root after a delay, or at once when clicked.
/// </summary>
public class QuestPopup : MonoBehaviour
{
	public static QuestPopup instance;

	public CanvasGroup _canvasGroup;
	public float _fadeTime = 0.3f;

	private bool _closing;

	void OnEnable()
	{
		instance = this;
	}

	void OnDisable()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void SetAutoDestroy(float seconds)
	{
		CancelInvoke("OnClick");
		Invoke("OnClick", seconds);
	}

	public void OnClick()
	{
		if (_closing)
		{
			return;
		}
		_closing = true;
		CancelInvoke("OnClick");
		if (instance == this)
		{
			instance = null;
		}

		GameObject root = transform.root.gameObject;
		if (_canvasGroup != null && _fadeTime > 0f)
		{
			_canvasGroup.DOFade(0f, _fadeTime).OnComplete(() => Destroy(root));
		}
		else
		{
			Destroy(root);
		}
	}
}
