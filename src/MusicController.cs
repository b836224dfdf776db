using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the one music track: the loaded machine's music, free spins and bonus music, and
/// temporary tracks. A change fades the old track out and the new one in over the transition
/// time. Bonus music, and a Play with addAuditoryEvent, keep the track that was playing so
/// PlaySavedMusic can return to it. The music source is shared with AudioPlayer, and it is muted
/// while the Music group is off.
/// </summary>
public class MusicController : MonoBehaviour
{
    class Track
    {
        public FCMusicClip _clip;
        public bool _loop;
        public float _volume;
        public int _priority;
    }

    const int DEFAULT_PRIORITY = 100;
    const float DEFAULT_TRANSITION = 1f;

    public static MusicController instance;

    AudioSource _source;
    Track _current;
    Track _saved;
    FCMusicClip _freeSpinsMusic;
    SlotMachine _slotMachine;
    Coroutine _transition;

    void Awake()
    {
        instance = this;
        _source = gameObject.AddComponent<AudioSource>();
        _source.playOnAwake = false;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        if (_source == null)
        {
            return;
        }
        bool musicOn = AudioPlayer.instance == null || AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music);
        _source.mute = !musicOn;
    }

    public void SetSlotMachineRef(SlotMachine slotMachine)
    {
        _slotMachine = slotMachine;
    }

    /// <summary>
    /// Plays clip (a lower priority than the track now playing is ignored). With
    /// addAuditoryEvent the track now playing is kept for PlaySavedMusic.
    /// </summary>
    public void Play(FCMusicClip clip, bool loop = true, float transitionDuration = DEFAULT_TRANSITION, int priority = DEFAULT_PRIORITY, float volume = 1f, bool addAuditoryEvent = false)
    {
        if (!FCMusicClip.IsValid(clip))
        {
            return;
        }
        if (_current != null && _source.isPlaying && priority < _current._priority)
        {
            return;
        }
        if (addAuditoryEvent)
        {
            SaveCurrent();
        }
        StartTrack(new Track { _clip = clip, _loop = loop, _volume = volume, _priority = priority }, transitionDuration);
    }

    /// <summary>
    /// The loaded machine's music, or the lobby music when no machine music is set. Without
    /// restart a track that is already playing goes on.
    /// </summary>
    public void PlayMusic(float transitionDuration = DEFAULT_TRANSITION, bool restart = true)
    {
        FCMusicClip clip = GetMachineMusic();
        if (!FCMusicClip.IsValid(clip))
        {
            return;
        }
        if (!restart && _current != null && _current._clip == clip && _source.isPlaying)
        {
            return;
        }
        StartTrack(new Track { _clip = clip, _loop = true, _volume = 1f, _priority = DEFAULT_PRIORITY }, transitionDuration);
    }

    public void PlayBonusMusic(FCMusicClip clip, float delay = 0f)
    {
        if (!FCMusicClip.IsValid(clip))
        {
            return;
        }
        SaveCurrent();
        Track track = new Track { _clip = clip, _loop = true, _volume = 1f, _priority = DEFAULT_PRIORITY };
        if (delay > 0f)
        {
            StartCoroutine(PlayAfterDelay(track, delay));
        }
        else
        {
            StartTrack(track, DEFAULT_TRANSITION);
        }
    }

    public void SetFreeSpinsMusic(FCMusicClip clip)
    {
        _freeSpinsMusic = clip;
    }

    /// <summary>
    /// The free spins music set last; with noFadeUp it starts at full volume at once.
    /// </summary>
    public void PlayFreeSpinsMusic(float transitionDuration = DEFAULT_TRANSITION, bool noFadeUp = false)
    {
        if (!FCMusicClip.IsValid(_freeSpinsMusic))
        {
            return;
        }
        StartTrack(new Track { _clip = _freeSpinsMusic, _loop = true, _volume = 1f, _priority = DEFAULT_PRIORITY }, noFadeUp ? 0f : transitionDuration);
    }

    /// <summary>
    /// Returns to the track kept by the last bonus music (or addAuditoryEvent), otherwise to the
    /// machine's music.
    /// </summary>
    public void PlaySavedMusic()
    {
        Track saved = _saved;
        _saved = null;
        if (saved != null && FCMusicClip.IsValid(saved._clip))
        {
            StartTrack(saved, DEFAULT_TRANSITION);
        }
        else
        {
            PlayMusic();
        }
    }

    /// <summary>
    /// Starts the current track again when it is no longer playing (after the app was paused).
    /// </summary>
    public void ResumeMusic()
    {
        if (_current != null && _source != null && !_source.isPlaying && FCMusicClip.IsValid(_current._clip))
        {
            _source.Play();
        }
    }

    public void StopMusic()
    {
        if (_transition != null)
        {
            StopCoroutine(_transition);
            _transition = null;
        }
        if (_source != null)
        {
            _source.Stop();
        }
        _current = null;
    }

    /// <summary>
    /// Fades the current track out over time seconds and stops it.
    /// </summary>
    public void FadeMusic(float time)
    {
        if (_transition != null)
        {
            StopCoroutine(_transition);
        }
        _transition = StartCoroutine(FadeOutCor(time));
    }

    FCMusicClip GetMachineMusic()
    {
        if (_slotMachine != null && FCMusicClip.IsValid(_slotMachine._music))
        {
            return _slotMachine._music;
        }
        if (AudioPlayer.instance != null && AudioPlayer.instance._globalAudio != null)
        {
            return AudioPlayer.instance._globalAudio._lobbyMusic;
        }
        return null;
    }

    void SaveCurrent()
    {
        if (_current != null && _source.isPlaying)
        {
            _saved = _current;
        }
    }

    IEnumerator PlayAfterDelay(Track track, float delay)
    {
        yield return new WaitForSeconds(delay);
        StartTrack(track, DEFAULT_TRANSITION);
    }

    void StartTrack(Track track, float transitionDuration)
    {
        if (_transition != null)
        {
            StopCoroutine(_transition);
        }
        _current = track;
        if (AudioPlayer.instance != null)
        {
            AudioPlayer.instance._musicAudioSource = _source;
        }
        _transition = StartCoroutine(TransitionCor(track, transitionDuration));
    }

    float GetTargetVolume(Track track)
    {
        float settingsVolume = GameSettings.instance != null ? GameSettings.instance._soundSettings._musicVolume : 1f;
        return track._clip._volume * track._volume * settingsVolume;
    }

    IEnumerator TransitionCor(Track track, float duration)
    {
        float half = duration * 0.5f;
        if (_source.isPlaying && half > 0f)
        {
            yield return Fade(_source.volume, 0f, half);
        }

        _source.Stop();
        _source.clip = track._clip._audioClip;
        _source.outputAudioMixerGroup = track._clip._mixer;
        _source.loop = track._loop;
        float target = GetTargetVolume(track);
        _source.volume = half > 0f ? 0f : target;
        _source.Play();

        if (half > 0f)
        {
            yield return Fade(0f, target, half);
        }
        _transition = null;
    }

    IEnumerator FadeOutCor(float time)
    {
        if (_source.isPlaying && time > 0f)
        {
            yield return Fade(_source.volume, 0f, time);
        }
        _source.Stop();
        _current = null;
        _transition = null;
    }

    IEnumerator Fade(float from, float to, float time)
    {
        float elapsed = 0f;
        while (elapsed < time)
        {
            _source.volume = Mathf.Lerp(from, to, elapsed / time);
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        _source.volume = to;
    }
}
