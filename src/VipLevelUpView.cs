/*
 * Listens on the VIP model for level-ups and shows the level-up window one frame later. The window
 * is given the level info that is current when it is created, not when the event fired.
 */
using UnityEngine;
using System.Collections;

public class VipLevelUpView : MonoBehaviour
{
    private VipManagerModel _model;

    private void Start()
    {
        _model = Brain.instance._vipManagerModel;
        // It subscribes in Start and unsubscribes in OnDestroy, so the model must already exist on
        // the Brain by Start.
        _model._onVipLevelUp += ShowLevelUpWindow;
    }

    private void OnDestroy()
    {
        _model._onVipLevelUp -= ShowLevelUpWindow;
    }

    private void ShowLevelUpWindow(int level)
    {
        StartCoroutine(ShowLevelUpWindowCoroutine());        
    }

    System.Collections.IEnumerator ShowLevelUpWindowCoroutine()
    {
        yield return null;
        WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.vipLevelUp, w =>
                                             {
                                                 var vipLevelUpWindow = w.GetComponent<VipLevelUpWindow>();
                                                 vipLevelUpWindow.Init(_model.GetCurrentVipLevelInfo());
                                             }, BusyBehaviour.Queue);
    }
}
