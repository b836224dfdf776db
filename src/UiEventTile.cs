/*
 * Drives a lobby promo tile for an event. Init reads the event name and unlock level from the
 * promo's actions and subscribes to the lobby's tag reset event. SetLockedView shows a level badge
 * and greys the card while the player's XP level is below the unlock level. Update removes the
 * tile through the lobby once server time passes the promo's end date.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UiEventTile : MonoBehaviour
{
    public string eventName;
    public Image _cardImage;

    protected PromoInfo _info;
    protected UITileNew _tile;

    protected int _unlockLevel;

    private GameObject _lockedTag;

    public virtual void Init(PromoInfo info, UITileNew tile)
    {
        FC.Debug.Log("UiEventTile.Init");
        
        _info = info;
        _tile = tile;

        var info1 = _info.GetActionOfType(PromoAction.ActionType.EventId);

        if (info1 != null && StringExtensions.IsNotEmpty(info1._data))
        {
            eventName = info1._data;
        }
        var action = _info.GetActionOfType(PromoAction.ActionType.Unlock);
        if (action != null) _unlockLevel = (int) action._amount;

        // Removing before adding keeps repeated Init calls from subscribing SetLockedView twice,
        // and OnDestroy unsubscribes it.
        UILobby.instance.OnResetTags -= SetLockedView;
        UILobby.instance.OnResetTags += SetLockedView;
        SetLockedView();
    }

    void Update()
    {
        if (_info != null && ServerTimeManager.instance.GetServerTimeUtcNow(false) > _info._endDateUTC)
        {
            UILobby.instance.DestroyPromoTile(_tile);
        }
    }

    public virtual void OnClick(UITileNew tile)
    {
    }

    /// <summary>
    /// With unlock level 5, a player at level 4 is locked and a player at level 5 is not.
    /// </summary>
    public bool IsLocked()
    {
        return _unlockLevel > (int) DataPersister.instance._data.xpLevel;
    }

    private void OnDestroy()
    {
        UILobby.instance.OnResetTags -= SetLockedView;
    }

    public void SetLockedView()
    {
        FC.Debug.Log($"UiEventTile.SetLockedView _info({_info}) _unlockLevel({_unlockLevel}) _lockedTag({_lockedTag}) _cardImage({_cardImage})");
        
        // The badge is created once and reused, so later calls only toggle it and the card tint.
        if (IsLocked() && _lockedTag == null)
        {
            _lockedTag = Instantiate(ThemeTagsArtProvider.instance._middleLocked);
            _lockedTag.transform.SetParent(_cardImage.transform.parent);
            _lockedTag.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            var texts = _lockedTag.GetComponentsInChildren<TextBoxProxy>(true);
            foreach (var text in texts)
            {
                text.text = $"LEVEL {_unlockLevel}";
            }
        }
        
        FC.Debug.Log($"UiEventTile.SetLockedView _lockedTag({_lockedTag})");

        if (_lockedTag != null)
            _lockedTag.SetActive(IsLocked());

        _cardImage.color = IsLocked() ? Color.grey : Color.white;
    }
}
