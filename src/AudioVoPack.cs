/*
 * Holds the inspector-assigned voice-over clips for a slot theme and hands out random exclamations
 * from them. GetRandomExclamation builds its exclamation pool the first time it is called, caches
 * it in _randomExclamations, and then draws one entry uniformly at random on each call. The other
 * clip fields are only stored here and carry no logic of their own.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioVoPack : MonoBehaviour
{
	public FCSoundClip _lights_VO_bonus;
	public FCSoundClip _lights_VO_onemore;
	public FCSoundClip _lights_VO_chance;
	public FCSoundClip _lights_VO_doublewildchance;
	public FCSoundClip _lights_VO_1_Bonus;
	public FCSoundClip _lights_VO_2_Bonus;
	public FCSoundClip _lights_VO_3_Bonus;
	public FCSoundClip _lights_VO_4_Bonus;
	public FCSoundClip _lights_VO_5_Bonus;
	public FCSoundClip _lights_VO_6_Bonus;
	public FCSoundClip _lights_VO_7_Bonus;
	public FCSoundClip _lights_VO_8_Bonus;
    public FCSoundClip _lights_VO_9_Bonus;
    public FCSoundClip _lights_VO_10_Bonus;
    public FCSoundClip _lights_VO_Retrigger;
	public FCSoundClip _lights_VO_twomore;
	public FCSoundClip _lights_VO_bonus_to_wild;
	public FCSoundClip _lights_VO_five_of_a_kind;
    public FCSoundClip _lights_VO_big_win;
    public FCSoundClip _lights_VO_mega_win;
    public FCSoundClip _lights_VO_epic_win;
	public FCSoundClip _lights_VO_congratulations;
	public FCSoundClip _lights_wild_chance;

	
	public FCSoundClip _bigWinVOBig;
	public FCSoundClip _bigWinVOMega;
	public FCSoundClip _bigWinVOEpic;

	public FCSoundClip _twoTimes;
	public FCSoundClip _threeTimes;
	public FCSoundClip _fiveTimes;

	public FCSoundClip _lights_VO_Amazing;
	public FCSoundClip _lights_VO_Awesome;
	public FCSoundClip _lights_VO_Crazy;
	public FCSoundClip _lights_VO_Fabulous;
	public FCSoundClip _lights_VO_GoodLuck;
	public FCSoundClip _lights_VO_ThankYou;
	public FCSoundClip _lights_VO_Wow;
	public FCSoundClip _lights_VO_YouAreAStar;
	public FCSoundClip _lights_VO_YouAreHavingFun;
	public FCSoundClip _lights_VO_YoureAWinner;
	public FCSoundClip _lights_VO_Sweet;

	[Header("Lights Bonus Game Sounds")]
	public FCSoundClip _startVO;
	public FCSoundClip[] _youWonXBonusPrizeVO;
	public FCSoundClip _bonusPrizeSelectionVO;
	public FCSoundClip[] _youWonXBonusSelectionAnd7FreeSpinsVO;
	public FCSoundClip _freeGamesStartVO;
	public FCSoundClip _levelUpVO;
	public FCSoundClip _totalBonusPrizesVO;
	public FCSoundClip[] _selectionsRemainingVO;
	public FCSoundClip _youWon7FreeGames;
	public FCSoundClip _youWon12FreeGames;
	public FCSoundClip _youWon50FreeGames;
	public FCSoundClip _selectADragon;
	public FCSoundClip _tapTheScreen;
	public FCSoundClip _youWonPachinko;
	public FCSoundClip[] _wonCredits;
	public FCSoundClip[] _extraExclamations;

	/// <summary>
	/// Built by CreateRandomExclamationsList and null until the first GetRandomExclamation call.
	/// </summary>
	private List<FCSoundClip> _randomExclamations;

	/// <summary>
	/// Six named clips can qualify, and each joins only when its AudioClip is assigned. GoodLuck,
	/// ThankYou, YouAreAStar, YouAreHavingFun and YoureAWinner are never added. Each call replaces
	/// the whole list, so a rebuild never duplicates entries.
	/// </summary>
	private void CreateRandomExclamationsList()
	{
		//Choose the ones with _audioClips that aren't null that you consider random exclamations
		_randomExclamations = new List<FCSoundClip>();
        if (_lights_VO_Amazing._audioClip != null)
        { _randomExclamations.Add(_lights_VO_Amazing); }
        if (_lights_VO_Awesome._audioClip != null)
        { _randomExclamations.Add(_lights_VO_Awesome); }
        if (_lights_VO_Crazy._audioClip != null)
        { _randomExclamations.Add(_lights_VO_Crazy); }
        if (_lights_VO_Fabulous._audioClip != null)
        { _randomExclamations.Add(_lights_VO_Fabulous); }
        if (_lights_VO_Wow._audioClip != null)
        { _randomExclamations.Add(_lights_VO_Wow); }
        if (_lights_VO_Sweet._audioClip != null)
        { _randomExclamations.Add(_lights_VO_Sweet); }

        // Extra exclamations are appended without the AudioClip check the named clips get, so an
        // entry with no audio can still be drawn.
        foreach (FCSoundClip sound in _extraExclamations)
        {
            _randomExclamations.Add(sound);
        }
    }

	public FCSoundClip GetRandomExclamation()
    {
		// An empty pool is rebuilt as well as a null one.
		if (_randomExclamations == null || _randomExclamations.Count == 0)
        {
			CreateRandomExclamationsList();
        }
		// Random.Range with int bounds excludes the maximum, so a pool of 4 gives indices 0 to 3.
		return _randomExclamations[Random.Range(0, _randomExclamations.Count)];
    }
}
