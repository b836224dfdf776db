/*
 * Shows or hides a lock image. When a locked theme is clicked, it opens the VIP subscription
 * window with a tooltip that names the theme.
 */
using UnityEngine;
using UnityEngine.UI;

public class SubscriptionTag : MonoBehaviour
{
	public Image _lockImage;
	public int _vipLevelIndex;
    private bool _handlingClick;

    public void UpdateLock(bool active)
    {
        _lockImage.gameObject.SetActive(active);
    }

    public void OnLockedClick(SlotMachineLobbyConfig theme)
    {
        // Further clicks are ignored until the opened window hides and its hide callback clears
        // the flag.
        if (_handlingClick) 
        {
            return;
        }

        _handlingClick = true;
        var message = string.Format("Subscribe to unlock {0}!", theme._name);

        UiManager.instance.ShowVipSubscriptionWindow(window => 
        {
            window.ShowTooltip(_vipLevelIndex, 0f, message);  
            window.AddOnHideCallback(w =>
            {
                _handlingClick = false;
            });                  
        });
    }
}
