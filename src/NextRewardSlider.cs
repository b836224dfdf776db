/*
 * A panel that slides in horizontally, waits and slides back out to announce the next level
 * reward. ShowSlider fills the level and reward texts, activates the object and restarts ShowCor.
 * ShowCor tweens the panel from an offset position to its first-seen layout position and back
 * again.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Slides in from the side of the machine to show the next reward the player unlocks by level,
/// stays a moment and slides back.
/// </summary>
public class NextRewardSlider : MonoBehaviour
{
    public RectTransform _panel;
    public TextBoxProxy _levelText;
    public TextBoxProxy _rewardText;
    public float _slideDistance = 400f;
    public float _slideTime = 0.4f;
    public float _showTime = 3f;

    Vector2 _shownPosition;
    bool _initialized;
    Coroutine _showCor;

    public void ShowSlider(NextRewardSliderManager.NextRewardEntry entry)
    {
        if (entry == null)
        {
            return;
        }
        if (_levelText != null)
        {
            _levelText.text = "LEVEL " + entry._level;
        }
        if (_rewardText != null)
        {
            _rewardText.text = GetRewardText(entry);
        }
        gameObject.SetActive(true);
        // A call during a running slide stops it and starts over from the hidden position with the
        // new entry.
        if (_showCor != null)
        {
            StopCoroutine(_showCor);
        }
        _showCor = StartCoroutine(ShowCor());
    }

    static string GetRewardText(NextRewardSliderManager.NextRewardEntry entry)
    {
        switch (entry._type)
        {
            case NextRewardSliderManager.RewardType.Theme:
                return "Unlocks " + SlotMachineThemeConfig.GetThemeNameFromId(entry._themeId);
            case NextRewardSliderManager.RewardType.Pinata:
                return "Pinata upgrade!";
            default:
                return "Free max bet spin!";
        }
    }

    IEnumerator ShowCor()
    {
        RectTransform panel = _panel != null ? _panel : (RectTransform)transform;
        // The layout position is captured once, on the first show. Later shows, even ones that
        // interrupt a slide, return to the same spot and not to wherever the panel was stopped.
        if (!_initialized)
        {
            _shownPosition = panel.anchoredPosition;
            _initialized = true;
        }
        // Stops any slide still running on the panel. This works because both tweens below are
        // targeted at the panel.
        DOTween.Kill(panel);
        // Hidden lies _slideDistance to the right of the shown position. With the defaults and a
        // shown position of (0,0), the panel starts at (400,0).
        Vector2 hidden = _shownPosition + new Vector2(_slideDistance, 0f);
        panel.anchoredPosition = hidden;
        yield return DOTween.To(() => panel.anchoredPosition, p => panel.anchoredPosition = p, _shownPosition, _slideTime)
            .SetEase(Ease.OutCubic).SetTarget(panel).WaitForCompletion();
        yield return new WaitForSeconds(_showTime);
        yield return DOTween.To(() => panel.anchoredPosition, p => panel.anchoredPosition = p, hidden, _slideTime)
            .SetEase(Ease.InCubic).SetTarget(panel).WaitForCompletion();
        // After sliding out, the panel stays active at the hidden position.
        _showCor = null;
    }
}
