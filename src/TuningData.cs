using System.Collections.Generic;

/// <summary>
/// The game's tuning as the server sends it with a save response. Table values are tab-separated
/// text, one row per line, parsed by the feature that owns them.
/// </summary>
public class TuningData
{
	// server switches and versions
	public List<string> _flags = new List<string>();
	public int rng;
	public bool strictPdcv;
	public int _uf;
	public int _uo;

	// new player and rewards
	public double _sc;
	public float _fbcr;
	public float _esr;
	public double incentReviewCoinAmount;
	public int incentReviewMinLevel;
	public int rateAppVersion;

	// daily and hourly bonus; hourlyCollectTime is in seconds
	public float dailyBase;
	public float dailyReturningMultiplier;
	public float hourlyBase;
	public float hourlyReturningMultiplier;
	public int hourlyCollectTime;
	public string chl;
	public string _dailyWheelData;

	// loyalty stamps: _ls stars fill the card, which pays _lsr coins at the level's coin multiplier
	public int _ls;
	public double _lsr;

	// level tables ("level<TAB>value" rows); _xpl is the experience that completes each level
	public string _xpl;
	public string _lcm;
	public string _lsga;
	public string _linm;
	public string _lfga;

	// bets: _bal "theme<TAB>level<TAB>bet,bet,..." rows, _dbi "theme<TAB>default index" rows,
	// _sbs the small bets ("bet,bet,..."); theme "*" stands for every theme
	public string _bal;
	public string _dbi;
	public string _sbs;

	// quests and challenges
	public string _bpl;
	public string ci;
	public string _dc;
	public string _dcq;
	public int _dcul;
	public string _teq;

	// features
	public string _dgt;
	public string _dtf;
	public List<double> _pp;
	public string _masteryStarsData;
	public string _mysteryGift;
	public List<string> _piggyBankSkus;
	public string _pld;
	public string _pud;
	public string _pupd;
	public string _pvc;
	public string[] _subs;
	public string _vipRawData;
	public int tournaments;

	// cards; trophy cards: _tcc cards, _tct trophies, _tcd drop tables, _tcs settings
	public string _tcc;
	public string _tct;
	public string _tcd;
	public string _tcs;
	public string cca;
	public string cdd;
	public string cdw;
	public string cl;
	public string clu;

	// hero collect
	public string _hmht;
	public string _hmet;
	public string _hmrt;
	public string _hmcd;
	public string _hmsc;
	public string _hmlc;
	public string _hmst;
	public string _hmec;
	public string _hmsrc;
	public string _hmsrr;
	public string _hmce;
	public string _hmfc;
	public string _hmct;
	public string _hmrft;
	public string _hmwc;
	public string _hmwr;
	public string _hmwe;

	// local notification texts, base64 encoded
	public string[] localNotifs;
	public string[] localBonusChestNotifs;
	public string[] localSupplyRunNotifs;

	// store
	public string skus;

	public bool HasFlag(string flag)
	{
		return _flags != null && _flags.Contains(flag);
	}

	public double GetLoyaltyStarsAmount()
	{
		return _lsr * LevelTuningManager.GetCoinMultiplierForLevel();
	}
}
