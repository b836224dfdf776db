/*
 * Shows one tuning prize. Init copies the prize's name and value into the two labels, and
 * SetPrizeSprite picks an image from _prizeSprites by index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class QuestTuningReward : MonoBehaviour
{
    public enum QuestRewardType
    {
        Coin,
        VIP,
        Fuel,
        Chest,
        Text,
    };

    public TextBoxProxy _title;
    public TextBoxProxy _value;

    public Image _img;

    /// <summary>
    /// Not serialized, so it is not stored with the object and starts at Coin, the first enum
    /// value.
    /// </summary>
    [System.NonSerialized]
    public QuestRewardType _rewardType;

    public Sprite[] _prizeSprites;

    public void Init(LevelTuningPrize prize)
    {
        _title.text = prize._prizeName;
        _value.text = prize._prizeValue;
    }

    public void SetPrizeSprite(int index)
    {
        // A missing image or an index past the array leaves the sprite unchanged.
        if(_img != null && index < _prizeSprites.Length)
        {
            _img.sprite = _prizeSprites[index];
        }
    }
}
