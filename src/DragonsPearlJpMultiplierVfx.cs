using DG.Tweening;
using UnityEngine;

/// <summary>
/// The multiplier of a jackpot symbol flying off it: Init takes the symbol's multiplier art and
/// place, PlayStartAnim lifts it off and PlayEndAnim brings it back down onto the symbol, where it
/// disappears. Both give how long they take.
/// </summary>
public class DragonsPearlJpMultiplierVfx : MonoBehaviour
{
	public SpriteRenderer _multiplierRenderer;
	public Vector3 _liftOffset = new Vector3(0f, 80f, -10f);
	public float _startTime = 0.6f;
	public float _endTime = 0.5f;

	private Vector3 _symbolPosition;

	public void Init(DragonsPearlJackpotSymbol jpSymbol)
	{
		_symbolPosition = jpSymbol.transform.position;
		transform.position = _symbolPosition;
		if (_multiplierRenderer != null)
		{
			_multiplierRenderer.sprite = jpSymbol.GetMultiplierSprite();
		}
		gameObject.SetActive(true);
	}

	public float PlayStartAnim()
	{
		transform.DOKill();
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one * 1.5f, _startTime).SetEase(Ease.OutBack);
		transform.DOMove(_symbolPosition + _liftOffset, _startTime);
		return _startTime;
	}

	public float PlayEndAnim()
	{
		transform.DOKill();
		transform.DOScale(Vector3.zero, _endTime).SetEase(Ease.InBack);
		transform.DOMove(_symbolPosition, _endTime).OnComplete(() => Destroy(gameObject));
		return _endTime;
	}
}
