/*
 * When the flag is set in the inspector, turns off the coin add animation on the last-win balance
 * display while this object exists and turns it back on when it is destroyed.
 */
using UnityEngine;

public class GoldenAxeInit : MonoBehaviour
{
    #region Inspector Variables
    [SerializeField] private bool _disableCoinAddAnimationForLastWin;
    #endregion
    
    #region Methods

    private void Start()
    {
        if (_disableCoinAddAnimationForLastWin && CreditBalance.instanceLastWin != null)
        {
            CreditBalance.instanceLastWin._useAddAnimation = false;
        }
    }

    private void OnDestroy()
    {
        if (_disableCoinAddAnimationForLastWin && CreditBalance.instanceLastWin != null)
        {
            CreditBalance.instanceLastWin._useAddAnimation = true;
        }
    }

    #endregion
}
