/*
 * Slides a daily-challenge popup in over the lobby top bar and slides it back out after a set
 * number of seconds or when the player opens the full challenge window. ShowPopup marks the quest
 * as shown, sets the static _isBlocked flag and requests the prefab asynchronously. The load
 * callback stores the instance and calls Init, which parents the popup, starts the slide-in tween
 * and sets the auto-close deadline. Update checks that deadline once per whole second. Hide clears
 * _isBlocked and destroys the object when its slide-out tween ends or is killed.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class DailyChallengePopupWindow : MonoBehaviour
{
    public DailyChallengeView _view;
    public Vector2 _hideOffset;
    public RectTransform _root;
    public float _animTime;
    public Transform _coinEmit;
    public Projectiles _coins;
    public TextBoxProxy _progressText;
    public TextBoxProxy _progressCompleteText;
    public float _autoCloseSeconds;
    private Quest _quest;
    private Vector2 _originalPos;
    private bool _hiding;
    private int _lastUpdateTime;
    private DateTime _autoCloseTime;
    /// <summary>
    /// Set to true as soon as a popup is requested, before the asynchronous load finishes, and back
    /// to false when Hide starts.
    /// </summary>
    public static bool _isBlocked { get; private set; }


    public static DailyChallengePopupWindow _instance;

    public static void ShowPopup(Quest quest)
    {
        quest._popupShown = true;
        _isBlocked = true;
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.dailyChallengePopup, true, delegate(GameObject go)
        {
            _instance = go.GetComponent<DailyChallengePopupWindow>();
            _instance.Init(quest);
        });
    }

    public void Init(Quest currentQuest)
    {
        _quest = currentQuest;
        _view.Init(currentQuest);
        
        this.transform.SetParent(LobbyTopBar.instance.transform);

        // The authored position is captured before it is offset, so the slide-in target here and
        // the slide-out target in Hide (_originalPos + _hideOffset) are both measured from it.
        _originalPos = _root.anchoredPosition;
        _root.anchoredPosition = _originalPos + _hideOffset;
        // Whenever the tween is killed, OnKill puts the panel at its resting position, so it is
        // never left part-way.
        _root.DOAnchorPos(_originalPos, _animTime).OnKill(delegate
        {
            this._root.anchoredPosition = this._originalPos;
        });

        // Wall-clock UTC deadline. With _autoCloseSeconds of 5, the first once-per-second Update
        // check after 5 seconds calls Hide.
        _autoCloseTime = DateTime.UtcNow.AddSeconds(_autoCloseSeconds);
    }

    private void OnDestroy()
    {
        _instance = null;
    }

    private void Update()
    {
        // Truncating Time.time limits the body to once per whole second. Times 3.2 and 3.9 both
        // give 3, so only the first frame past 3.0 runs it.
        int currentSecond = (int) Time.time;
        if(currentSecond > _lastUpdateTime)
        {
            _lastUpdateTime = currentSecond;

            TimeSpan resetTimer = DailyChallengeManager.GetResetTimeLeft();
            if (resetTimer.TotalSeconds < 0)
            {
                resetTimer = new TimeSpan(0);
            }

            if (DateTime.UtcNow > _autoCloseTime)
            {
                Hide();
            }
        }
    }

    public void Hide(bool giveReward = true)
    {
        // Update keeps calling Hide every second after the deadline, and ShowDailyChallengeWindow
        // can call it as well, so only the first call starts the slide-out.
        if(_hiding)
        {
            return;
        }

        _hiding = true;
        bool ranOnComplete = false;
        _isBlocked = false;
        // Destroy is reached from OnComplete, or from OnKill if the tween is killed early.
        // ranOnComplete stops the normal path from destroying a second time, since a completed
        // tween is also killed.
        _root.DOAnchorPos(_originalPos + _hideOffset, _animTime).OnComplete(delegate
        {
            ranOnComplete = true;
            Destroy(gameObject);
        }).OnKill(delegate
        {
            if(ranOnComplete)
            {
                return;
            }

            Destroy(gameObject);
        });
    }

    public void ShowDailyChallengeWindow()
    {
        if(_hiding)
        {
            return;
        }

        DailyChallengeWindow.TryShowWindow(true);
        Hide(false);
    }
}
