/*
 * Swaps between the animated and static gift icons as FreeGiftManager's list fills or empties,
 * through events subscribed in Start, and opens the gift-box window on click.
 */
using UnityEngine;

public class DailyGiftBoxButton : MonoBehaviour
{
	public Transform _giftStatic, _giftAnim ;
	private Transform _displayButton ;
	
	// Use this for initialization
	void Start ()
	{
		_displayButton = transform ;
		
		FreeGiftManager.instance._onFreeGiftsListUpdated += OnGiftListUpdated ;
		FreeGiftManager.instance._onFreeGiftRemoved += OnGiftRemoved ;
	}
	
	public void ClickGiftBoxButton()
	{
		// Clicks during a UI state transition are ignored and play no sound.
		if( !UiManager.instance._inStateTransition )
		{
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
			UiManager.instance.ShowGiftBoxWindow();
		}
	}

	private void OnGiftListUpdated()
	{
		// Only switches to the animated icon; OnGiftRemoved switches back once the list is null or
		// empty.
		if( FreeGiftManager.instance._freeGifts != null &&
		    FreeGiftManager.instance._freeGifts.Count > 0 )
		{
			_giftAnim.gameObject.SetActive( true ) ;
			_giftStatic.gameObject.SetActive( false ) ;
		}
	}

	private void OnGiftRemoved( string guid )
	{
		if( FreeGiftManager.instance._freeGifts == null ||
		    FreeGiftManager.instance._freeGifts.Count == 0 )
		{
			_giftAnim.gameObject.SetActive( false ) ;
			_giftStatic.gameObject.SetActive( true ) ;
		}
	}
}
