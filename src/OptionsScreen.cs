using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The options window: sound and music switches showing the saved settings, feedback by mail.
/// _allowAdmin lets admin devices use the admin tools until an admin switches it off.
/// </summary>
public class OptionsScreen : WindowV2
{
    public static OptionsScreen instance;

    public static bool _allowAdmin = true;
    public static bool _nonAutoFreeSpin;
    public static bool _sendingFeedback;

    public Toggle _soundToggle;
    public Toggle _musicToggle;

    protected override void OnBeforeShow()
    {
        instance = this;
        _soundToggle.SetIsOnWithoutNotify(DataPersister.instance._data.sounds);
        _musicToggle.SetIsOnWithoutNotify(DataPersister.instance._data.music);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Opens a mail to support with the client's debug information above the text.
    /// </summary>
    public static void SendFeedback(string text, string subject)
    {
        _sendingFeedback = true;
        string body = HelperMethods.GetClientDebugInfo() + "\n\n" + (text ?? string.Empty);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.settings, TrackingEventType.options) { sub3 = "feedback", cnt = 1 }, true);
        Prime31.EtceteraAndroid.showEmailComposer(GameConsts.SUPPORT_EMAIL, subject, body, false);
    }

    public void FeedbackPressed()
    {
        SendFeedback(null, "Options Feedback");
    }

    public void SoundToggled(bool on)
    {
        DataPersister.instance._data.sounds = on;
        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Important, on, true);
        DataPersister.instance.SaveData();
    }

    public void MusicToggled(bool on)
    {
        DataPersister.instance._data.music = on;
        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, on, true);
        DataPersister.instance.SaveData();
    }
}
