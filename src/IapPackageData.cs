/*
 * Describes one purchasable package: coin and gem amounts, bonus percent, price, sku, VIP points,
 * stars, cards, dice rolls, fuel and a double-XP buff. A promo combo fills it, computing base and
 * final coin amounts from the bonus, the current VIP coin multiplier and the level multiplier. A
 * chest-list constructor instead only counts chests. GrantCards turns the card entries into random
 * chests once, and equality compares prices, skus and amounts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IapPackageData : IEquatable< IapPackageData >
{
  /// <summary>
  /// Excluded from serialization, so it has to be set again on any copy built from serialized data.
  /// </summary>
  [NonSerialized]
  public PromoInfo _promoInfo;

  /// <summary>
  /// Counts each chest type and the total: [A, A, B] gives {A: 2, B: 1} and numCards 3. The other
  /// fields keep their defaults.
  /// </summary>
  public IapPackageData( List< ChestType > chestList )
  {
    _grantedCardData = new Dictionary< ChestType, int >();

    for ( int i = 0; i < chestList.Count; i++ )
    {
      ChestType type = chestList[i];

      if ( !_grantedCardData.ContainsKey( type ) )
      {
        _grantedCardData.Add( type, 0 );
      }

      ++_grantedCardData[type];
      ++numCards;
    }
  }

  public IapPackageData( PromoInfo.ComboInfo combo )
  {
    gemAmount = combo._gemAmount;
    vipPoints = combo._vipPoints;
    loyaltyStars = combo._stamps;
    percentBonus = combo._bonusPercent;
    cardData = combo._cardData;
    numCards = combo._numCards;
    _doubleXpMinutes = combo.GetBuffMinutes( PromoAction.GiftType.QuestExp );
    diceGameRolls = combo._diceGameRolls;
    fuel = combo._fuel;
    baseSku = combo._sku;
    // sku starts out with baseSku's text.
    sku = string.Empty + baseSku;
    dollarPrice = IapManager.instance.GetUsdPriceForSku( baseSku );
    _grantedCardData = new Dictionary< ChestType, int >();

    // A sku beginning with "sub" marks a subscription, which never gets the bonus multiplier.
    if ( baseSku.StartsWith( "sub" ) )
    {
      _isSubscription = true;
    }

    // A bonus percent of 50 gives a multiplier of 1.5.
    double totalMultiplier = 1 + ( percentBonus / 100.0 );

    if ( _isSubscription || combo._ignoreBonusPercent )
    {
      totalMultiplier = 1;
    }

    // For gem packages, percentBonus becomes the gem bonus and the coin amounts stay 0.
    if ( gemAmount > 0 )
    {
      percentBonus = combo._gemBonusPercent;
    }
    else
    {
      // Recovers the pre-bonus amount: 150000 coins at 50% gives 150000 / 1.5 = 100000. With a VIP
      // multiplier of 0.1 the total becomes 1.6, the final amount 160000 and percentBonus 0.6.
      baseCreditAmount = !combo._ignoreBonusPercent && percentBonus > 0 ? combo._coinAmount / totalMultiplier : combo._coinAmount;
      totalMultiplier += Brain.instance._vipManagerModel.GetCurrentCoinPackageMultiplier();
      finalCreditAmount = ( long )( Math.Round( baseCreditAmount * totalMultiplier * 1000 ) / 1000 );
      // From here percentBonus is a fraction, not a percentage.
      percentBonus = totalMultiplier - 1;
      // Taken before the level multiplier: 160000 − 150000 = 10000.
      _vipAddAmount = ( finalCreditAmount - combo._coinAmount );
      finalCreditAmount *= ( LevelTuningManager.GetCoinMultiplierForLevel() );
    }

    if ( combo._tag == PromoInfo.Tag.BestValue )
    {
      bestValueTag = true;
    }

    if ( combo._tag == PromoInfo.Tag.Hot )
    {
      hotTag = true;
    }
  }

  public double baseCreditAmount { get; private set; }
  public double finalCreditAmount { get; private set; }
  public double percentBonus { get; private set; }
  public float dollarPrice { get; private set; }
  public string sku { get; private set; }
  public string baseSku { get; private set; }
  public float vipPoints { get; private set; }
  public bool hotTag { get; private set; }
  public bool bestValueTag { get; private set; }
  public double gemAmount { get; private set; }
  public int loyaltyStars { get; private set; }
  public LoyaltyStar _loyaltyStar;
  public int numCards { get; private set; }
  public KeyValuePair< int, string >[] cardData { get; private set; }
  public bool _isSubscription { get; private set; }
  public int diceGameRolls { get; private set; }
  public int fuel { get; private set; }
  public bool _grantedCards { get; private set; }
  public Dictionary< ChestType, int > _grantedCardData { get; private set; }
  public double _doubleXpMinutes { get; private set; }
  private double _vipAddAmount;

  /// <summary>
  /// Runs at most once, and only after cardData holds entries. Each entry's key and value ask the
  /// tuning object for random chests, which are added to the player data and counted in
  /// _grantedCardData.
  /// </summary>
  public void GrantCards()
  {
    if ( _grantedCards || cardData == null || cardData.Length == 0 )
    {
      return;
    }

    for ( int i = 0; i < cardData.Length; i++ )
    {
      KeyValuePair< int, string > kvp = cardData[i];

      List< ChestType > chestTypes = HeroCollectDataCollector.instance._tuningObject.GetRandomChests( kvp.Key, kvp.Value );

      foreach ( ChestType type in chestTypes )
      {
        HeroCollectDataCollector.instance._pdObject.AddChest( type );

        if ( !_grantedCardData.ContainsKey( type ) )
        {
          _grantedCardData.Add( type, 0 );
        }

        ++_grantedCardData[type];
      }
    }

    _grantedCards = true;
  }

  public override string ToString()
  {
    return string.Format(
             "{0:N0} {1:N0} {2} {3}",
             baseCreditAmount,
             finalCreditAmount,
             sku,
             vipPoints
           );
  }

  public double FinalCoinAmount()
  {
    return finalCreditAmount;
  }

  /// <summary>
  /// Scales the base points by the current VIP multiplier and rounds: 25 × 1.2 = 30.
  /// </summary>
  public float GetFinalVIPPointsAmount()
  {
    VipManagerModel model = Brain.instance._vipManagerModel;
    return ( Mathf.Round( vipPoints * model.GetCurrentVipPointMultiplier() ) );
  }

  public double GetVipAddCoinAmount()
  {
    return _vipAddAmount;
  }

  /// <summary>
  /// Uses only fields that Equals also compares, so two equal packages always hash alike.
  /// </summary>
  public override int GetHashCode()
  {
    return
        baseCreditAmount.GetHashCode()
        ^ percentBonus.GetHashCode()
        ^ dollarPrice.GetHashCode()
        ^ ( sku == null ? 0 : sku.GetHashCode() )
        ^ ( baseSku == null ? 0 : baseSku.GetHashCode() )
        ^ vipPoints.GetHashCode();
  }

  public override bool Equals( object obj )
  {
    // Only exactly the same runtime type can be equal.
    if ( obj == null || GetType() != obj.GetType() )
    {
      return false;
    }

    IapPackageData temp = ( IapPackageData )obj;
    return Equals( temp );
  }

  public bool Equals( IapPackageData data )
  {
    if ( data == null )
    {
      return false;
    }

    // The final credit amount, gems, fuel and cards are not part of equality.
    return
        data.baseCreditAmount == baseCreditAmount
        && data.percentBonus == percentBonus
        && data.dollarPrice == dollarPrice
        && string.Equals( data.sku, sku )
        && string.Equals( data.baseSku, baseSku )
        && data.vipPoints == vipPoints
        && data.loyaltyStars == loyaltyStars
        && data.diceGameRolls == diceGameRolls;
  }
}
