/*
 * Fills a hero info panel for one hero id, using the shared tuning tables and the player's
 * persisted data. Ownership picks one of three layouts: unowned shows placeholders and an unlock
 * hint; owned below max level shows level, exp progress and a per-level coin reward list; owned at
 * max level hides the rewards and shows a full exp bar. Season tables are indexed by
 * CurrentSeason-1, so season 1 reads index 0.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HeroInfoWindow : WindowV2
{
    public Transform _contentsRoot;
    public TextBoxProxy _heroNameText;
    public TextBoxProxy _levelText;
    public TextBoxProxy _xpText;
    public Vector3 _posOffset;
    public TextBoxProxy _unlockText;
    public Transform _rewardsArea;
    public LevelRewardInfo[] _levelRewardInfos;
    [Serializable] public class LevelRewardInfo
    {
        public TextBoxProxy _levelText;
        public TextBoxProxy _rewardText;   
    }

    HeroCollectTuning _tuning;
    HeroCollectPersistedData _pd;

    public void Init(int heroId, HeroCollectTuning tuning, HeroCollectPersistedData pd)
    {
        _tuning = tuning;
        _pd = pd;

        // Indexed directly by heroId, so the per-hero tuning list must contain an entry at that
        // index.
        HeroTuning heroTuning = _tuning._tuningPerHero[heroId];
        
        HeroModel heroModel;
        bool heroOwned = false;
        // An unowned hero gets a zeroed placeholder model so the max-level check below still has a
        // model to inspect.
        if (_pd._ownedHeroes.TryGetValue(heroId, out heroModel)) { heroOwned = true; }
        else { heroModel = new HeroModel(heroId, 0.0f, 0); }
       
        _rewardsArea.gameObject.SetActive(heroOwned);
        _unlockText.gameObject.SetActive(!heroOwned || _tuning.IsHeroAtMaxLevel(heroModel));
        
        if (heroOwned)
        {
            _heroNameText.text = heroTuning._heroName;
            // The number of entries in the xp table for this season and rarity is the level cap; a
            // table of 5 entries shows "Level: 3/5".
            int levelTotal = _tuning._xpPerLevelForRarity[_tuning.CurrentSeason-1][heroTuning._rarity].Length;
            _levelText.text = "Level: " + heroModel._level + "/" + levelTotal;
            if (!_tuning.IsHeroAtMaxLevel(heroModel))
            {
                _rewardsArea.gameObject.SetActive(true);
                _xpText.text = "Exp: " + heroModel._exp + "/" + _tuning.GetExpForLevelForHero(heroTuning, heroModel._level);
                // Each row is labelled one-based but its reward is read with the zero-based index:
                // row i=0 reads "1 - " with the reward for index 0, formatted N0, so 12500 shows
                // as "12,500" in an English culture.
                for (int i = 0; i < levelTotal; i++)
                {
                    _levelRewardInfos[i]._levelText.text = (i+1) + " - ";
                    _levelRewardInfos[i]._rewardText.text = _tuning.GetCoinRewardForLevel(_tuning.CurrentSeason-1, heroTuning._rarity, i).ToString("N0");
                }
            }
            else
            {
                _rewardsArea.gameObject.SetActive(false);
                // At max level the requirement of level index _level-1 is shown as both numerator
                // and denominator, so the bar reads full.
                float levelExp = _tuning.GetExpForLevelForHero(heroTuning, heroModel._level-1);
                _xpText.text = "Exp: " + levelExp + "/" + levelExp;
                _unlockText.text = "Max Level Unlocked!";
            }
        }
        else
        {
            _rewardsArea.gameObject.SetActive(false);
            _heroNameText.text = "?";
            _levelText.text = "Level: 0";
            _xpText.text = "Exp: -";
            _unlockText.text = "Unlock Hero to Earn Rewards!";
        }
    }
}
