/*
 * Shows one quest level's missions in a window. Init picks the theme image, switches between the
 * active and completed layouts, and creates one mission row per quest under _missionRoot. The
 * callback passed to Init runs from OnDestroy only if the window was closed through ButtonClicked
 * or was opened as complete. ForceClose hides the window without running the callback. A static
 * instance lets the promo's timer reach the open dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TimedEventQuestDialog : WindowV2
{
    [Header( "UI" )]
    public Image        _themeImage;
    public TextBoxProxy _questNumber;
    public GameObject   _completeRoot;
    public GameObject   _activeRoot;
    public Transform    _missionRoot;
    public TextBoxProxy _minBetText;
    public float        _completedMissionRootY;

    [Header( "Linked Stuff" )]
    public TimedEventQuestAssets   _genericAssets;
    public TimedEventQuestEnterPromo.ThemeSprite[]      _sprites;
    public TimedEventQuestMissionInfoNode               _missionPrefab;
    System.Action       OnButtonClicked;

    public static TimedEventQuestDialog instance;
    private void Awake()
    {
        // The promo's countdown uses this reference to force the dialog closed when the event
        // ends.
        instance = this;
    }
    bool _buttonClicked;
    bool _complete;
    public void Init( List<Quest> quests, string themeId, int level, System.Action onButtonClicked, bool complete )
    {
        _themeImage.sprite = GetSpriteForId(themeId);
        // The callback is added with += rather than assigned, so a second Init on the same dialog
        // would run both callbacks on destroy.
        OnButtonClicked += onButtonClicked;
        _completeRoot.gameObject.SetActive( complete );
        _activeRoot.gameObject.SetActive( !complete );
        _questNumber.text = level.ToString();
        // A completed dialog skips the minimum bet and moves the mission list to
        // _completedMissionRootY, keeping its x.
        if( !complete )
            _minBetText.text = "Minimum Bet: " + TimedEventQuestsManager.instance.GetMinBet().ToString("N0");
        else
            _missionRoot.localPosition = new Vector3( _missionRoot.localPosition.x, _completedMissionRootY );
        
        for (int i = 0, iMax = quests.Count; i < iMax; ++i)
        {
            Transform objTransform = FCUtils.InstantiateAsChild(_missionPrefab.transform, _missionRoot, true);
            TimedEventQuestMissionInfoNode nodeInfo = objTransform.GetComponent<TimedEventQuestMissionInfoNode>();
            // Missions are numbered from 1 in list order, so the third quest shows as 3.
            nodeInfo.Init(quests[i], complete, i+1 );
        }
        _complete = complete;
    }

    private Sprite GetSpriteForId(string id)
    {
        Sprite image = null;
        if (_genericAssets != null && _genericAssets._overrideThemeSprites)
        {
            // When overriding, a theme id missing from the assets leaves the image null so the
            // null check below logs it.
            try
            {
                image = _genericAssets.GetThemeSprites(id)._unlockedImage;
            }
            catch (KeyNotFoundException)
            {
                image = null;
            }
        }
        else
        {
            // Fallback lookup: the first _sprites entry with a matching id wins. With no match,
            // image stays null and is logged below.
            for( int i=0, iMax = _sprites.Length; i<iMax; i++ )
            {
                if( _sprites[i]._themeId == id )
                {
                    image = _sprites[i]._image;
                    break;
                }
            }
        }
        if (image == null)
        {
            ZENLANIX.Debug.LogError("TimedEventQuestDialog.GetSpriteForId: Missing sprite for id: " + id);
        }
        return image;
    }

    public void ForceClose()
    {
        _buttonClicked = false;
        TryHide( false );
    }

    public void ButtonClicked()
    {
        _buttonClicked = true;
        TryHide( false );
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // ForceClose clears _buttonClicked, so a forced close runs the callback only when the
        // dialog was opened as complete.
        if( _buttonClicked || _complete )
        {
            if( OnButtonClicked != null )
                OnButtonClicked();
        }
    }
}
