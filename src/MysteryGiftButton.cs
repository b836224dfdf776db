/*
 * Shows a button carrying the level of the next mystery gift, or hides it when there is none, and
 * hides a set of objects while another full-screen window is open. If Brain is not yet loaded with
 * XP data at enable, Update polls until it is and only then subscribes and refreshes. OnDisable
 * removes every handler.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MysteryGiftButton : MonoBehaviour
{
	public TextMeshProUGUI _lvlText;
	public GameObject _root;
	public GameObject[] _disableOnFswOpen;


	bool _startWaitForLoad = false;
	

	void OnEnable()
	{
		_startWaitForLoad = false;

		FullScreenWindow._onOtherWindowOpening += OnFswOpening;
		FullScreenWindow._onOtherWindowClosing += OnFswClosing;

		if(!Brain._loaded || Brain.instance._xp == null)
		{
			_startWaitForLoad = true;
		}
		else
		{
			MysteryGiftModel._onMysteryGiftChanged += OnMysteryGiftChanged;
			OnMysteryGiftChanged(MysteryGiftModel._nextGift);
		}
	}

	void Update()
	{
		if(_startWaitForLoad)
		{
			if(Brain._loaded && Brain.instance._xp != null)
			{
				MysteryGiftModel._onMysteryGiftChanged += OnMysteryGiftChanged;
				OnMysteryGiftChanged(MysteryGiftModel._nextGift);

				_startWaitForLoad = false;
			}
		}
	}

	void OnMysteryGiftChanged(MysteryGiftModel.MysteryGiftLevel mysteryGiftLevel)
	{
		// The model reports "no next gift" as a default level of zero, so zero or below hides the
		// root.
		if((int)mysteryGiftLevel.lvl > 0)
		{
			_root.SetActive(true);
			_lvlText.text = mysteryGiftLevel.lvl.ToString();
		}
		else
		{
			_root.SetActive(false);
		}
	}

	void OnDisable()
	{
		FullScreenWindow._onOtherWindowOpening -= OnFswOpening;
		FullScreenWindow._onOtherWindowClosing -= OnFswClosing;		

		MysteryGiftModel._onMysteryGiftChanged -= OnMysteryGiftChanged;
	}

	void OnFswClosing()
	{
		for(int i = 0, n = _disableOnFswOpen.Length; i < n; i++)
		{
			_disableOnFswOpen[i].SetActive(true);
		}
	}

	void OnFswOpening(iWindow window)
	{
		for(int i = 0, n = _disableOnFswOpen.Length; i < n; i++)
		{
			_disableOnFswOpen[i].SetActive(false);
		}
	}

	public void OnClick()
	{
		UiManager.instance.MysteryGiftButtonPressed();
	}
}
