/*
 * Holds the panel, positions and tween settings driven by MysteryGiftNotifManager, and fills in
 * the level texts.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;


public class MysteryGiftNotification : MonoBehaviour
{
	public TextMeshPro _lvlText;
	public TextMeshProUGUI _mainText;

	public RectTransform _rootPanel;
	public float         _offScreenXPos;
	[HideInInspector]
	public float         _onScreenXPos;
	public float         _onScreenTime;

	public float         _showTime;
	public Ease          _showEase;

	public float         _hideTime;
	public Ease          _hideEase;

	void Awake()
	{
		// The panel's prefab X becomes the on-screen position, so the prefab must be laid out on
		// screen. A nonzero configured slider Y moves the whole object to that height.
		_onScreenXPos = _rootPanel.anchoredPosition.x;

		if(GameSettings.instance._mysteryGiftSliderYPos != 0)
		{
			transform.position = new Vector3(transform.position.x, GameSettings.instance._mysteryGiftSliderYPos, 0.0f);
		}
	}

	public void SetLevel(int lvl)
	{
		_lvlText.text = lvl.ToString();
		_mainText.text = string.Format("EARN A <#FFFFFF>MYSTERY GIFT</color> AT LEVEL {0}!", lvl);
	}

	public void OnButtonPressed()
	{
		UiManager.instance.MysteryGiftButtonPressed();
	}
}
