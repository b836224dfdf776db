/*
 * Runs an event's promo screen and its island maps. OnBeforeShow reads the event end time, makes
 * sure quests are assigned, and works out from the player's level which map they are on. It then
 * either reopens the last map or shows the promo with its island animations, and a coroutine
 * refreshes the countdown every second, exiting once time runs out with no reward pending. The map
 * calls back through ToggleMapAnimatingStatus, LeaveThroughMachine and
 * ShowPromoAndPlayNewIslandAnimation, and the _animating and _mapAnimating flags block hiding
 * while either animation plays. Hiding ends the quests unless a slot machine is being entered, and
 * destroying unloads the event assets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ZENLANIX;
using UnityEngine;
using UnityEngine.UI;

public class TimedEventQuestEnterPromo : WindowV2
{
    /// <summary>
    /// Key of the lobby loading block that OnAfterHide shows and that is released once OnDestroy's
    /// asset unload finishes.
    /// </summary>
    const string LOAD_BLOCK = "TimedEventQuestEnterPromo";
    [Header("Animation Config")]
    public SkeletonAnimation _wholeScreenAnim;
    public string _shownIdle;
    public string _showAnim;
    public string _gemIdle;
    public string _showGem;
    public string _hidden;
    public float _gemShowTime;
    public float _islandShowTime;
    public float _textFadeTime;

    /// <summary>
    /// Set once the countdown reaches zero; the map reads it to stop advancing after a reward is
    /// collected.
    /// </summary>
    public bool EventOver {
        get;
        private set;
    }

    [Header("UI")]
    public MapInfo[]            _maps;
    public ThemeSprite[]        _spritesForEvent;

    public TimedEventQuestMapNode               _nodePrefab;
    public TimedEventQuestTreasureNode[]        _treasurePrefabs;
    public TimedEventQuestTreasureNode          _lastTreasurePrefab;

    public TextBoxProxy[]       _mapNameTexts;
    public Sprite[]             _mapNameImageAssets;

    public GameObject           _promoRoot;
    public GameObject           _mapRoot;
    public TextBoxProxy         _mapNameText;
    public Image                _mapNameImage;
    public CanvasGroup          _enterButtonCanvasGroup;
    public CanvasGroup          _closeButtonCanvasGroup;

    public TextBoxProxy _mainPromoTimer;
    public TextBoxProxy _mainPromoTimerNumber;
    public TextBoxProxy _mapTimer;

    public CanvasGroup          _incompleteObjects;
    public CanvasGroup          _completeObjects;

    public TimedEventQuestAssets _genericAssets;
    public string               _mapNamePrefix;
    public string               _eventId;
    
    [Header("Sounds")]
    public FCMusicClip _backgroundMusic;
    /// <summary>
    /// Index of the player's current map; it equals _maps.Length once every map's levels have been
    /// passed.
    /// </summary>
    int                         _mapIndex;
    bool                        _animating;
    bool                        _mapAnimating;

    /// <summary>
    /// These are static so they outlive the window: setting _showMapImmediately before opening
    /// reopens the map that ShowMap last showed.
    /// </summary>
    public static bool          _showMapImmediately;
    static int                  _lastMapIndex;

    DateTime                    _eventEndTime;

    /// <summary>
    /// SetTimerText writes to these. They point at the promo's number and units texts, or, with
    /// _timerNumberText null, at the map's single timer text.
    /// </summary>
    TextBoxProxy                _timerText;
    TextBoxProxy                _timerNumberText;
    bool                        _showTrophyCards;
    /// <summary>
    /// Set by LeaveThroughMachine so that OnAfterHide keeps the quests running and skips the lobby
    /// loading block.
    /// </summary>
    bool                        _leavingThroughMachine;

    protected override void OnBeforeShow()
    {
        base.OnBeforeShow();

        _eventEndTime = TimedEventQuestsManager.instance.GetEventEndDate(_eventId);

        PromoManager.ToggleNoPromos( true );
        MusicController.instance.Play( _backgroundMusic );
        if( TimedEventQuestsManager.instance == null )
        {
            QuestManager.instance.gameObject.AddComponent<TimedEventQuestsManager>();
        }

        // Quests are assigned only when none are in progress, so reopening the promo keeps the
        // current level's quests.
        if( !TimedEventQuestsManager.instance.QuestsInProgress )
            TimedEventQuestsManager.instance.SetQuestsForLevel( _eventId );

        // This must run before ShowMap, which returns early when _mapIndex equals _maps.Length.
        GetPlayerMapPosition();

        if( _showMapImmediately )
        {
            ShowMap( _lastMapIndex );
            // Cleared so that only the next opening skips the promo.
            _showMapImmediately = false;
        }
        else
        {
            _promoRoot.SetActive( true );
            _mapRoot.SetActive( false );
            SetUpIslandAnimations();
            _timerText = _mainPromoTimer;
            _timerNumberText = _mainPromoTimerNumber;
        }
        UiManager.instance.HideBackToLobbyLoading("TimedEventQuests: loading promo");
        // The first tick runs at once, then every second for as long as the coroutine lives on
        // this object.
        StartCoroutine( TimerCor() );
        UiManager.instance.SetBlackLayerOrder("Minigame", 15);

    }

    IEnumerator TimerCor()
    {
        while( true )
        {
            SetTimerText();
            yield return new WaitForSeconds( 1 );
        }
    }

    void SetTimerText()
    {
        // This is negative once the end time has passed; it is clamped to zero below so the
        // display never counts upward.
        TimeSpan remainingTime = _eventEndTime - ServerTimeManager.instance.GetServerTimeUtcNow();
        if( remainingTime <= TimeSpan.Zero )
        {
            remainingTime = TimeSpan.Zero;
            EventOver = true;
            // While a reward is still waiting, the window stays open so it can be claimed.
            // Otherwise any open quest dialog is closed without its callback, and the promo exits
            // without trophy cards.
            if( TimedEventQuestsManager.instance.Reward == null )
            {
                // Force close the quest complete dialog if it is open.
                if ( TimedEventQuestDialog.instance != null )
                {
                    TimedEventQuestDialog.instance.ForceClose();
                }
                Exit(false);
            }
        }

        // On the promo the number and units go to separate texts; on the map _timerNumberText is
        // null and one text takes the whole string.
        if( _timerNumberText != null )
        {
            string number = "";
            string units = "";
            HelperMethods.GetTimerText( remainingTime, out number, out units );
            _timerNumberText.text = number;
            _timerText.text = units + " left";
        }
        else
        {
            _timerText.text = HelperMethods.GetTimerText( remainingTime ) + " left";
        }
    }

    /// <summary>
    /// showingNewIslandAnim uses the previous index because _mapIndex has already moved to the
    /// newly unlocked island. With a whole-screen animation only that island's idle plays.
    /// Otherwise passed islands show the gem idle, the current one its shown idle and later ones
    /// the hidden state; for three maps and mapIndex 1 that gives gem, shown, hidden.
    /// </summary>
    void SetUpIslandAnimations( bool showingNewIslandAnim = false )
    {
        int mapIndex = showingNewIslandAnim ? _mapIndex - 1 : _mapIndex;
        if( _wholeScreenAnim != null )
        {
            // Once every map is finished, the whole-screen animation is left unchanged.
            if( mapIndex >= _maps.Length )
                return;

            _wholeScreenAnim.state.SetAnimation( 0, _maps[mapIndex]._islandAnimationPrefix + _shownIdle, true );
        }
        else
        {
            for( int i = 0, iMax = _maps.Length; i < iMax; ++i )
            {
                string animState = string.Empty;
                if( i < mapIndex )
                {
                    animState = _gemIdle;
                }
                else if( i == mapIndex )
                {
                    animState = _shownIdle;
                }
                else
                {
                    animState = _hidden;
                }

                if( _maps[i]._islandAnimation != null && _maps[i]._islandAnimation.state != null )
                {
                    _maps[i]._islandAnimation.state.SetAnimation( 0, _maps[i]._islandAnimationPrefix + animState, true );
                }
            }
        }

    }

    /// <summary>
    /// Plays the unlock sequence after a map is finished. It waits until this is the only open
    /// window, hides both buttons and plays the gem on the finished island. It then reveals the
    /// next island and fades the enter button in, or, with no island left, swaps the incomplete
    /// texts for the complete ones. _animating blocks ShowMap, Exit and hiding for the whole
    /// sequence.
    /// </summary>
    IEnumerator NewIslandAnimation()
    {
        _animating = true;
        // Reward and map-complete popups must close first, so the sequence starts only once this
        // window is alone.
        while( WindowManager.instance._currentWindows.Count > 1 )
            yield return null;
        _closeButtonCanvasGroup.alpha = 0;
        _enterButtonCanvasGroup.alpha = 0;
        yield return new WaitForSeconds(.5f);

        if( _wholeScreenAnim == null )
        {
            // _mapIndex - 1 is the island just finished.
            if( _maps[_mapIndex - 1]._islandAnimation != null && _maps[_mapIndex - 1]._islandAnimation.state != null )
            {
                _maps[_mapIndex - 1]._islandAnimation.state.SetAnimation( 0, _maps[_mapIndex - 1]._islandAnimationPrefix + _showGem, false );
            }
            yield return new WaitForSeconds( _gemShowTime );
        }

        if( _mapIndex < _maps.Length )
        {
            if( _wholeScreenAnim != null )
            {
                _wholeScreenAnim.state.SetAnimation( 0, _maps[_mapIndex]._islandAnimationPrefix + _showAnim, false );
                _wholeScreenAnim.state.AddAnimation( 0, _maps[_mapIndex]._islandAnimationPrefix + _shownIdle, true, 0f );

            }
            else if( _maps[_mapIndex]._islandAnimation != null && _maps[_mapIndex]._islandAnimation.state != null )
            {
                _maps[_mapIndex]._islandAnimation.state.SetAnimation( 0, _maps[_mapIndex]._islandAnimationPrefix + _showAnim, false );
                if( _maps[_mapIndex]._islandShowEffectObject != null )
                    _maps[_mapIndex]._islandShowEffectObject.SetActive( true );
            }

            yield return new WaitForSeconds( _islandShowTime );

            _enterButtonCanvasGroup.DOFade( 1, .3f );
        }
        else
        {
            _incompleteObjects.DOFade( 0, _textFadeTime ).OnComplete(() => {
                _incompleteObjects.gameObject.SetActive( true );
            });
            if( _mapNameTexts != null )
            {
                int count = _mapNameTexts.Length;
                for( int i=0; i<count; i++ )
                {
                    _mapNameTexts[i].DOFade( 0, _textFadeTime );
                }
            }
            yield return new WaitForSeconds( _textFadeTime );
            _completeObjects.gameObject.SetActive( true );
            // From() tweens from alpha 0 back to the current alpha, which fades the complete
            // objects in.
            _completeObjects.DOFade( 0, _textFadeTime ).From();
        }
        _closeButtonCanvasGroup.DOFade( 1, .3f );
        _animating = false;
    }

    /// <summary>
    /// Picks the first map whose _maxNodeIndex is at or above the player's level. With maxima 9 and
    /// 19, level 12 lands on map 1. Level 20 is past all maps, so _mapIndex becomes _maps.Length
    /// and, unless forAnimation is set, the complete objects replace the incomplete ones and the
    /// map names.
    /// </summary>
    void GetPlayerMapPosition( bool forAnimation = false )
    {
        int level = TimedEventQuestsManager.instance.GetLevelInEvent(_eventId);
        int levelCopy = level;
        int mapCount = _maps.Length;
        for( int i=0; i<mapCount; i++ )
        {
            if( level <= _maps[i]._maxNodeIndex )
            {
                _mapIndex = i;
                return;
            }
            else
            {
                levelCopy = levelCopy - (_maps[i]._maxNodeIndex + 1);
            }
        }
        _mapIndex = mapCount;
        // For the new-island animation this swap is left to NewIslandAnimation, which fades it in.
        if( !forAnimation )
        {
            _completeObjects.gameObject.SetActive( true );
            _incompleteObjects.gameObject.SetActive( false );
            if( _mapNameTexts != null )
            {
                int count = _mapNameTexts.Length;
                for( int i=0; i<count; i++ )
                {
                    _mapNameTexts[i].gameObject.SetActive( false );
                }
            }
        }
    }

    /// <summary>
    /// Opens one map, by default the player's current one; -1 means no override. A map builds its
    /// nodes only on its first showing, starting one past the previous map's _maxNodeIndex, so map
    /// 1 starts at level 10 when map 0 ends at 9. When the current quests are complete, the map
    /// plays its reward animation.
    /// </summary>
    public void ShowMap(int overrideIndex = -1)
    {
        // Blocked during the island animation and once every map is finished.
        if( _animating || _mapIndex == _maps.Length )
            return;

        _promoRoot.SetActive( false );
        _mapRoot.SetActive( true );
        int index = overrideIndex != -1 ? overrideIndex : _mapIndex;
        int indexStart = 0;
        if( index > 0 )
        {
            indexStart = _maps[index-1]._maxNodeIndex + 1;
        }
        if( !_maps[index]._map.Initialized )
        {
            _maps[index]._map.Init( indexStart, this, index );
        }

        if( _mapNameText != null )
            _mapNameText.text = _mapNamePrefix + " " + (index + 1);

        _maps[index]._map.gameObject.SetActive( true );
        if( _mapNameImage != null )
            _mapNameImage.sprite = _mapNameImageAssets[index];

        if( TimedEventQuestsManager.instance.AreCurrentQuestsComplete() )
        {
            StartCoroutine( _maps[index]._map.ShowRewardAnimCor() );
        }

        // Stored statically so that _showMapImmediately can reopen this map later.
        _lastMapIndex = index;
        _timerText = _mapTimer;
        _timerNumberText = null;
        SetTimerText();
    }

    /// <summary>
    /// The map sets this around its tweens and reward flow; while it is true, BackButton, Exit and
    /// hiding do nothing.
    /// </summary>
    public void ToggleMapAnimatingStatus( bool status )
    {
        _mapAnimating = status;
    }

    public void BackButton()
    {
        if( _mapAnimating )
            return;

        // Returns from a map to the promo, resetting the island animations and the two-part timer.
        _promoRoot.SetActive( true );
        _mapRoot.SetActive( false );
        SetUpIslandAnimations();
        _timerText = _mainPromoTimer;
        _timerNumberText = _mainPromoTimerNumber;
        SetTimerText();
    }

    public void Exit(bool showTrophyCard)
    {
        // The flag is stored before the animation check, so a blocked exit still decides whether
        // cards are shown if the window is destroyed later.
        _showTrophyCards = showTrophyCard;
        if (_animating || _mapAnimating)
            return;

        TryHide(false);
    }
    static Action dmo;
    public void LeaveThroughMachine()
    {
        // Hides the promo while a slot machine opens, so OnAfterHide leaves the quests and the
        // loading screen alone.
        _leavingThroughMachine = true;
        TryHide(false);
    }

    protected override bool CanHide()
    {
        return !_animating && !_mapAnimating;
    }

    [Serializable]
    public class ThemeSprite
    {
        public string _themeId;
        public Sprite _image;
        public Sprite _lockedImage;
    }
    [Serializable]
    public class MapInfo
    {
        /// <summary>
        /// An absolute event level, not a count of nodes within the map.
        /// </summary>
        public int _maxNodeIndex;
        public TimedEventQuestMap _map;
        public SkeletonAnimation _islandAnimation;
        public GameObject _islandShowEffectObject;
        public string _islandAnimationPrefix;
    }

    /// <summary>
    /// Called by the map after the reward on its last node. It hides the last shown map and returns
    /// to the promo. It recomputes _mapIndex with forAnimation so the complete objects are left for
    /// NewIslandAnimation to fade in, and it first shows the finished island in its shown state.
    /// </summary>
    public void ShowPromoAndPlayNewIslandAnimation()
    {
        _maps[_lastMapIndex]._map.gameObject.SetActive( false );
        _promoRoot.SetActive( true );
        _mapRoot.SetActive( false );
        _timerText = _mainPromoTimer;
        _timerNumberText = _mainPromoTimerNumber;
        GetPlayerMapPosition( true );
        SetUpIslandAnimations(true);
        StartCoroutine( NewIslandAnimation() );
    }

    protected override void OnAfterHide()
    {
        base.OnAfterHide();
        if ( !_leavingThroughMachine )
        {
            TimedEventQuestsManager.instance.EndQuests();
            UiManager.instance.ShowBackToLobbyLoading( LOAD_BLOCK );
        }
        UiManager.instance.PlayFirstMusic();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UiManager.instance.RestoreBlackLayerOrder();
        // The loading block from OnAfterHide is released only after the event assets finish
        // unloading.
        TimedEventQuestsManager.instance.UnloadEventAssets( _eventId, delegate ()
        {
            UiManager.instance.HideBackToLobbyLoading( LOAD_BLOCK );
        });
        // Trophy cards are queued only when Exit asked for them.
        if( _showTrophyCards )
        {
            UiManager.instance.ShowCollectableCardWindow( BusyBehaviour.Queue );
        }

    }

    public override bool CanCloseForCloudSync()
    {
		return true;
    }
}
