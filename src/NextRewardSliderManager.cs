/*
 * Builds a level-sorted list of upcoming rewards and tracks which one is next for the player's XP
 * level. After tuning data arrives, a coroutine on Brain collects level-locked themes not tagged
 * coming soon. It adds one free-max-bet entry per distinct treasure-quest level plus one, then
 * sorts the entries and sets _nextRewardIndex. ShowReward hands the current entry to the slider
 * captured when a machine loads, then advances the index once that entry's level is reached. A
 * value of -1 means no reward remains. A theme entry's icon is downloaded in the background if
 * missing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NextRewardSliderManager : MonoBehaviour
{
    public enum RewardType
    {
        FreeMaxBet = 0,
        Pinata,
        Theme
    }
    public class NextRewardEntry
    {
        public RewardType _type;
        public int _level;
        public string _themeId; // Theme
        public int _pinataRank; // Pinata
        public NextRewardEntry( ThemeSpecificSettings theme )
        {
            _type = RewardType.Theme;
            _level = theme._unlockLevel;
            _themeId = theme._theme._id;
        }

        public NextRewardEntry( int pinataRank, int level )
        {
            _type = RewardType.Pinata;
            _level = level;
            _pinataRank = pinataRank;
        }

        public NextRewardEntry( int freeMaxBetLevel )
        {
            _type = RewardType.FreeMaxBet;
            _level = freeMaxBetLevel;
        }
    }

    public static NextRewardSliderManager instance;

    /// <summary>
    /// Sorted by ascending _level once built, and the index logic assumes this order.
    /// </summary>
    List<NextRewardEntry> _rewardEntries;

    /// <summary>
    /// Index of the first entry whose level is above the next XP level, or -1 when none remains.
    /// </summary>
    int _nextRewardIndex;
    NextRewardSlider _slider;

    void Awake()
    {
        instance = this;
        TuningDataManager.instance.AddOnGotTuningDataCallback( OnTuningDataLoaded );
        SlotMachine.instance.OnLoad += OnMachineLoad;
    }

    void OnTuningDataLoaded( TuningData data )
    {
        Brain.instance.StartCoroutine( OnTuningDataLoadedCor( data ) );
    }

    void OnMachineLoad( SlotMachineThemeConfig themeConfig )
    {
        _slider = SlotMachine.instance._uiManagerSlotMachine._nextRewardSlider;
    }

    public void ShowReward()
    {
        if( _nextRewardIndex == -1 )
            return; // all rewards have been claimed
        _slider.ShowSlider( _rewardEntries[_nextRewardIndex] );
        UpdateRewardIndex();
    }

    public void UpdateRewardIndex()
    {
        if( _nextRewardIndex == -1 )
            return; // all rewards have been claimed

        // An entry counts as reached when its level is at most xpLevel + 1, and the index moves at
        // most one step per call; e.g. at xpLevel 9 a level-10 entry is passed and the following
        // entry becomes current.
        if( _rewardEntries[_nextRewardIndex]._level <= DataPersister.instance._data.xpLevel + 1 )
        {
            // reward has been claimed, move to the next index
            _nextRewardIndex += 1;
            if( _nextRewardIndex >= _rewardEntries.Count )
            {
                _nextRewardIndex = -1;
                return;
            }
        }
        CheckForUpcomingThemeIcon();
    }

    IEnumerator OnTuningDataLoadedCor( TuningData data )
    {
        yield return null;

        _rewardEntries = new List<NextRewardEntry>();

        ThemeSpecificSettings[] themesSettings = GameSettings.instance._themeSpecificSettings;
        for( int i = 0, l = themesSettings.Length; i < l; i++ )
        {
            if( themesSettings[i].RequiresLevel() && themesSettings[i]._theme._TagType != ThemeSelectorTags.TagType.ComingSoon )
                _rewardEntries.Add( new NextRewardEntry( themesSettings[i] ) );
        }

        List<int> addedLevels = new List<int>();
        List<int> treasureQuests = QuestManager.instance._treasureQuestLevels;
        for( int i = 0, l = treasureQuests.Count; i < l; i++ )
        {
            // A quest at level N yields a free-max-bet reward at N + 1, and addedLevels keeps one
            // entry per level; e.g. quests at 4, 4 and 7 give entries at 5 and 8.
            int level = treasureQuests[i] + 1;
            if( addedLevels.Contains( level ) )
                continue;

            _rewardEntries.Add( new NextRewardEntry( level ) );
            addedLevels.Add( level );
        }

        // List.Sort is not stable, so entries sharing a level may come out in any relative order.
        _rewardEntries.Sort( SortRewards );

        CheckForNextReward();
        CheckForUpcomingThemeIcon();
    }

    void CheckForUpcomingThemeIcon()
    {
        if( _nextRewardIndex != -1 &&
            _rewardEntries[_nextRewardIndex]._type == RewardType.Theme )
        {
            string filename = TournamentDataManagerModel.IconFilenameForTheme( _rewardEntries[_nextRewardIndex]._themeId );
            if( !DownloadManager.instance.IsFileDownloaded( filename ) )
            {
                DownloadRequestCallbackGroup callbacks = new DownloadRequestCallbackGroup();
                callbacks._successCb = BackgroundDownloadSuccess;

                DownloadManager.instance.DownloadFile( filename, DownloadRequestSource.NextRewardSlider, callbacks, DownloadFlags.Texture | DownloadFlags.Background );
            }
        }
    }

    bool BackgroundDownloadSuccess( DownloadRequest request )
    {
        FC.Debug.Log( "NewRewardSliderManager.BackgroundDownloadSuccess: Finished downloading " + request._filename );
        // continue
        return true;
    }

    public void CheckForNextReward()
    {
        _nextRewardIndex = -1;
        int nextLevel = DataPersister.instance._data.xpLevel + 1;

        for( int i = 0, l = _rewardEntries.Count; i < l; i++ )
        {
            // Strictly greater than xpLevel + 1, matching UpdateRewardIndex, which treats levels
            // up to xpLevel + 1 as already reached.
            if( _rewardEntries[i]._level > nextLevel )
            {
                _nextRewardIndex = i;
                break;
            }
        }
    }

    static int SortRewards( NextRewardEntry a, NextRewardEntry b )
    {
        if( a._level > b._level )
            return 1;
        if( a._level < b._level )
            return -1;
        return 0;
    }
}
