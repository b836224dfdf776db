/*
 * Builds and runs one island map of an event. Init creates a node and a treasure chest at each
 * position from an absolute starting level, marks the player's node and scrolls to it. Pressing
 * the current node opens the mission dialog, whose callback enters the slot machine. Once the
 * quests are complete, that node's chest gives the reward, and reward windows chain through
 * WindowManager close events until OnRewardCollected moves to the next node or hands back to the
 * promo. The promo's map-animating flag is held throughout so the promo cannot close mid-sequence.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ZENLANIX;
using UnityEngine;

public class TimedEventQuestMap : MonoBehaviour
{
    #region Initialization

    [Header("Anim Config")]
    public float    _gemAnimTime;

    public bool _useMapCompletePopUp = true;
    
    public Transform[]  _nodePositions;
    public Transform[]  _treasurePositions;
    public RectTransform _scrollRect;
    public RectTransform _background;
    public Transform _gemRoot;

    int _mapIndex;
    TimedEventQuestEnterPromo _enterPromo;
    /// <summary>
    /// True only when the player's node is the map's last node and its quests are done, so claiming
    /// that chest finishes the map.
    /// </summary>
    bool _mapComplete;
    List<TimedEventQuestMapNode>            _nodes;
    /// <summary>
    /// The player's position within this map's arrays, not the absolute level.
    /// </summary>
    int _currentPosition;
    /// <summary>
    /// The chest at the player's node. It is set only once that node's quests are done, which is
    /// when ShowRewardAnimCor uses it.
    /// </summary>
    TimedEventQuestTreasureNode _currentTreasure;

    public bool Initialized {
        get;
        private set;
    }

    public void Init( int startIndex, TimedEventQuestEnterPromo enterPromo, int mapIndex)
    {
        _enterPromo = enterPromo;
        _mapIndex = mapIndex;
        _nodes = new List<TimedEventQuestMapNode>();
        // The player's absolute event level, compared with each node's absolute index below.
        int playerPosition = TimedEventQuestsManager.instance.GetLevelInEvent( _enterPromo._eventId );
        for( int i = 0, iMax = _nodePositions.Length; i < iMax; ++i )
        {
            // With startIndex 10, the third position is level 12.
            int index = i + startIndex;
            Transform objTransform = FCUtils.InstantiateAsChild(_enterPromo._nodePrefab.transform, _nodePositions[i], true);
            TimedEventQuestMapNode nodeInfo = objTransform.GetComponent<TimedEventQuestMapNode>();

            Sprite image = null;
            Sprite lockedImage = null;
            string themeId = TimedEventQuestsManager.instance.GetThemeIdForLevel( _enterPromo._eventId, index );
            if( _enterPromo._genericAssets != null && _enterPromo._genericAssets._overrideThemeSprites )
            {
                // A theme id missing from the assets leaves both images null so the null check
                // below logs it.
                try
                {
                    TimedEventQuestAssets.ThemeSprites themeSprites = _enterPromo._genericAssets.GetThemeSprites( themeId );
                    image = themeSprites._unlockedImage;
                    lockedImage = themeSprites._lockedImage;
                }
                catch( KeyNotFoundException )
                {
                }
            }
            else
            {
                int count = _enterPromo._spritesForEvent.Length;
                // Fallback lookup: the first promo sprite entry with a matching theme id wins.
                for( int j=0; j<count; j++ )
                {
                    if( _enterPromo._spritesForEvent[j]._themeId == themeId )
                    {
                        image = _enterPromo._spritesForEvent[j]._image;
                        lockedImage = _enterPromo._spritesForEvent[j]._lockedImage;
                        break;
                    }
                }
            }
            if (image == null)
            {
                ZENLANIX.Debug.LogError("TimedEventQuestMap.OnBeforeShow: Missing sprite for theme: " + themeId);
            }

            bool isCurrent = false;
            System.Action nodePressCallback = null;

            // Only the player's node gets a press handler. Once its quests are done the node
            // itself takes no presses, and the chest takes the click instead.
            if( index == playerPosition )
            {
                nodePressCallback = SpinButtonPressed;
                // Mission is complete
                if( TimedEventQuestsManager.instance.AreCurrentQuestsComplete() )
                {
                    isCurrent = true;
                    nodePressCallback = null;
                }
                _currentPosition = i;
                // On a map with 5 positions, a finished node at i 4 marks the map complete.
                _mapComplete = isCurrent && i == _nodePositions.Length - 1;
            }
            nodeInfo.Init( index, playerPosition, image, lockedImage, themeId, nodePressCallback );
            _nodes.Add( nodeInfo );

            // Chest prefabs cycle by position: with 3 prefabs, positions 0 to 5 use prefabs 0, 1,
            // 2, 0, 1, 2.
            int j2 = i % _enterPromo._treasurePrefabs.Length;
            Transform treasurePrefab = _enterPromo._treasurePrefabs[j2].transform;

            int lastMapPlayerPos = _enterPromo._maps[_enterPromo._maps.Length - 1]._maxNodeIndex;
            if ( _enterPromo._lastTreasurePrefab != null && mapIndex == _enterPromo._maps.Length-1 && i == _treasurePositions.Length - 1 )
            {
                treasurePrefab = _enterPromo._lastTreasurePrefab.transform;
            }

            // _treasurePositions is indexed by the node loop, so it needs at least as many entries
            // as _nodePositions.
            Transform treasureTransform = FCUtils.InstantiateAsChild(treasurePrefab, _treasurePositions[i], true);
            TimedEventQuestTreasureNode treasureNodeInfo = treasureTransform.GetComponent<TimedEventQuestTreasureNode>();

            TimedEventQuestsManager.TimedEventQuestMissionReward reward = TimedEventQuestsManager.instance.GetRewardForLevel( index, _enterPromo._eventId );
            if( isCurrent )
            {
                // Chests below the player's level show as taken, and only the current chest gets a
                // click handler.
                treasureNodeInfo.Init( index < playerPosition, reward, OnChestClicked );
                _currentTreasure = treasureNodeInfo;
            }
            else
            {
                treasureNodeInfo.Init( index < playerPosition, reward );
            }            

        }
        // Set initial scroll position
        Initialized = true;
        // When the player is on another map, _currentPosition keeps its default 0, so the view
        // opens at the first node.
        JumpToEvent( _nodePositions[ _currentPosition >= 0 ? _currentPosition : _nodePositions.Length - 1 ].position );
    }

    #endregion

    #region Reward Animation

    /// <summary>
    /// Plays the finished node's completion, then scrolls to its chest over half a second and opens
    /// it. The map-animating flag stays set from the start until the chest opens.
    /// </summary>
    public IEnumerator ShowRewardAnimCor()
    {
        _enterPromo.ToggleMapAnimatingStatus( true );
        yield return new WaitForSeconds( .5f );
        _nodes[ _currentPosition].ShowCompleteAnimation();
        yield return new WaitForSeconds( .5f );
        JumpToEvent( _currentTreasure.transform.position, .5f, 0f, delegate()
        {
            _currentTreasure.ShowOpenAnimation();
            _enterPromo.ToggleMapAnimatingStatus( false );
        });
    }

    #endregion

    #region Node Buttons

    /// <summary>
    /// Advances one position after a reward, scrolls there, makes that node pressable and clears
    /// the flag set in OnChestClicked. It is reached only when the map is not complete, so the next
    /// position exists.
    /// </summary>
    void MoveToNextNode()
    {
        _currentPosition++;
        JumpToEvent( _nodePositions[ _currentPosition ].position, 0.5f, 0f, delegate()
        {
            _nodes[ _currentPosition].SetActive( SpinButtonPressed );
            _enterPromo.ToggleMapAnimatingStatus( false );
        });
    }
    void OnChestClicked()
    {
        if( TimedEventQuestsManager.instance.Reward != null )
        {
            // The reward is kept in a local before GiveRewardAndIncreaseLevel runs and is then
            // passed on to the reward windows.
            TimedEventQuestsManager.TimedEventQuestMissionReward reward = TimedEventQuestsManager.instance.Reward;

            TimedEventQuestsManager.instance.GiveRewardAndIncreaseLevel();
            _enterPromo.ToggleMapAnimatingStatus( true );

            // On the map's last node the view scrolls to the gem and, if enabled, the map-complete
            // popup shows first; the reward windows follow when it hides.
            if( _mapComplete )
            {
                if( _gemRoot != null )
                    JumpToEvent( _gemRoot.position, .2f );
                if( _useMapCompletePopUp )
                {
                    TimedEventQuestsManager.instance.ShowMapCompletePopup( _enterPromo._eventId, delegate ( WindowV2 v2 )
                    {
                        v2.GetComponent<TimedEventQuestMapComplete>().Init( _mapIndex, this );
                        v2.AddOnHideCallback( delegate ( WindowV2 windowV2 )
                        {
                            GiveRewards( reward );
                        });
                    }, true );
                }
                else
                {
                    GiveRewards( reward );
                }
                
            }
            else
            {
                GiveRewards( reward );
            }
        }
    }

    /// <summary>
    /// Shows the coin and chest popup, then chains by subscribing to WindowManager's close event.
    /// With cards, the next close opens the card grant window, and the close after that reaches
    /// OnRewardCollected; without cards, the next close goes straight there. Each handler
    /// unsubscribes itself, so it runs once.
    /// </summary>
    void GiveRewards( TimedEventQuestsManager.TimedEventQuestMissionReward reward )
    {
        int count = reward.GetCardTotal();
        TimedEventQuestsManager.instance.ShowRewardPopup( _enterPromo._eventId, delegate ( WindowV2 window )
        {
            List<ChestType> chestTypeList = TimedEventQuestsManager.instance._chestsAwarded;
            IapPackageData iapData = new IapPackageData( chestTypeList );
            PostPurchaseDialog postPurchaseDialog = window.GetComponent<PostPurchaseDialog>();
            postPurchaseDialog.Set( reward._coinReward, 0, iapData, false );
            postPurchaseDialog.SetTitle( "MISSION" );
        }, true );
        // Cards are shown only when there are any and the _isDorbetor setting is on; either way
        // OnRewardCollected runs after the last window closes.
        if ( count > 0 && GameSettings.instance._isDorbetor )
        {
            WindowManager.instance._onWindowClose += ShowCardsAfterCoinReward;
        }
        else
        {
            WindowManager.instance._onWindowClose += OnRewardCollected;
        }
    }

    /// <summary>
    /// Moves the gem image under _gemRoot and tweens it to the root's origin at unit scale over
    /// _gemAnimTime; a null image does nothing.
    /// </summary>
    public void ShowMapCompleteAnimation( Transform gemImage )
    {
        if( gemImage != null )
        {
            gemImage.SetParent( _gemRoot );
            gemImage.DOScale( Vector3.one, _gemAnimTime );
            gemImage.DOLocalMove( Vector3.zero, _gemAnimTime );
        }
    }

    #endregion

    #region Leaving Map

    void ShowCardsAfterCoinReward( WindowV2 window )
    {
        UiManager.instance.ShowTrophyCardGrantWindow( TrophyCardGrantWindow.GrantType.Event, true, false, 0.0 );
        WindowManager.instance._onWindowClose -= ShowCardsAfterCoinReward;
        WindowManager.instance._onWindowClose += OnRewardCollected;
    }
    void ShowChestsAfterCoinReward( WindowV2 window )
    {
        UiManager.instance.ShowHeroChestGrantWindow( TimedEventQuestsManager.instance._chestsAwarded, BusyBehaviour.ForceShow, false, new Vector3(0,0,0), null, null );
        WindowManager.instance._onWindowClose -= ShowChestsAfterCoinReward;
        WindowManager.instance._onWindowClose += OnRewardCollected;
    }

    /// <summary>
    /// End of the reward chain. After the event has ended it only clears the flag; on a completed
    /// map it returns to the promo for the new-island animation; otherwise MoveToNextNode clears
    /// the flag once its scroll ends.
    /// </summary>
    void OnRewardCollected( WindowV2 window )
    {
        WindowManager.instance._onWindowClose -= OnRewardCollected;
        if( _enterPromo.EventOver )
            _enterPromo.ToggleMapAnimatingStatus( false );
        else if( _mapComplete )
        {
            _enterPromo.ToggleMapAnimatingStatus( false );
            _enterPromo.ShowPromoAndPlayNewIslandAnimation();
        }
        else
        {
            MoveToNextNode();
        }
    }

    #endregion

    #region Map Movement

    /// <summary>
    /// Scrolls by moving _background so nodePosition lines up with _scrollRect's centre x, clamped
    /// so the background edge never enters the view. GetWorldCorners fills bottom-left, top-left,
    /// top-right, bottom-right, so index 1 compares left edges and 2 right edges. For a node 300
    /// left of centre with the left edges 120 apart, the move is only 120.
    /// </summary>
    public void JumpToEvent(Vector3 nodePosition, float time = 0, float delay = 0, System.Action completeCb = null )
    {
        float distanceToCenter = _scrollRect.transform.position.x - nodePosition.x;

        Vector3[] backgroundCorners = new Vector3[4];
        Vector3[] scrollRectCorners = new Vector3[4];
        _background.GetWorldCorners( backgroundCorners );
        _scrollRect.GetWorldCorners(scrollRectCorners);
        int index = distanceToCenter > 0 ? 1 : 2;
        float distanceToBorder = scrollRectCorners[index].x - backgroundCorners[index].x;

        if (System.Math.Abs(distanceToCenter) > System.Math.Abs(distanceToBorder))
        {
            distanceToCenter = distanceToBorder;
        }
        // With a time set, the move tweens after the delay and calls back on completion; with zero
        // time, the move and callback happen at once.
        if ( time > 0 )
        {
            _background.DOMoveX( _background.position.x + distanceToCenter, time ).SetDelay( delay ).OnComplete( delegate ()
            {
                if( completeCb != null )
                    completeCb();
            });
        }
        else
        {
            _background.position = new Vector3(_background.position.x + distanceToCenter, _background.position.y, _background.position.z);
            if( completeCb != null )
                completeCb();
        }

    }
    #endregion

    #region Spin Related

    /// <summary>
    /// Ignored while a reward waits to be claimed. Opens the mission dialog for the next level
    /// shown 1-based, with EnterQuest as the callback it runs when closed by its button.
    /// </summary>
    void SpinButtonPressed()
    {
        if( TimedEventQuestsManager.instance.Reward != null )
            return;
        TimedEventQuestsManager.instance.ShowDialog( _enterPromo._eventId, delegate ( WindowV2 v2 )
           {
               TimedEventQuestDialog missionDialog = v2.GetComponent<TimedEventQuestDialog>();
               missionDialog.Init( TimedEventQuestsManager.instance._currentQuests, TimedEventQuestsManager.instance.GetThemeIdForCurrentLevel( _enterPromo._eventId ), TimedEventQuestsManager.instance.GetLevelInEvent( _enterPromo._eventId ) + 1, EnterQuest, false );
           },
        true );
    }

    /// <summary>
    /// Prepares the slot machine for the quests, hides the promo through LeaveThroughMachine so the
    /// quests keep running, and opens the theme's machine, holding a window block around the
    /// hand-over.
    /// </summary>
    void EnterQuest()
    {
        string themeId = TimedEventQuestsManager.instance.GetThemeIdForCurrentLevel( _enterPromo._eventId );
        TimedEventQuestsManager.instance.SetUpSlotMachineForQuests();
        WindowManager.instance.AddWindowBlock( "entering TQ from TQ map" );
        _enterPromo.LeaveThroughMachine();
        UILobby.instance.SelectTheme( themeId, true, 0f, false, false, true, null);
        WindowManager.instance.RemoveWindowBlock("TQ map closed");
    }

    #endregion
}
