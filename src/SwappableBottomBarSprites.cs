using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The images of the machine's bottom bar that a theme may restyle.
/// </summary>
public class SwappableBottomBarSprites : MonoBehaviour
{
    public Image _middleBottomBar;
    public Image[] _sideBottomBars;
    public Image _input;
    public Image _winArea;
    public Image[] _lastWinAreaSides;
    public Image[] _winAreaSides;

    /// <summary>
    /// Puts in every sprite the set has (unset ones keep the current art) and the set's last-win
    /// effect for this screen shape.
    /// </summary>
    public void SwapSprites(BottomBarSprites sprites)
    {
        Swap(_middleBottomBar, sprites._middleBottomBarSprite);
        Swap(_sideBottomBars, sprites._sideBottomBarSprite);
        Swap(_input, sprites._inputSprite);
        Swap(_winArea, sprites._winArea);
        Swap(_lastWinAreaSides, sprites._lastWinAreaSides);
        Swap(_winAreaSides, sprites._winAreaSide);

        CoinHitAnimation vfx = Brain._widescreen ? sprites._lastWinVfx : sprites._lastWinVfxTablet;
        CreditBalance lastWin = CreditBalance.instanceLastWin;
        if (vfx != null && lastWin != null)
        {
            if (lastWin._addAnimation != null)
            {
                Destroy(lastWin._addAnimation.gameObject);
            }
            lastWin._addAnimation = Instantiate(vfx, lastWin.transform, false);
        }
    }

    static void Swap(Image image, Sprite sprite)
    {
        if (image != null && sprite != null)
        {
            image.sprite = sprite;
        }
    }

    static void Swap(Image[] images, Sprite sprite)
    {
        if (images == null)
        {
            return;
        }
        for (int i = 0; i < images.Length; i++)
        {
            Swap(images[i], sprite);
        }
    }
}
