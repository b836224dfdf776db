/*
 * Fills one purchasable package card on the store screen from an IapPackageData and forwards its
 * buy click to the screen. Init stores the screen and an optional promo. SetPackageData, or
 * RefreshData, which reapplies the stored data, writes the bonus percent, base and total coins,
 * gems, VIP points and price into the card. For each value it prefers the TextBoxProxy and falls
 * back to the plain TextMeshPro box. The tag, star and image methods only switch scene objects and
 * sprites on and off.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class IapPackage : MonoBehaviour
{
  /// <summary>
  /// Tokens inside format strings or label text that are replaced by the formatted coin or gem
  /// totals.
  /// </summary>
  const string COIN_TOTAL_REPLACE = "COIN_TOTAL";
  const string GEM_TOTAL_REPLACE = "GEM_TOTAL";

  [SerializeField] Transform _animationRoot;
  [SerializeField] Transform _buyButton;

  // Textboxes
  [SerializeField] TMPro.TextMeshProUGUI _baseCreditAmount;
  [SerializeField] TextBoxProxy _baseCreditAmountText;
  [SerializeField] TMPro.TextMeshProUGUI _symbol;
  [SerializeField] TMPro.TextMeshProUGUI _percentBonus;
  [SerializeField] TextBoxProxy _percentBonusText;
  [SerializeField] GameObject _percentBonusBanner;
  [SerializeField] TMPro.TextMeshProUGUI _totalCredits;
  [SerializeField] TextBoxProxy _totalCreditsText;
  [SerializeField] TMPro.TextMeshProUGUI _beforeDollarPrice;
  [SerializeField] TextBoxProxy _beforeDollarPriceText;
  [SerializeField] TMPro.TextMeshProUGUI _dollarPrice;
  [SerializeField] TextBoxProxy _dollarPriceText;
  [SerializeField] TMPro.TextMeshProUGUI _vipPoints;
  [SerializeField] TextBoxProxy _vipPointsText;
  [SerializeField] TMPro.TextMeshProUGUI _gemAmount;
  [SerializeField] TextBoxProxy _gemAmountText;

  [SerializeField] GameObject[] _packImage;

  public IapPackageData _data { get; set; }
  public PromoInfo _promoInfo { get; private set; }

  /// <summary>
  /// By default the format string is just the token, so the label shows only the number.
  /// </summary>
  [SerializeField] string _totalCreditsFormatString = COIN_TOTAL_REPLACE;
  [SerializeField] string _totalGemsFormatString = GEM_TOTAL_REPLACE;
  [SerializeField] List< LoyaltyStar > _loyaltyStars = new List< LoyaltyStar >();
  public Transform _t;
  public LayoutElement _layoutElement;
  public float _widthDiff;
  public float _saleMinWidth;
  public ContentSizeFitter _percentBoxContentSizeFitter;
  public float _percentTextMaxSizeSale;
  public float _totalCreditsBoxSaleWidth;
  public RectTransform _totalCreditsBox;
  public bool _colorizeVIPLevel = true;
  public bool _animateTagsOnShow;
  public RectTransform _hotTag;
  public RectTransform _bestBuyTag;
  public HighlightImage[] _highlightImages;
  public string _bonusPercentPreText;
  public RectTransform _spinnerPosition;
  IAPScreenV2 _iapScreen;
  /// <summary>
  /// Stays null until the first SetPackageData writes to the plain label. After that it holds the
  /// label's original text, token included.
  /// </summary>
  string _totalCreditsTemplate;
  string _gemAmountTemplate;

  void Awake()
  {
    _t = transform;
  }

  /// <summary>
  /// Must run before a buy click, because BuyButtonClicked calls the screen stored here.
  /// </summary>
  public void Init( IAPScreenV2 iapScreen, PromoInfo promoInfo = null )
  {
    _iapScreen = iapScreen;
    _promoInfo = promoInfo;
  }

  /// <summary>
  /// Hands this card to the screen, which chooses the package and starts the purchase.
  /// </summary>
  public void BuyButtonClicked()
  {
    _iapScreen.SelectPackageAndPurchase( this );
      AnimateBuyButton();
  }

  /// <summary>
  /// Recomputes the whole card from the stored _data, so current VIP multipliers and store prices
  /// are read again.
  /// </summary>
  public void RefreshData()
  {
    SetPackageData( _data );
  }

  public void SetPackageData( IapPackageData data, int index = 0 )
  {
    VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;
    _data = data;
    
    // Vacation settings show "X" between the amounts; all other settings show "+".
    if ( _symbol != null )
    {
      if ( GameSettings.instance._isSlotsVacation )
      {
        _symbol.text = "X";
      }
      else
      {
        _symbol.text = "+";
      }
    }

    // Stays 0 when no bonus box is wired, and the base-amount check below relies on that.
    double percentBonus = 0;

    if ( _percentBonus != null
         || _percentBonusText != null
       )
    {
      // Vacation scales the package bonus by one plus the VIP coin multiplier. Dorbetor/Cymerio
      // shows it unchanged. Elsewhere one is subtracted after scaling: bonus 50 with multiplier
      // 0.2 gives 50 × 1.2 − 1 = 59.
      if ( GameSettings.instance._isSlotsVacation )
      {
        percentBonus =
            data.percentBonus * ( 1 + vipManagerModel.GetCurrentCoinPackageMultiplier() );
      }
      else if ( GameSettings.instance._isDorbetorOrCymerio )
      {
        percentBonus =
            data.percentBonus;
      }
      else
      {
        percentBonus =
            data.percentBonus * ( 1 + vipManagerModel.GetCurrentCoinPackageMultiplier() ) - 1;
      }

      string textColor = "FFFFFF";

      if ( VipManagerView.instance != null )
      {
        textColor =
            VipManagerView.instance.GetTextColorHexForLevel( vipManagerModel.GetCurrentLevel() );
      }

      // N0 rounds to a whole number with group separators, so 59.4 shows as "+59%".
      string percent = "+" + percentBonus.ToString( "N0" ) + "%";

      if ( _percentBonusText != null )
      {
        _percentBonusText.text = percent;
      }
      else if ( _percentBonus.text != null )
      {
        _percentBonus.text = percent;
      }

      // A zero bonus hides the banner.
      if ( percentBonus == 0 && _percentBonusBanner != null )
      {
        _percentBonusBanner.SetActive( false );
      }
    }

    if ( _baseCreditAmountText != null )
    {
      // The "##,#" format turns zero into an empty string, so a package with no base amount
      // produces "".
      _baseCreditAmountText.text = data.baseCreditAmount.ToString( "##,#" );

      // The base amount is hidden when it is empty, or when there is no bonus and base equals
      // final, since it would only repeat the total.
      if ( _baseCreditAmountText.text == string.Empty
           || ( data.baseCreditAmount == data.finalCreditAmount && percentBonus == 0 )
         )
      {
        _baseCreditAmountText.gameObject.SetActive( false );
      }
    }
    else if ( _baseCreditAmount != null )
    {
      _baseCreditAmount.text = data.baseCreditAmount.ToString( "##,#" );
    }

    if ( _vipPoints != null
         || _vipPointsText != null
       )
    {
      // Vacation and Dorbetor/Cymerio show the bare number; other settings show, for example, "+30
      // VIP POINTS".
      string finalString = "+{0} VIP POINTS";

      if ( GameSettings.instance._isSlotsVacation || GameSettings.instance._isDorbetorOrCymerio )
      {
        finalString = "{0}";
      }

      string vipPointsString =
          string.Format(
            finalString,
            data.GetFinalVIPPointsAmount().ToString( "N0" )
          );

      if ( _vipPointsText != null )
      {
        _vipPointsText.text = vipPointsString;
      }
      else
      {
        _vipPoints.text = vipPointsString;
      }
    }

    double totalCoinAmount = data.FinalCoinAmount();

    if ( _totalCreditsText != null )
    {
      // With a format string of "COIN_TOTAL COINS" and a total of 160000, the result is "160,000
      // COINS", using the current culture's group separator.
      _totalCreditsText.text = _totalCreditsFormatString.Replace( COIN_TOTAL_REPLACE, totalCoinAmount.ToString( "##,#" ) );
    }
    else if ( _totalCredits != null )
    {
      // The original text is kept on the first call, so a later RefreshData still finds the token.
      if ( _totalCreditsTemplate == null )
      {
        _totalCreditsTemplate = _totalCredits.text;
      }
      _totalCredits.text = _totalCreditsTemplate.Replace( COIN_TOTAL_REPLACE, totalCoinAmount.ToString( "##,#" ) );
    }

    if ( _gemAmountText != null )
    {
      _gemAmountText.text = _totalGemsFormatString.Replace( GEM_TOTAL_REPLACE, data.gemAmount.ToString( "N0" ) );
    }
    else if ( _gemAmount != null )
    {
      if ( _gemAmountTemplate == null )
      {
        _gemAmountTemplate = _gemAmount.text;
      }
      // Gems use N0, so zero gems show as "0" here instead of the empty string the coin format
      // gives.
      _gemAmount.text = _gemAmountTemplate.Replace( GEM_TOTAL_REPLACE, data.gemAmount.ToString( "N0" ) );
    }

    // The price comes from the first source that applies: "??" when there is no sku, then the
    // price string IapManager holds for the sku, then the USD value from the data.
    if ( data == null || string.IsNullOrEmpty( data.sku ) )
    {
      if ( _dollarPriceText != null )
      {
        _dollarPriceText.text = "??";
      }
      else
      {
        _dollarPrice.text = "??";
      }
    }
    else if ( IapManager.instance != null
              && IapManager.instance._skuPrices != null
              && IapManager.instance._skuPrices.ContainsKey( data.sku )
            )
    {
      if ( _dollarPriceText != null )
      {
        _dollarPriceText.text = IapManager.instance._skuPrices[data.sku];
      }
      else
      {
        _dollarPrice.text = IapManager.instance._skuPrices[data.sku];
      }
    }
    else
    {
      if ( _dollarPriceText != null )
      {
        // The "C" format uses the current culture's currency symbol and decimals.
        _dollarPriceText.text = string.Format( "{0:C}", data.dollarPrice );
      }
      else if ( _dollarPrice != null )
      {
        _dollarPrice.text = string.Format( "{0:C}", data.dollarPrice );
      }
    }
  }

  /// <summary>
  /// Turning the tag on with _animateTagsOnShow set plays the pop-in animation, which activates it.
  /// Every other case sets its active state directly. The highlight sprites switch in both cases.
  /// </summary>
  public void ToggleHotTag( bool highlight )
  {
    if ( _hotTag != null )
    {
      if ( _animateTagsOnShow && highlight )
      {
        AnimateTag( _hotTag );
      }
      else
      {
        _hotTag.gameObject.SetActive( highlight );
      }
    }

    foreach ( HighlightImage hi in _highlightImages )
    {
      if ( highlight )
      {
        hi.Highlight();
      }
      else
      {
        hi.UnHighlight();
      }
    }
  }

  /// <summary>
  /// Works like ToggleHotTag for the best-buy tag. Both methods drive the same highlight images, so
  /// the later call decides which sprite shows.
  /// </summary>
  public void ToggleBestBuyTag( bool highlight )
  {
    if ( _bestBuyTag != null )
    {
      if ( _animateTagsOnShow && highlight )
      {
        AnimateTag( _bestBuyTag );
      }
      else
      {
        _bestBuyTag.gameObject.SetActive( highlight );
      }
    }

    foreach ( HighlightImage hi in _highlightImages )
    {
      if ( highlight )
      {
        hi.Highlight();
      }
      else
      {
        hi.UnHighlight();
      }
    }
  }

  public void SetImage( int index )
  {
    // An index past the end falls back to the last image: with three images, index 5 activates
    // element 2. No other image is deactivated here.
    _packImage[index < _packImage.Length ? index : _packImage.Length - 1].SetActive( true );
  }

  /// <summary>
  /// Zero hides every star. Any other count shows only the stars whose _count matches, so a count
  /// with no match hides them all.
  /// </summary>
  public void ShowStars( int count )
  {
    if ( count == 0 )
    {
      foreach ( LoyaltyStar c in _loyaltyStars )
      {
        c._root.SetActive( false );
      }

      return;
    }

    foreach ( LoyaltyStar c in _loyaltyStars )
    {
      if ( c._count == count )
      {
        c._root.SetActive( true );
      }
      else
      {
        c._root.SetActive( false );
      }
    }
  }

  private void AnimateTag( Transform tagT )
  {
    // From() makes the given values the starting point. The tag appears after 1.2 s at scale 2 and
    // shrinks back to its scale over 0.2 s. At 1.4 s it swings from −15° on z back to its angle
    // over 0.1 s.
    DOTween.To( () => tagT.localScale, x => tagT.localScale = x, new Vector3( 2f, 2f, 2f ), 0.2f ).From()
    .SetDelay( 1.2f ).SetEase( Ease.InOutExpo ).OnStart( () => tagT.gameObject.SetActive( true ) );
    DOTween.To( () => tagT.eulerAngles, x => tagT.eulerAngles = x, new Vector3( 0, 0, -15 ), 0.1f ).From()
    .SetDelay( 1.4f ).SetEase( Ease.InOutExpo );
  }

  private void AnimateBuyButton()
  {
    if ( !GameSettings.instance._isLights )
    {
      return;
    }

    if ( _buyButton == null )
    {
      return;
    }
  }

  /// <summary>
  /// Returns the first star whose _count matches, or the default value when none does.
  /// </summary>
  public LoyaltyStar GetStar( int count )
  {
    return _loyaltyStars.Find( s => s._count == count );
  }

  /// <summary>
  /// Pairs one Image with its normal and highlighted sprites so the tag toggles can swap between
  /// them.
  /// </summary>
  [System.Serializable]
  public struct HighlightImage
  {
    public UnityEngine.UI.Image _elementImage;
    public Sprite _normal;
    public Sprite _highlight;

    public void Highlight()
    {
      _elementImage.sprite = _highlight;
    }

    public void UnHighlight()
    {
      _elementImage.sprite = _normal;
    }
  }
}
