/*
 * On start, asks the shared IAPScreenV2 instance to build gem packages for a Gems page, and coin
 * packages otherwise.
 */
using UnityEngine;

public class IAPScreenPage : MonoBehaviour
{
    public enum PageType
    {
        Coins,
        Gems
    }

    public PageType _pageType;

    void Start()
    {
        IAPScreenV2 iapScreen = IAPScreenV2.instance;
        if (_pageType == PageType.Coins)
        {
            iapScreen.CreateCoinPackages();
        }
        else
        {
            iapScreen.CreateGemPackages();
        }
    }
}
