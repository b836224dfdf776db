/*
 * Shows a list of granted chests one at a time in a reveal window. Init stores the chests and
 * options and starts the first reveal. Each continue click advances the index and either reveals
 * the next chest or, after the last one, runs the closing sequence. That sequence can fade the
 * text and tween the chest image toward a target, then plays the outro and closes. A single static
 * instance is kept, and a second copy destroys itself on Awake. After hiding, the hero window's
 * chest display is refreshed and _receivingChests is cleared.
 */
using System.Collections.Generic;
using DG.Tweening;
using FC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChestGrantWindow : WindowV2
{
    [Header("UI")] public Button _closeButton;
    [SerializeField] private Transform _chestRoot;
    [SerializeField] private Image _chestImage;
    [SerializeField] private TextBoxProxy _congratulationsText;
    [SerializeField] private TextBoxProxy _chestName;

    [Header("Animation"), SerializeField] private Animator _animator;
    [Header("Anim Config"), SerializeField] private float _chestTweenDuration = 1f;
    [SerializeField] private float _chestTweenScaleTarget = 0.1f;
    [SerializeField] private float _outroAnimationDuration = 0.17f;
    [SerializeField] private float _textFadeOutDuration = 0.2f;

    [Header("Audio"), SerializeField] private FCSoundClip _chestGrantSfx;

    [SerializeField] private HeroCollectTuning _tuning;

    /// <summary>
    /// Trigger names are hashed once per instance, so SetTrigger skips a string lookup on every
    /// call.
    /// </summary>
    private readonly int _hashReveal = Animator.StringToHash("reveal");
    private readonly int _hashOutro = Animator.StringToHash("outro");

    private HeroMainWindow _heroWindow;

    private List<ChestType> _grantedChests;

    private bool _tweenChest;
    private Vector3 _tweenChestTarget;

    /// <summary>
    /// Index into _grantedChests of the chest on screen; it starts at 0 and only increases.
    /// </summary>
    private int _chestIndex;
    private bool canClose;

    public static ChestGrantWindow instance;
	
    /// <summary>
    /// The chests list must hold at least one entry, because the first reveal reads index
    /// _chestIndex straight away. tweenChestTarget is a world position, since DOMove moves in world
    /// space.
    /// </summary>
    public void Init(List<ChestType> chests, bool tweenChest = false, Vector3 tweenChestTarget = default, HeroMainWindow heroMainWindow = null)
    {
        _grantedChests = chests;
        _tweenChest = tweenChest;
        _tweenChestTarget = tweenChestTarget;
        _heroWindow = heroMainWindow;
        StartCoroutine(ShowChestCor());
    }

    public bool _receivingChests { get; private set; }

    void Awake() {
        if(instance != null) {
            Destroy(gameObject);
        } else {
            instance = this;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        instance = null;
    }
    private System.Collections.IEnumerator ShowChestCor()
    {
        _receivingChests = true;
        _chestImage.sprite = _tuning.GetChestSprite(_grantedChests[_chestIndex]);
        // The enum name is upper-cased into the headline shown under the chest image.
        _chestName.text = "You got a " + _grantedChests[_chestIndex].ToString().ToUpper() + " CHEST!";
        _animator.SetTrigger(_hashReveal);

        if (FCSoundClip.IsValid(_chestGrantSfx)) {
            AudioPlayer.instance.PlaySoundEffect(_chestGrantSfx);
        }
        yield return new WaitForSeconds(0.58f);
    }

    public void ContinueButtonClicked()
    {
        StartCoroutine(ContinueButtonClickedCor());
    }
    private System.Collections.IEnumerator ContinueButtonClickedCor()
    {
        // With three chests, clicks one and two reveal indices 1 and 2. Click three pushes the
        // index to 3, which equals Count, so the closing sequence starts.
        _chestIndex++;
        if (_chestIndex >= _grantedChests.Count)
        {
            if (_tweenChest)
            {
                yield return StartCoroutine(TweenChestCor());
            }

            _animator.SetTrigger(_hashOutro);
            yield return new WaitForSeconds(_outroAnimationDuration);
            // Set before CloseButton so that CanHide reports true and the hide can go ahead.
            canClose = true;
            CloseButton();
        }
        else
        {
            StartCoroutine(ShowChestCor());
        }
    }

    private System.Collections.IEnumerator TweenChestCor()
    {
        // The text fades out first; then the move and scale tweens run together for the same
        // duration, and the wait lets both finish before the outro.
        yield return StartCoroutine(FadeOutTextCor());
        
        _chestImage.transform.DOMove(_tweenChestTarget, _chestTweenDuration);
        _chestImage.transform.DOScale(_chestTweenScaleTarget, _chestTweenDuration);
        yield return new WaitForSeconds(_chestTweenDuration);
    }

    private System.Collections.IEnumerator FadeOutTextCor()
    {
        var time = 0f;
        var ratio = 0f;
        var newColor = Color.white;

        while (time < _textFadeOutDuration)
        {
            // The alpha falls linearly with elapsed time; with a 0.2 duration and 0.05 elapsed,
            // the ratio is 0.25 and the alpha is 0.75.
            ratio = time / _textFadeOutDuration;
            newColor.a = 1 - ratio;
            _congratulationsText._tmProUGUI.color = newColor;
            _chestName._tmProUGUI.color = newColor;
            time += Time.deltaTime;
            yield return null;
        }
    }

    protected override bool CanHide()
    {
        // Stays false until the outro wait ends, so the window cannot hide mid-reveal.
        return canClose;
    }

    protected override void OnAfterHide()
    {
        base.OnAfterHide();
        // _heroWindow is null when Init was called without a hero window.
        if (_heroWindow != null)
        {
            _heroWindow.SetUpChestDisplay();
        }
        _receivingChests = false;
    }
}
