/*
 * A single row in the gift box list. SetGift fills in the title, the quantity text and a
 * prize-type icon. CollectOnClick claims the gift through GiftBoxWindow.instance._model. On
 * success it applies the reward follow-ups that the row is responsible for and then destroys the
 * row. A guard flag means each row attempts collection at most once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GiftBoxRow : MonoBehaviour
{
    /// <summary>
    /// Inspector pairing of a prize type with its icon.
    /// </summary>
    [Serializable]
    private struct PrizeTypeSprite
    {
        public TreasurePrizeType _prizeType;
        public Sprite _prizeSprite;
    }

    public Image _prizeImage;
    public TextBoxProxy _title;
    public TextBoxProxy _description;

    [SerializeField]
    private PrizeTypeSprite[] _prizeSprites;    

    public FreeGifts _gift { get; private set; }

    private System.DateTime _now
    {
        get { return DateTime.UtcNow; }
    }

    private bool isCollecting;

    public void SetGift(FreeGifts gift)
    {
        _gift = gift;
        var type = (TreasurePrizeType)_gift.prizeId;

        _title.text = _gift.giftDescription;
        // The "N0" format adds the current culture's group separators and no decimals. For
        // example, 1500 becomes "1,500 " followed by the lowercased prize name.
        if (gift.quantity > 0)
        {
            _description.text = string.Format("{0:N0} {1}", gift.quantity, TreasurePrize.GetNameForPrize(type, _gift.quantity).ToLower());
        }
        else
        {
            _description.text = string.Empty;
        }
        if (_prizeImage != null)
        {
            // Every matching entry is applied, so the last match in the array wins. With no match,
            // the image keeps its current sprite.
            for (int i = 0; i < _prizeSprites.Length; ++i)
            {
                if (_prizeSprites[i]._prizeType == type)
                {
                    _prizeImage.sprite = _prizeSprites[i]._prizeSprite;
                }
            }
        }
    }

    public void CollectOnClick()
    {
        // The flag is never cleared in this class, so repeated clicks cannot claim twice. After a
        // failure, the row also stays inert.
        if (isCollecting) return;
        isCollecting = true;

        // The time is read once so that verification and the model receive the same claim
        // timestamp.
        var now = _now;

        PDCVVerify(_gift, now);

        // This depends on the gift box window being shown, because that is when the static
        // instance and its model are set.
        var result = GiftBoxWindow.instance._model.ProcessGift(_gift, now);

        if (result._success)
        {
            switch ((TreasurePrizeType) _gift.prizeId)
            {
                case TreasurePrizeType.CoinVariableAmount:
                    // The model has already credited the Brain balances. The row additionally adds
                    // coins and gems to the CreditBalance instances here.
                    CreditBalance.instanceTotalCredits.AddCredits(_gift.quantity, false, true);
                    Destroy(gameObject);
                    break;
                case TreasurePrizeType.VIPPoints:
                    Destroy(gameObject);
                    break;
                case TreasurePrizeType.Gems:
                    CreditBalance.instanceGems.AddCredits(_gift.quantity, false, false);
                    Destroy(gameObject);
                    break;
                case TreasurePrizeType.Cards:
                    // Card gifts additionally open the trophy card grant window.
                    UiManager.instance.ShowTrophyCardGrantWindow(TrophyCardGrantWindow.GrantType.Event);
                    Destroy(gameObject);
                    break;
                case TreasurePrizeType.ChestSilver:
                case TreasurePrizeType.ChestGold:
                case TreasurePrizeType.ChestPlatinum:
                case TreasurePrizeType.ChestDiamond:
                case TreasurePrizeType.Fuel:
                    Destroy(gameObject);
                    break;
                default:
                    // Every success path, including an unexpected type, destroys the row.
                    FC.Debug.LogError("Not supported gift type: " + _gift.prizeId);
                    Destroy(gameObject);
                    break;
            }
        }
        else
        {
            FC.Debug.LogError("Error Collecting Gift: " + result._errorMsg);
        }
    }

    private void PDCVVerify( FreeGifts gift, System.DateTime claimTime )
    {
    }
}
