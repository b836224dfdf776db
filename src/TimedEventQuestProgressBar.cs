/*
 * Shows a quest's progress as a fill bar with a "progress/target" label and swaps to a completed
 * bar once the quest is done. Awake records the bars' starting colors so that Init can restore
 * them when the bar is reused for another quest. UpdateProgress refreshes the label and fill,
 * either instantly or tweened. On completion it either plays a DOTween sequence or shows the
 * completed bar, and _completed then stops further updates until the next Init. OnDisable kills a
 * running sequence.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class TimedEventQuestProgressBar : MonoBehaviour {
    [Header("UI")] public ProgressBarControl _progressBar;
    public Image _filledImage;
    public Color _fillColor = Color.white;
    public Image _completedProgressBar;
    public Color _completedColor = Color.white;
    public TextBoxProxy _progressText;
    public TextBoxProxy _descText;
    public Transform _descRoot;

    [Header("Config")] public float _fillTime;
    public bool _hideTextOnComplete;
    public float _fadeOutTime;
    public float _fadeInTime;
    public bool _setFillColor;

    Quest _quest;
    bool _completed;
    Sequence _sequence;
    Color _originalProgressBarColor;
    Color _originalCompletedProgressBarColor;

    private void Awake() {
        if (_filledImage != null) {
            if (_setFillColor) {
                _filledImage.color = _fillColor;
            }
            // Captured after the optional override, so Init restores the configured color rather
            // than the authored one.
            _originalProgressBarColor = _filledImage.color;
        }
        
        if (_completedProgressBar != null) {
            if (_setFillColor) {
                _completedProgressBar.color = _completedColor;
            }
            _originalCompletedProgressBarColor = _completedProgressBar.color;
        }
    }

    public void Init(Quest quest) {
        _quest = quest;
        _descText.text = _quest.GetInstructionsText(true);

        // Undoes an earlier completion: restores the colors, shows the label again at full alpha
        // and hides the completed bar.
        if (_completed) {
            _completed = false;
            _completedProgressBar.color = _originalCompletedProgressBarColor;
            _progressText.FadeColor(1f, 0f);
            _completedProgressBar.gameObject.SetActive(false);
            _progressText.gameObject.SetActive(true);
            if (_filledImage != null) {
                _filledImage.color = _originalProgressBarColor;
            }
        }

        UpdateProgress(true);
    }

    public void UpdateProgress(bool immediate = false) {
        if (_completed) {
            return;
        }

        // Progress is clamped to the target so the label never exceeds it; for example, 12 of 10
        // shows as 10/10.
        double value = System.Math.Min(_quest._progress, _quest._quantity);
        // Above 10000, both values use short notation; otherwise they are grouped whole numbers,
        // such as 1,500/2,000.
        if (_quest._quantity > 10000) {
            _progressText.text = string.Format("{0}/{1}",
                HelperMethods.ConvertToShortNumberNotation(value, false),
                HelperMethods.ConvertToShortNumberNotation(_quest._quantity, false));
        } else {
            _progressText.text = string.Format("{0:N0}/{1:N0}", value, _quest._quantity);
        }

        if (_quest.IsComplete()) {
            if (_hideTextOnComplete) {
                if (immediate) {
                    _progressText.FadeColor(0f, 0f);
                    _completedProgressBar.gameObject.SetActive(true);
                } else {
                    ShowCompleteAnimation();
                }
            } else {
                if (_progressBar != null) {
                    _progressBar.SetValue((float)_quest.GetProgressPercent(), immediate);
                } else {
                    _filledImage.DOFillAmount((float)_quest.GetProgressPercent(), immediate ? 0f : _fillTime);
                }
                if (immediate) {
                    _completedProgressBar.gameObject.SetActive(true);
                } else {
                    // The completed bar appears once the fill has had time to finish, after the
                    // control's ease time or after _fillTime when the image is tweened directly.
                    HelperMethods.CallAfterDelay(() => {
                        _completedProgressBar.gameObject.SetActive(true);
                    }, _progressBar != null ? _progressBar._easeTime : _fillTime, true);  
                }
            }

            _completed = true;
        } else {
            if (_progressBar != null) {
                _progressBar.SetValue((float)_quest.GetProgressPercent(), immediate);
            } else {
                _filledImage.DOFillAmount((float)_quest.GetProgressPercent(), immediate ? 0f : _fillTime);
            }
        }
    }

    void ShowCompleteAnimation() {
        // Fills to full, then fades the label while tinting the fill to _completedColor, then
        // enables the completed bar and fades it in from transparent over _fadeInTime.
        _sequence = DOTween.Sequence();
        _sequence.Append(_filledImage.DOFillAmount(1f, _fillTime))
            .Append(_progressText.DOFade(0f, _fadeOutTime))
            .Join(_filledImage.DOColor(_completedColor, _fadeInTime))
            .AppendCallback(() => {
                _completedProgressBar.gameObject.SetActive(true);
            })
            .Join(_completedProgressBar.DOFade(0f, _fadeInTime).From());
    }

    private void OnDisable() {
        if (_sequence != null) {
            // Kill(false) stops the tweens where they are instead of jumping them to their end
            // values.
            _sequence.Kill(false);
            _sequence = null;
        }
    }
}
