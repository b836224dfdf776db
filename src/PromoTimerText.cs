/*
 * Rewrites a TextMeshPro label every frame with the time left until a promo ends, using the
 * PromoV2 found with UITools.FindInParents. Start picks the end time once: the promo's end date
 * when _eventTime is set or the promo has the EventTimer action, and its show-end time otherwise.
 * The remaining time is measured against server UTC time, clamped at zero, and formatted as
 * seconds, minutes, hours or a full h:m:s string.
 */
using System;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class PromoTimerText : MonoBehaviour
{
    public TimeType TypeOfTime;
    public bool _eventTime;
    public string _replaceText = string.Empty;

    private TextMeshProUGUI _text;
    private string _originalText;
    private PromoV2 _promo;
    private DateTime _endTime;
    public enum TimeType
    {
        Seconds,
        Minutes,
        Hours,
        All
    }

    void Start()
    {
        _promo = UITools.FindInParents<PromoV2>(transform);
        _text = this.GetComponent<TextMeshProUGUI>();
        // The starting label text is kept as the template in which _replaceText is substituted.
        _originalText = _text.text;

        if (_promo._info.HasActionType(PromoAction.ActionType.EventTimer))
        {
            _eventTime = true;
        }
        _endTime = _eventTime ? _promo._info._endDateUTC : _promo._info.GetShowEndTime();
    }

    void Update()
    {
        UpdateLabel();
    }

    void UpdateLabel()
    {
        // With no promo the label shows a zero time.
        if (_promo == null)
        {
            SetText(new TimeSpan(0));
            return;
        }

        var timeLeft = _endTime.Subtract(ServerTimeManager.instance.GetServerTimeUtcNow());
        SetText(timeLeft);
    }

    private void SetText(TimeSpan timeLeft)
    {
        if (timeLeft.TotalMilliseconds < 0)
        {
            timeLeft = TimeSpan.Zero;
        }
        // This value is kept only when TypeOfTime holds something outside the four cases below.
        var replacement = "99";

        switch (TypeOfTime)
        {
            case TimeType.Seconds:
                replacement = timeLeft.Seconds.ToString("00");
                break;
            case TimeType.Minutes:
                replacement = timeLeft.Minutes.ToString("00");
                break;
            case TimeType.Hours:
                // Hours uses total hours, so 1 day and 3 hours shows "27", while Seconds and
                // Minutes are components from 0 to 59. All combines them, for example "27:05:09".
                replacement = Math.Floor(timeLeft.TotalHours).ToString("00");
                break;
            case TimeType.All:
                replacement = $"{Math.Floor(timeLeft.TotalHours):00}:{timeLeft.Minutes:00}:{timeLeft.Seconds:00}";
                break;
        }

        if (_text != null)
        {
            // If _replaceText does not occur in _originalText, the label keeps its original text.
            // An empty _replaceText shows the time alone.
            _text.text = string.IsNullOrEmpty(_replaceText) ? replacement : _originalText.Replace(_replaceText, replacement);
        }
    }
}
