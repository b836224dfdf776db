/*
 * Shows a tournament-start popup that slides in under the lobby top bar and closes itself after a
 * set time. The static ShowPopup marks the popup as blocking, loads the prefab asynchronously and
 * initialises it when it arrives; Init slides it in from an offset and sets the close deadline.
 * Update checks the deadline once per whole second, and Hide slides it out and destroys it.
 */
using DG.Tweening;
using UnityEngine;

using ZENLANIX;

public class TournamentStartPopupWindow : MonoBehaviour
{
    public TournamentStartWindowView _view;
    public RectTransform _root;
    public Vector2 _hideOffset;
    public float _autoCloseSeconds;
    /// <summary>
    /// Set as soon as a popup is requested, before the prefab has loaded, and cleared when hiding
    /// begins.
    /// </summary>
    public static bool _isBlocked { get; private set; }
    private Vector2 _originalPos;
    private bool _hiding;
    private int _lastUpdateTime;

    private System.DateTime _autoCloseTime;

    /// <summary>
    /// Points at the most recently loaded popup; the view's enter button hides through it.
    /// </summary>
    public static TournamentStartPopupWindow _instance;

    public static void ShowPopup(Tournament data)
    {
        _isBlocked = true;
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.tournamentStartPopup, true, delegate (GameObject go)  
        {
            RectTransform _r = go.GetComponent<RectTransform>();
            _r.localPosition -= new Vector3(10,75);
            _instance = go.GetComponent<TournamentStartPopupWindow>();
            _instance.Init(data);
        }, null);
    }

    private void Init(Tournament data)
    {
        _view.Init(data);
        transform.SetParent(LobbyTopBar.instance.transform);
        // Move in
        _originalPos = _root.anchoredPosition;
        _root.anchoredPosition = _originalPos + _hideOffset;
        // If the slide-in is killed early, the panel snaps to its resting position.
        _root.DOAnchorPos(_originalPos, _animTime).OnKill(() =>
        {
            _root.anchoredPosition = _originalPos;
        });

        _autoCloseTime = System.DateTime.UtcNow.AddSeconds(_autoCloseSeconds);
    }

    public float _animTime;
    /// <summary>
    /// Repeated calls do nothing once hiding has started. The object is destroyed when the slide
    /// finishes, or when the tween is killed first; ranOnComplete stops a second Destroy after
    /// completion.
    /// </summary>
    public void Hide(bool giveReward = true)
    {
        if (_hiding)
            return;

        _hiding = true;
        var ranOnComplete = false;
        _isBlocked = false;

        // Move out and remove when done
        _root.DOAnchorPos(_originalPos + _hideOffset, _animTime).OnComplete(() =>
        {
            ranOnComplete = true;
            Destroy(gameObject);
        }).OnKill(() =>
        {
            if(!ranOnComplete)
                Destroy(gameObject);
        });
    }

    private void Update()
    {
        // Truncating to whole seconds limits the work below to once per second.
        var _time = (int)Time.time;
        if (_time > _lastUpdateTime)
        {
            _lastUpdateTime = _time;
            var _spinTimeLeft = DailyChallengeManager.GetResetTimeLeft();
            if (_spinTimeLeft.TotalSeconds < 0)
                _spinTimeLeft = new System.TimeSpan();

            // Closes the popup once the deadline set in Init has passed.
            if (System.DateTime.UtcNow > _autoCloseTime)
                Hide();
        }
    }


}
