/*
 * Promo tile that registers the current dice event with the manager on Init and opens the game on
 * click.
 */
using UnityEngine;

public class DiceGameLauncher : UiEventTile
{
    private void OnEnable()
    {
        if(_tile != null)
        {
            _tile.HideStatus();
        }
    }

    public override void Init(PromoInfo info, UITileNew tile)
    {
        base.Init(info, tile);

        DiceGameManager.SetupEvent(eventName, info._eventVersion, info._endDateUTC);       
    }

    public override void OnClick(UITileNew tile)
    {
        base.OnClick(tile);

        if (IsLocked())
        {
            return;
        }
        
        // The tile's own methods receive download progress and clear the status when the download
        // completes.
        DiceGameManager.ShowDiceGame(tile.DownloadStatus, tile.HideStatus);
    }
}
