/*
 * Sets the lobby's centered theme to the sibling index of each entering tile.
 */
using UnityEngine;

public class MiddleTileTrigger : MonoBehaviour {
	private void OnTriggerEnter2D(Collider2D other)
	{
		UITileNew tile = other.GetComponent<UITileNew>();
		
		if(tile != null){			
			UILobby.instance._currentCenteredTheme = tile._siblingIndex;
		}
	}
}
