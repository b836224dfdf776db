using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class TileLoadingTrigger : MonoBehaviour 
{
	public bool _addToQueue;
	public bool _onlyLoadTiles;
	public bool _setTileVisibility;
	public bool _triggerInfiniteScroll;
	public bool _active = true;
	
	
	//This function is called by loading trigger instances to update their collider width in game
	public void SetWidth(float width)
	{
		BoxCollider2D col = GetComponent<BoxCollider2D>();

		col.size = new Vector2(width, col.size.y);
	}

	private void OnTriggerEnter2D(Collider2D other)
	{		
		if (!_active)
			return;
		UITileNew tile = other.GetComponent<UITileNew>();
		
		if(tile != null)
		{
			//If there's a visibility trigger involved, set current colliding tile to be visible
			if(_setTileVisibility)
				tile.SetVisibleStatus(true);

			//If there's an infinite scrolling trigger involved
			if (_triggerInfiniteScroll)
			{
				//Array index of the current colliding infinite scrolling tile is the last
				if(tile._siblingIndex == UILobby.instance._tiles.Count - 1)
				{
					UILobby.instance.MoveFirstOrLastSiblingToOtherEnd(true);
				}
				//Array index of the current colliding infinite scrolling tile is the first
				else if(tile._siblingIndex == 0)
				{
					UILobby.instance.MoveFirstOrLastSiblingToOtherEnd(false);
				}
			}
			
			//If the incoming sibling is not a promotion, load the pictures
			if(!tile._isPromo)
			{
				//If there's art load queue involved, mark the tile for queued loading
				if(_addToQueue)
				{
					// Queued tiles load later; only direct loads are counted in
					// _initialTilesInLoadingTrigger.
					tile._addToQueue = true;
				}
				//If there's no art load queue involved, call art load directly
				else{
					tile.SetThemeTileArt();
					
					++UILobby.instance._initialTilesInLoadingTrigger;
				}
			}
		}
	}
	
	//When a tile leaves the loading or visibility trigger
	private void OnTriggerExit2D(Collider2D other)
	{
		if (!_active)
			return;
		UITileNew tile = other.GetComponent<UITileNew>();
		
		if(tile != null)
		{
			//If tile is out of visibility trigger, set the tile to be non-visible
			if(_setTileVisibility)
				tile.SetVisibleStatus(false);
			
			//If the exit is from a non promotional tile, and doesn't involved art loading (only visibility setting)
			//Clear the tiles and release art
			if(!tile._isPromo && !_onlyLoadTiles){
				tile.ClearTile(false, true);
			}
		}
	}
}
