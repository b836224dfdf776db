/*
 * Drives one tournament leaderboard row, showing rank, score and an avatar that is either a guest
 * sprite or a downloaded Facebook picture. SetData fills the row from a leaderboard entry and, the
 * first time the row belongs to the current player, subscribes to big-win starts so tournament big
 * wins replay the row's effect; OnDestroy removes that subscription. Rank changes move the row
 * either with a plain DOTween move or with a Spine animation whose named events trigger the
 * individual tweens. SetScore updates the text and plays a scale bounce that cannot overlap
 * itself.
 */
using DG.Tweening;
using ZENLANIX;
using Spine;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TournamentSlotUi : MonoBehaviour
{
    /// <summary>
    /// Tween id shared by every Spine-driven tween, so a new move can kill all of the previous ones
    /// in one call.
    /// </summary>
    private const string RANK_TWEEN = "rankup";
    public string _coinsTextPrefix = string.Empty;
    public TextBoxProxy _rankText;
    public TextBoxProxy _coinsText;
    public bool _shortenCoins;
    public Transform _avatarRoot;
    public Transform _rankRoot;
    public Transform _coinsRoot;
    public Image _playerPicture;
    public RawImage _fbPicture;
    public Image _avatar;
    public Vector2 _size = new Vector2(85.0f, 67.8f);
    public AnimationCurve _bounceCurve;
    public Image _playerBg;
    public SkeletonAnimation _moveUpAnim;
    public GameObject _bigWinAnimation;
    public GameObject _bigWinAnimationPlayer;
    /// <summary>
    /// Assigned from outside; attached to the Spine Complete event each time the Spine move starts.
    /// </summary>
    public Spine.AnimationState.CompleteDelegate _onAnimComplete;
    /// <summary>
    /// Starts true so the first SetData always writes the score text.
    /// </summary>
    private bool _wasOtherPlayer = true;
    private LeaderboardRank _data;
    private bool _bouncing;
    private Vector3 _finalMovePos;
    private GameObject _currentBigWinAnimation;
    private bool _addedBigWinCallback;
    private RectTransform _rt;

    /// <summary>
    /// Position among the parent's children; needs Awake to have cached the RectTransform.
    /// </summary>
    public int _currentIndex { get { return _rt.GetSiblingIndex(); } }

    public void Awake()
    {
        _rt = GetComponent<RectTransform>();
        // Rank 0 shows "Loading" and hides the picture until data arrives.
        SetRank(0);
    }

    private void OnDestroy()
    {
        // Unsubscribes only if SetData subscribed, and only if the big-win component can still be
        // found.
        if (_addedBigWinCallback)
        {
            BigWinText _bigWinText = Core.Get<BigWinText>();
            if (_bigWinText != null)
                _bigWinText.OnStart -= OnBigWinStart;
        }
    }

    public void PlaySlotMoveAnimation(Vector3 finalPos, bool rankDown, bool useSpine, Action onComplete = null)
    {
        _finalMovePos = finalPos;
        if (!useSpine)
        {
            // Waits 0.5 s, then moves over 0.5 s; OutBack overshoots slightly when moving down.
            // onComplete is called only on this tween path.
            transform.DOLocalMove(_finalMovePos, 0.5f).SetDelay(0.5f).SetEase(rankDown ? Ease.OutBack : Ease.Linear).OnComplete(() =>
            {
                if (onComplete != null)
                    onComplete();
            });
        }
        else if (_moveUpAnim != null)
            InitSpineAnimation();
    }

    private void InitSpineAnimation()
    {
        Spine.AnimationState _animation = _moveUpAnim.state;
        if (_animation != null)
        {
            // Completing, not just stopping, earlier rank tweens snaps them to their end values
            // before the new animation starts.
            DOTween.Kill(RANK_TWEEN, true);
            _animation.SetAnimation(0, "01_rank_move_UP", false);
            // The row position is not moved until the animation fires "GlobalMoveUp", which tweens
            // to the target stored by the caller.
            _animation.Event += (Spine.AnimationState animationState, int index, Spine.Event e) =>
            {
                if (e.Data.name == "GlobalMoveUp")
                    transform.DOLocalMove(_finalMovePos, 0.2f).SetId(RANK_TWEEN);

                if (e.Data.name == "AmountScaleIn")
                    _coinsRoot.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.1f).SetId(RANK_TWEEN);

                if (e.Data.name == "AmountScaleOut")
                    _coinsRoot.DOScale(new Vector3(1, 1, 1), 0.2f).SetId(RANK_TWEEN);

                if (e.Data.name == "AvatarScaleUp")
                    _avatarRoot.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.15f).SetId(RANK_TWEEN);

                if (e.Data.name == "AvatarScaleDown")
                    _avatarRoot.DOScale(new Vector3(1, 1, 1), 0.1f).SetId(RANK_TWEEN);

                // Scales up in 0.05 s and back in another 0.05 s through two yoyo loops.
                if (e.Data.name == "RankPulse")
                    _rankRoot.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.05f).SetLoops(2, LoopType.Yoyo).SetId(RANK_TWEEN);
            };

            if (_onAnimComplete != null)
                _animation.Complete += _onAnimComplete;
        }
    }

    public void PlayBigWinAnim()
    {
        if (_currentBigWinAnimation != null) // if set
        {
            // Turning the object off and on again restarts whatever it runs when enabled, even if
            // it is already showing.
            _currentBigWinAnimation.SetActive(false);
            _currentBigWinAnimation.SetActive(true);
        }
    }

    private void OnBigWinStart(BigWinText.CustomBigWin.Message message)
    {
        if (message._source == BigWinText.CustomBigWin.Message.Source.Tournament)
            PlayBigWinAnim();
    }

    public void SetData(LeaderboardRank data, int index, bool firstLoad = false)
    {
        _data = data;
        SetRank(data.r);
        // && binds tighter, so this reads (firstLoad and not the current player) or the previous
        // data was another player. Example: a row that showed the current player and gets SetData
        // without firstLoad keeps its old score text.
        if (firstLoad && !data.IsCurrentPlayer() || _wasOtherPlayer) // we either load fresh or only update the score when we changed the other player
            SetScoreText(data.s);
        _wasOtherPlayer = !data.IsCurrentPlayer();
        _playerBg.gameObject.SetActive(!_wasOtherPlayer);
        // The current player's row uses its own big-win effect object.
        _currentBigWinAnimation = _wasOtherPlayer ? _bigWinAnimation : _bigWinAnimationPlayer;
        if (!_wasOtherPlayer && !_addedBigWinCallback)
        {
            BigWinText _bigWinText = Core.Get<BigWinText>();
            // Subscribed at most once per row, tracked by _addedBigWinCallback.
            _bigWinText.OnStart += OnBigWinStart;
            _addedBigWinCallback = true;
        }
        _playerPicture.sprite = TournamentDataManager.instance.GetGuestSprite(data.g);
        if (!string.IsNullOrEmpty(data.f))
        {
            _fbPicture.gameObject.SetActive(true);
            _playerPicture.gameObject.SetActive(false);
            // Reuses one downloader per row, creating and wiring it to the raw image only on first
            // use.
            FCQuadSpriteDownload _fqsd = GetComponent<FCQuadSpriteDownload>();
            if (_fqsd == null)
            {
                _fqsd = gameObject.AddComponent<FCQuadSpriteDownload>();
                _fqsd._image = _fbPicture;
            }
            _fqsd.DownloadAndReplaceExternalTextureCacheToMemory(SocialNetworkFacebook.GetFacebookPicFilename(data.f));
        }
    }

    public Transform GetPointsHitTransform()
    {
        return _avatar.transform;
    }

    public bool IsCurrentPlayer()
    {
        return _data.IsCurrentPlayer();
    }

    public float GetHeight()
    {
        return _size.y;
    }

    public float GetWidth()
    {
        return _size.x;
    }

    public void SetRank(double rank)
    {
        if (rank > 0)
        {
            // Example: 1234 shows as "#1,234" under an English culture.
            TextBoxProxy.SafeSetText(_rankText, "#" + rank.ToString("N0"));
            FCUtils.SafeSetStatus(_playerPicture, true);
        }
        else
        {
            TextBoxProxy.SafeSetText(_rankText, "Loading");
            FCUtils.SafeSetStatus(_playerPicture, false);
        }
    }

    private void SetScoreText(double score)
    {
        // Rounded first, so 12.6 shows as 13 in either notation.
        score = System.Math.Round(score);
        string scoreStr = _shortenCoins ? HelperMethods.ConvertToShortNumberNotationAlways3(score) : score.ToString("N0");
        _coinsText.text = _coinsTextPrefix + scoreStr;
    }

    public void SetScore(double score, bool bounce = true)
    {
        SetScoreText(score);
        // The _bouncing guard lets repeated calls update the text without stacking scale tweens.
        if (bounce && !_bouncing && transform != null)
        {
            Transform animationTransform = GameSettings.instance._isDorbetorOrCymerio && _coinsRoot != null ? _coinsRoot : transform;
            _bouncing = true;
            Vector3 pos = animationTransform.localPosition;
            // Pushed to z -10 while bouncing and set to z -1 when the bounce completes.
            pos.z = -10f;
            animationTransform.localPosition = pos;
            float duration = GameSettings.instance._isDorbetorOrCymerio ? 0.2f : 0.5f;
            animationTransform.DOScale(new Vector3(1.3f, 1.3f, 1f), duration).SetEase(_bounceCurve).OnComplete(() =>
            {
                pos = animationTransform.localPosition;
                pos.z = -1f;
                animationTransform.localPosition = pos;
                _bouncing = false;
            });
        }
    }


    /// <summary>
    /// Has no body; calls leave the row unchanged, as do the next two methods.
    /// </summary>
    public void ConnectedToFacebook(string fbId)
    {
    }

    public void SetGuestPicture(string guestPicture)
    {
    }

    public void ShowFacebookIcon(string fbId)
    {
    }

    /// <summary>
    /// Null until SetData is first called.
    /// </summary>
    public LeaderboardRank Data()
    {
        return _data;
    }
}
