/*
 * Awake records the sprite of six bar images in a fixed order, along with the quest text's
 * material and the slider's scale. SwapSprites lays a theme's TopBarSprites over them, and
 * RestoreDefault writes the recorded values back. Images() builds the same order on every call, so
 * _defaults[i] always pairs with the same field.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The images of the top bar that a theme may restyle.
/// </summary>
public class SwappableTopBarSprites : MonoBehaviour
{
    public Image _menuButton;
    public Image _paytableButton;
    public Image _closeButton;
    public Image _questSlider;
    public Graphic _questSliderText;
    public Image _input;
    public Image _bg;

    Sprite[] _defaults;
    Material _defaultTextMaterial;
    /// <summary>
    /// Stays at one until Awake reads the slider's scale.
    /// </summary>
    Vector3 _defaultSliderScale = Vector3.one;

    void Awake()
    {
        Image[] images = Images();
        _defaults = new Sprite[images.Length];
        for (int i = 0; i < images.Length; i++)
        {
            // Images that are unassigned record null.
            _defaults[i] = images[i] != null ? images[i].sprite : null;
        }
        if (_questSliderText != null)
        {
            _defaultTextMaterial = _questSliderText.material;
        }
        if (_questSlider != null)
        {
            _defaultSliderScale = _questSlider.transform.localScale;
        }
    }

    Image[] Images()
    {
        return new Image[] { _menuButton, _paytableButton, _closeButton, _questSlider, _input, _bg };
    }

    /// <summary>
    /// Puts back the bar's own art.
    /// </summary>
    public void RestoreDefault()
    {
        // Nothing has been recorded before Awake runs.
        if (_defaults == null)
        {
            return;
        }
        Image[] images = Images();
        for (int i = 0; i < images.Length; i++)
        {
            // Images with no recorded sprite keep whatever they show now.
            if (images[i] != null && _defaults[i] != null)
            {
                images[i].sprite = _defaults[i];
            }
        }
        if (_questSliderText != null && _defaultTextMaterial != null)
        {
            _questSliderText.material = _defaultTextMaterial;
        }
        if (_questSlider != null)
        {
            _questSlider.transform.localScale = _defaultSliderScale;
        }
    }

    /// <summary>
    /// Puts in every sprite the set has (unset ones keep the current art); the quest slider is
    /// scaled by the set's modifier when it has one.
    /// </summary>
    public void SwapSprites(TopBarSprites sprites)
    {
        Swap(_menuButton, sprites._menuButton);
        Swap(_paytableButton, sprites._paytableButton);
        Swap(_closeButton, sprites._closeButton);
        Swap(_questSlider, sprites._questSlider);
        Swap(_input, sprites._input);
        Swap(_bg, sprites._bg);
        if (_questSliderText != null && sprites._questSliderTextMat != null)
        {
            _questSliderText.material = sprites._questSliderTextMat;
        }
        if (_questSlider != null && sprites._questSliderScaleMod > 0f)
        {
            // The scale is set outright rather than multiplied: a modifier of 1.2 gives (1.2, 1.2,
            // 1.2) whatever the default scale was.
            _questSlider.transform.localScale = Vector3.one * sprites._questSliderScaleMod;
        }
    }

    static void Swap(Image image, Sprite sprite)
    {
        // A null sprite leaves the image unchanged.
        if (image != null && sprite != null)
        {
            image.sprite = sprite;
        }
    }
}
