using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays the game's sound effects. Every sound gets its own AudioSource on a child object, which
/// is handed to the caller when created and removed when the sound has finished. Sounds of a
/// disabled group still run (muted), so callbacks and timings stay the same with sound off.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    public enum SoundGroup
    {
        Important,
        Music
    }

    /// <summary>
    /// Settings of one sound, for callers that set only a few of them.
    /// </summary>
    public class PlayParams
    {
        public FCSoundClip clip;
        public float delay;
        public float volume = 1f;
        public Action<AudioSource> sourceCb;
        public Action<AudioSource> finishCb;
        public Action<AudioSource> almostFinishCb;
        public float almostFinishCbDelta;
        public SoundGroup group = SoundGroup.Important;

        public PlayParams(FCSoundClip clip)
        {
            this.clip = clip;
        }

        public PlayParams WithDelay(float delay)
        {
            this.delay = delay;
            return this;
        }
    }

    class PlayingSound
    {
        public AudioSource _source;
        public SoundGroup _group;
        public FCSoundClip _clip;
        public float _baseVolume;
    }

    /// <summary>
    /// Length of one coin sound of the classic count-up, in seconds.
    /// </summary>
    public const float CLASSIC_COIN_SOUND_LENGTH = 0.125f;

    // Cut-off of the low-pass filter while music is muffled behind a popup.
    const float LOW_PASS_CUTOFF = 800f;
    const float NO_LOW_PASS_CUTOFF = 22000f;
    const float LOW_PASS_FADE_TIME = 0.5f;

    public static AudioPlayer instance;

    public AudioPlayerGlobalAudio _globalAudio;
    public AudioVoPack _globalVo;
    public AudioMixerGroup _secondaryMusicMixerGroup;
    public AudioSource _musicAudioSource;

    readonly List<PlayingSound> _playing = new List<PlayingSound>();
    readonly Dictionary<SoundGroup, bool> _groupEnabled = new Dictionary<SoundGroup, bool>();
    AudioLowPassFilter _lowPassFilter;
    Coroutine _lowPassCor;

    public bool hasVO
    {
        get { return _globalVo != null; }
    }

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void SetGlobalAudio(AudioPlayerGlobalAudio globalAudio)
    {
        _globalAudio = globalAudio;
        if (globalAudio != null && globalAudio._voPack != null)
        {
            _globalVo = globalAudio._voPack;
        }
    }

    #region Groups

    public bool GetGroupEnabled(SoundGroup group)
    {
        bool enabled;
        return !_groupEnabled.TryGetValue(group, out enabled) || enabled;
    }

    /// <summary>
    /// Turns a group on or off for new sounds; with applyToPlaying, sounds already playing are
    /// muted or unmuted too.
    /// </summary>
    public void SetGroupEnabled(SoundGroup group, bool enabled, bool applyToPlaying)
    {
        _groupEnabled[group] = enabled;
        if (!applyToPlaying)
        {
            return;
        }
        for (int i = 0; i < _playing.Count; i++)
        {
            if (_playing[i]._group == group && _playing[i]._source != null)
            {
                _playing[i]._source.mute = !enabled;
            }
        }
        if (group == SoundGroup.Music && _musicAudioSource != null)
        {
            _musicAudioSource.mute = !enabled;
        }
    }

    #endregion

    #region Playing

    /// <summary>
    /// Plays clip after delay at clip volume times volume. onCreatedAudioSource gets the source
    /// once it exists; onPlayFinished gets it when the sound ends (or is stopped);
    /// almostFinishCb fires almostFinishCbDelta seconds before the end. With duration above 0 the
    /// sound (looping if needed) stops after that many seconds. Without allowOverlap the clip is
    /// not started again while it is still playing.
    /// </summary>
    public void PlaySoundEffect(FCSoundClip clip, float delay = 0f, float volume = 1f,
        Action<AudioSource> onCreatedAudioSource = null, Action<AudioSource> onPlayFinished = null,
        float fadeIn = 0f, float pitch = 1f, float almostFinishCbDelta = 0f, Action<AudioSource> almostFinishCb = null,
        SoundGroup priority = SoundGroup.Important, float duration = 0f, bool allowOverlap = true)
    {
        if (!FCSoundClip.IsValid(clip))
        {
            return;
        }
        if (!allowOverlap && IsPlaying(clip))
        {
            return;
        }

        PlayingSound sound = CreateSound(clip, volume, pitch, priority, duration > 0f);
        if (onCreatedAudioSource != null)
        {
            onCreatedAudioSource(sound._source);
        }
        StartCoroutine(PlayCor(sound, delay, fadeIn, duration, almostFinishCbDelta, almostFinishCb, onPlayFinished));
    }

    public void PlaySoundEffect(FCSoundClip clip, SoundGroup importance)
    {
        PlaySoundEffect(clip, 0f, 1f, null, null, 0f, 1f, 0f, null, importance);
    }

    public void PlaySoundEffect(FCSoundClip clip, SoundGroup group, float delay = 0f)
    {
        PlaySoundEffect(clip, delay, 1f, null, null, 0f, 1f, 0f, null, group);
    }

    public void PlaySoundEffect(FCSoundClip clip, Action<AudioSource> callbackOnCreation, float fadeIn = 0f, SoundGroup group = SoundGroup.Important)
    {
        PlaySoundEffect(clip, 0f, 1f, callbackOnCreation, null, fadeIn, 1f, 0f, null, group);
    }

    /// <summary>
    /// opCompleteCallback gets the source once the sound is set up and playing.
    /// </summary>
    public void PlaySoundEffect(FCSoundClip clip, Action<AudioSource> opCompleteCallback)
    {
        PlaySoundEffect(clip, 0f, 1f, opCompleteCallback);
    }

    /// <summary>
    /// callback0 gets the source once the sound is set up, after delay.
    /// </summary>
    public void PlaySoundEffect(FCSoundClip clip, Action<AudioSource> callback0, float delay = 0f)
    {
        PlaySoundEffect(clip, delay, 1f, callback0);
    }

    public void PlaySoundEffect(FCSoundClip clip, Action<AudioSource> onPlayConfigure, Action<AudioSource> onPlayFinished)
    {
        PlaySoundEffect(clip, 0f, 1f, onPlayConfigure, onPlayFinished);
    }

    public void PlaySoundEffect(PlayParams p)
    {
        PlaySoundEffect(p.clip, p.delay, p.volume, p.sourceCb, p.finishCb, 0f, 1f, p.almostFinishCbDelta, p.almostFinishCb, p.group);
    }

    /// <summary>
    /// Plays one of the valid clips, picked at random.
    /// </summary>
    public void PlayRandomSoundEffect(FCSoundClip[] clips, float delay = 0f, float volume = 1f)
    {
        if (clips == null)
        {
            return;
        }
        List<FCSoundClip> valid = new List<FCSoundClip>();
        for (int i = 0; i < clips.Length; i++)
        {
            if (FCSoundClip.IsValid(clips[i]))
            {
                valid.Add(clips[i]);
            }
        }
        if (valid.Count > 0)
        {
            PlaySoundEffect(valid[UnityEngine.Random.Range(0, valid.Count)], delay, volume);
        }
    }

    /// <summary>
    /// Plays the clip, looping as needed, for time seconds; with fadeOut it fades over the last
    /// quarter of that time.
    /// </summary>
    public void PlaySoundEffectForTime(FCSoundClip clip, float time, Action<AudioSource> onCreatedAudioSource = null, Action<AudioSource> onPlayFinished = null, float volume = 1f, bool fadeOut = false)
    {
        Action<AudioSource> created = onCreatedAudioSource;
        if (fadeOut && time > 0f)
        {
            created = source =>
            {
                FadeAudioSource(source, time * 0.25f, 0f, time * 0.75f);
                if (onCreatedAudioSource != null)
                {
                    onCreatedAudioSource(source);
                }
            };
        }
        PlaySoundEffect(clip, 0f, volume, created, onPlayFinished, 0f, 1f, 0f, null, SoundGroup.Important, time);
    }

    /// <summary>
    /// The lobby's coin loop for time seconds after delay.
    /// </summary>
    public void PlayLobbyCoinLoop(float time, float delay)
    {
        if (_globalAudio == null)
        {
            return;
        }
        PlaySoundEffect(_globalAudio._lobbyCoinLoop, delay, 1f, null, null, 0f, 1f, 0f, null, SoundGroup.Important, time);
    }

    public void PlayLobbyMusic()
    {
        if (_globalAudio != null && MusicController.instance != null && FCMusicClip.IsValid(_globalAudio._lobbyMusic))
        {
            MusicController.instance.Play(_globalAudio._lobbyMusic);
        }
    }

    bool IsPlaying(FCSoundClip clip)
    {
        for (int i = 0; i < _playing.Count; i++)
        {
            if (_playing[i]._clip == clip && _playing[i]._source != null)
            {
                return true;
            }
        }
        return false;
    }

    PlayingSound CreateSound(FCSoundClip clip, float volume, float pitch, SoundGroup group, bool loopForDuration)
    {
        GameObject go = new GameObject("Sound " + clip._audioClip.name);
        go.transform.SetParent(transform, false);
        AudioSource source = go.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip._audioClip;
        source.outputAudioMixerGroup = clip._mixer;
        source.loop = clip._looping || loopForDuration;
        source.pitch = pitch;
        source.volume = clip._volume * volume;
        source.mute = !GetGroupEnabled(group);

        PlayingSound sound = new PlayingSound { _source = source, _group = group, _clip = clip, _baseVolume = source.volume };
        _playing.Add(sound);
        return sound;
    }

    IEnumerator PlayCor(PlayingSound sound, float delay, float fadeIn, float duration, float almostFinishDelta, Action<AudioSource> almostFinishCb, Action<AudioSource> onFinished)
    {
        AudioSource source = sound._source;
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        if (source != null)
        {
            if (fadeIn > 0f)
            {
                float target = source.volume;
                source.volume = 0f;
                source.Play();
                FadeAudioSource(source, fadeIn, target, 0f, false, false);
            }
            else
            {
                source.Play();
            }

            float pitch = Mathf.Abs(source.pitch) > 0.0001f ? Mathf.Abs(source.pitch) : 1f;
            float length = duration > 0f ? duration : (source.loop || source.clip == null ? -1f : source.clip.length / pitch);
            bool almostFinishDone = almostFinishCb == null;
            float elapsed = 0f;
            while (source != null && source.isPlaying)
            {
                if (length >= 0f)
                {
                    if (!almostFinishDone && elapsed >= length - almostFinishDelta)
                    {
                        almostFinishDone = true;
                        almostFinishCb(source);
                    }
                    if (elapsed >= length)
                    {
                        break;
                    }
                }
                yield return null;
                elapsed += Time.unscaledDeltaTime;
            }

            if (!almostFinishDone && source != null)
            {
                almostFinishCb(source);
            }
        }

        _playing.Remove(sound);
        if (source != null)
        {
            source.Stop();
        }
        if (onFinished != null)
        {
            onFinished(source);
        }
        if (source != null)
        {
            Destroy(source.gameObject);
        }
    }

    #endregion

    #region Fading

    /// <summary>
    /// After delay, fades the source's volume to toVolume over fadeOut seconds (at once for 0).
    /// At volume 0 it is stopped when stopWhenAtZero; with _destroy the source is removed after
    /// the fade; with restoreVolume the starting volume is put back once it has stopped.
    /// </summary>
    public void FadeAudioSource(AudioSource source, float fadeOut, float toVolume = 0f, float delay = 0f, bool _destroy = false, bool stopWhenAtZero = true, bool restoreVolume = false)
    {
        if (source == null)
        {
            return;
        }
        StartCoroutine(FadeCor(source, fadeOut, toVolume, delay, _destroy, stopWhenAtZero, restoreVolume));
    }

    IEnumerator FadeCor(AudioSource source, float time, float toVolume, float delay, bool destroy, bool stopWhenAtZero, bool restoreVolume)
    {
        if (delay > 0f)
        {
            yield return new WaitForSecondsRealtime(delay);
        }
        if (source == null)
        {
            yield break;
        }

        float from = source.volume;
        float elapsed = 0f;
        while (elapsed < time && source != null)
        {
            source.volume = Mathf.Lerp(from, toVolume, elapsed / time);
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        if (source == null)
        {
            yield break;
        }

        source.volume = toVolume;
        if (toVolume <= 0f && stopWhenAtZero)
        {
            source.Stop();
            if (restoreVolume)
            {
                source.volume = from;
            }
        }
        if (destroy)
        {
            if (IsOwnSource(source))
            {
                source.Stop();
            }
            else
            {
                Destroy(source);
            }
        }
    }

    bool IsOwnSource(AudioSource source)
    {
        for (int i = 0; i < _playing.Count; i++)
        {
            if (_playing[i]._source == source)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Muffles the music (behind a popup) with a low-pass filter on the music source.
    /// </summary>
    public void FadeMusicWithLowPassFiler()
    {
        SetLowPass(LOW_PASS_CUTOFF);
    }

    public void RemoveMusicLowPassFilter()
    {
        SetLowPass(NO_LOW_PASS_CUTOFF);
    }

    void SetLowPass(float cutoff)
    {
        if (_musicAudioSource == null)
        {
            return;
        }
        if (_lowPassFilter == null || _lowPassFilter.gameObject != _musicAudioSource.gameObject)
        {
            _lowPassFilter = _musicAudioSource.GetComponent<AudioLowPassFilter>();
            if (_lowPassFilter == null)
            {
                _lowPassFilter = _musicAudioSource.gameObject.AddComponent<AudioLowPassFilter>();
                _lowPassFilter.cutoffFrequency = NO_LOW_PASS_CUTOFF;
            }
        }
        if (_lowPassCor != null)
        {
            StopCoroutine(_lowPassCor);
        }
        _lowPassCor = StartCoroutine(LowPassCor(_lowPassFilter, cutoff));
    }

    IEnumerator LowPassCor(AudioLowPassFilter filter, float cutoff)
    {
        filter.enabled = true;
        float from = filter.cutoffFrequency;
        float elapsed = 0f;
        while (elapsed < LOW_PASS_FADE_TIME && filter != null)
        {
            filter.cutoffFrequency = Mathf.Lerp(from, cutoff, elapsed / LOW_PASS_FADE_TIME);
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        if (filter != null)
        {
            filter.cutoffFrequency = cutoff;
            filter.enabled = cutoff < NO_LOW_PASS_CUTOFF;
        }
        _lowPassCor = null;
    }

    #endregion
}
