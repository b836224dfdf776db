/*
 * Holds only serialized references to sound and music clips, grouped under inspector headers, plus
 * one lookup. GetSoundForPrize is the only logic: it maps a prize type to a clip through
 * _prizeSounds. Everything else is data set in the inspector.
 */
using System;
using UnityEngine;

/// <summary>
/// The game-wide sound set: default machine sounds, lobby and UI sounds, win tune tables and the
/// voice-over pack. AudioPlayer takes it from GameSettings once loading is done.
/// </summary>
public class AudioPlayerGlobalAudio : MonoBehaviour
{
    /// <summary>
    /// VoPack has a single member, Male; no field here uses this type, and _voPack is an
    /// AudioVoPack instead.
    /// </summary>
    public enum VoPack
    {
        Male
    }

    /// <summary>
    /// Serializable so that the _prizeSounds array shows and saves its entries in the inspector;
    /// each entry pairs one prize type with one clip.
    /// </summary>
    [Serializable]
    public class PrizeSound
    {
        public TreasurePrizeType _type;
        public FCSoundClip _sound;
    }

    /// <summary>
    /// Header only groups fields in the inspector and changes neither field names nor serialized
    /// data.
    /// </summary>
    [Header("Voice over")]
    public AudioVoPack _voPack;

    [Header("Music")]
    public FCMusicClip _lobbyMusic;
    public FCMusicClip _inGameAmbience;
    public FCMusicClip _bonusMusicClip;
    public FCMusicClip _freeSpinsBgm;
    public FCSoundClip _lobbyAmbience;
    public FCSoundClip _bonusEntranceBgm;
    public FCSoundClip _unlockMusic;

    [Header("UI")]
    public FCSoundClip _uiButtonClick;
    public FCSoundClip _windowOpen;
    public FCSoundClip _windowClose;
    public FCSoundClip _menuSlideOpenIn;
    public FCSoundClip _menuSlideClosedOut;
    public FCSoundClip _unlockPopUp;
    public FCSoundClip _dailyBonusCounter;

    [Header("Coins")]
    public FCSoundClip _coinBurstSound;
    public FCSoundClip _coinBurstSound2;
    public FCSoundClip _coinRainSound;
    public FCSoundClip _coinRainSound2;
    public FCSoundClip[] _coinHit;
    public FCSoundClip _lobbyCoinLoop;
    public FCSoundClip _coinAccentLoop;
    public FCSoundClip _coinAccentEnd;
    /// <summary>
    /// Read by GetSoundForPrize. Several entries may share a type, but only the first of them is
    /// ever returned.
    /// </summary>
    public PrizeSound[] _prizeSounds;

    [Header("Wins")]
    public FCSoundClip _bigWinSound;
    public FCSoundClip _bigWinShowSound;
    public FCSoundClip[] _winLineWoosh;
    /// <summary>
    /// Three tables of ranged win sounds, whose range type comes from GenericBigWinSounds.
    /// </summary>
    public GenericBigWinSounds.RangedSound[] _rangedWinSounds;
    public GenericBigWinSounds.RangedSound[] _rangedBigWinSounds;
    public GenericBigWinSounds.RangedSound[] _ranged5OAKSounds;

    [Header("Reels")]
    public FCSoundClip _defaultReelStart;
    public FCSoundClip[] _defaultReelSpinLoops;
    public FCSoundClip[] _normal_stop_random;
    public FCSoundClip[] _defaultBonusSymbolHits;
    public FCSoundClip[] _defaultScatterSymbolHits;
    public FCSoundClip _defaultWildSymbolHit;
    public FCSoundClip _defaultToScatterSound;
    public FCSoundClip _defaultToBonusSound;
    public FCSoundClip _lights_SFX_Riser_1;
    public FCSoundClip _lights_SFX_Riser_2;
    public FCSoundClip _lights_SFX_Riser_3;
    public FCSoundClip _lights_SFX_Riser_4;
    public FCSoundClip _lights_riser_end;
    public FCSoundClip _lights_bonus_trigger;
    public FCSoundClip _lights_normal_stop;
    public FCSoundClip _lights_shing;
    public FCSoundClip _lights_nudge_1;
    public FCSoundClip _lights_nudge_2;
    public FCSoundClip _lights_nudge_3;
    public FCSoundClip _lights_nudge_4;
    public FCSoundClip _lights_nudge_5;
    public FCSoundClip _lights_rumble;
    public FCSoundClip _lights_rumble_v2;
    public FCSoundClip _lights_rumble_v3;
    public FCSoundClip _lights_cascade;

    [Header("Bonus games")]
    public FCSoundClip[] _goodPickSounds;
    public FCSoundClip _twinkle;
    public FCSoundClip _startBurst;
    public FCSoundClip _prizeSpinWhoosh;
    public FCSoundClip[] _prizeSpinnerTones;
    public FCSoundClip _prizeSelectSound;
    public FCSoundClip _prizeWinSound;
    public FCSoundClip[] _selectionsRemainingVO;

    /// <summary>
    /// The sound set for a prize type, or null when the type has none.
    /// </summary>
    public FCSoundClip GetSoundForPrize(TreasurePrizeType type)
    {
        // A null array, a null entry and a type with no entry all end in null. The scan is linear
        // and stops at the first entry whose _type matches, so with two entries for
        // CoinVariableAmount the earlier one is returned.
        if (_prizeSounds != null)
        {
            for (int i = 0; i < _prizeSounds.Length; i++)
            {
                if (_prizeSounds[i] != null && _prizeSounds[i]._type == type)
                {
                    return _prizeSounds[i]._sound;
                }
            }
        }
        return null;
    }
}
