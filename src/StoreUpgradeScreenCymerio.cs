/*
 * Gift shop upgrade window. ShowStoreUpgrade writes the prefix plus the given value into the
 * amount label. Stay-here only hides the window, while take-a-look opens the IAP screen and then
 * hides it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//Gift shop upgrade window
public class StoreUpgradeScreenCymerio : WindowV2, IStoreUpgradeWindow
{
    #region public fields
    [Header("Window")]
    [SerializeField]
    private TextBoxProxy _amountText;
    [SerializeField]
    private string _amountTextPrefix = "BEEN INCREASED BY ";

    #endregion

    public void ShowStoreUpgrade(string prizeValue)
    {
        _amountText.text = _amountTextPrefix+prizeValue;
    }

    public void StayHereClicked()
    {
        TryHide(false);
    }

    public void TakeALookClicked()
    {
        UiManager.instance.ShowIAPScreenInternal();
        TryHide(false);
    }
}
