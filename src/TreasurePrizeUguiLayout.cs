/*
 * Fills a UI slot with a prize's icon and formatted amount, taking the sprite from a serialized
 * table that maps types to sprites.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TreasurePrizeUguiLayout : MonoBehaviour
{
    [Serializable]
    public class TreasurePrizeSprites
    {
        public TreasurePrizeType _type;
        public Sprite _sprite;
    }

    public TreasurePrizeSprites[] _prizeSprites;
    public TextMeshProUGUI _prizeAmount;
    public Image _prizeImage;

    #region Public methods

    /// <summary>
    /// Linear search that returns the first matching entry's sprite, or null when no entry has the
    /// type.
    /// </summary>
    public Sprite GetPrizeSprite(TreasurePrizeType type)
    {
        for (var i = 0; i < _prizeSprites.Length; i++)
        {
            var prizesSprite = _prizeSprites[i];
            if (prizesSprite._type == type) return prizesSprite._sprite;
        }

        return null;
    }

    public void Init(TreasurePrizeType type, double amount)
    {
        // N0 rounds to a whole number with group separators, so 2500 shows as 2,500.
        _prizeAmount.text = amount.ToString("N0");
        // An unmatched type leaves the image with a null sprite.
        _prizeImage.sprite = GetPrizeSprite(type);
    }

    #endregion
}
