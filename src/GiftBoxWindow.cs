/*
 * A window that lists the player's unclaimed free gifts as GiftBoxRow instances. Rows are
 * deduplicated by gift GUID. When shown, it publishes itself as the static instance and builds the
 * GiftBoxModel that rows use to claim gifts. While visible, it adds rows whenever the
 * FreeGiftManager list updates. When hidden, it unsubscribes from the manager, and if rows are
 * still present it arranges to reopen itself once the window queue is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GiftBoxWindow : WindowV2
{
    public static GiftBoxWindow instance;

    public RectTransform _viewContent;
    public GiftBoxRow _rowPrefab;

    public GiftBoxModel _model;

    /// <summary>
    /// Holds the GUIDs that already have a row, so repeated list updates do not create duplicate
    /// rows.
    /// </summary>
    private HashSet<string> _gifts = new HashSet<string>();

    protected override void OnBeforeShow()
    {
        instance = this;
        _model = new GiftBoxModel(Brain.instance, FreeGiftManager.instance);

        FreeGiftManager.instance._onFreeGiftsListUpdated += OnGiftListUpdated;
        FreeGiftManager.instance._onFreeGiftRemoved += OnFreeGiftRemoved;

        OnGiftListUpdated();
    }
    
    /// <summary>
    /// Only the GUID is forgotten here. Any existing row for that gift stays in the view.
    /// </summary>
    private void OnFreeGiftRemoved( string giftGuid )
    {
        if ( _gifts.Contains( giftGuid ) )
        {
            _gifts.Remove(giftGuid);
        }
    }

    private void OnGiftListUpdated()
    {
        foreach ( KeyValuePair<string, FreeGifts> gift in FreeGiftManager.instance._freeGifts )
        {
            if ( !gift.Value.claimed )
            {
                AddGift( gift.Value );
            }
        }
    }

    protected override void OnBeforeHide()
    {
        instance = null;

        FreeGiftManager.instance._onFreeGiftsListUpdated -= OnGiftListUpdated;
        FreeGiftManager.instance._onFreeGiftRemoved -= OnFreeGiftRemoved;

        // Remaining rows mean there are still gifts to collect, so the window is scheduled to
        // reopen after the other windows have closed.
        if (_viewContent.childCount > 0)
        {
            WindowManager.instance._onWindowCloseAndQueueEmpty += ShowGiftboxAgain;
        }
    }

    private void ShowGiftboxAgain()
    {
        // Unsubscribing first makes the reopen happen only once per hide.
        WindowManager.instance._onWindowCloseAndQueueEmpty -= ShowGiftboxAgain;
        UiManager.instance.ShowGiftBoxWindow();
    }

    public void AddGift( FreeGifts gift )
    {
        if ( _gifts.Contains( gift.giftGuid ) )
        {
            return;
        }

        _gifts.Add( gift.giftGuid );
        var row = Instantiate<GiftBoxRow>(_rowPrefab);
        row.SetGift(gift);
        // Passing false keeps the row's local layout values when it is placed under the scroll
        // content.
        row.transform.SetParent(_viewContent, false);
    }
}
