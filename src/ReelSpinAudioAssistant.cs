/*
 * Routes reel-spin sound effects and voice-overs for the ReelSpinManager on the same object. Start
 * creates empty state and waits frame by frame for SlotMachine.instance, then subscribes to its
 * reels-stopped event. That event starts a delayed coroutine that picks at most one voice-over
 * from the win ratio: a big-win line above the theme's big-win amount at index 0, otherwise a
 * five-of-a-kind line or a random exclamation above the reel list's exclamation threshold.
 * SetupSoundDict maps each ReelSpinSFX to clips from global audio, the global VO pack and theme
 * overrides, then publishes the map to ReelSpinInfo.sfxDict, which PotentiallyExtendSounds reads
 * to merge looping sounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

	[RequireComponent(typeof(ReelSpinManager))]
	public class ReelSpinAudioAssistant : MonoBehaviour
	{
		/// <summary>
		/// Optional hook, asked only on the exclamation path when five in a row was not won;
		/// returning true cancels the voice-over for this stop.
		/// </summary>
		public Func<bool> PlayingCustomStopSoundEvent;
		/// <summary>
		/// Empty from Start until SetupSoundDict replaces it, so lookups before setup find no keys.
		/// </summary>
		public Dictionary<ReelSpinSFX, List<FCSoundClip>> _sfxDict {get; set;}
		/// <summary>
		/// One-shot flag: the next reels-stopped voice-over is skipped and the flag is cleared.
		/// </summary>
		public bool _ignoreReelStopVoiceOversThisSpinTrigger {get; set;}
		/// <summary>
		/// One-shot delay; any positive value replaces the default 0.3 s for the next reels-stopped
		/// voice-over and is then reset to 0.
		/// </summary>
		[HideInInspector] public float _customVoDelay = 0;
		/// <summary>
		/// Sources registered through AddAudioSource and faded out and forgotten by StopAllSfx.
		/// </summary>
		private List<AudioSource> _sfxSources;
		private ReelSpinManager _reelSpinManager;
		
		// Use this for initialization
		void Start ()
		{
			_reelSpinManager = GetComponent<ReelSpinManager>();
			_sfxDict = new Dictionary<ReelSpinSFX, List<FCSoundClip>>();
			_sfxSources = new List<AudioSource>();
			// The slot machine singleton may not exist yet at Start, so subscription is deferred
			// until it does.
			StartCoroutine(WaitForSlotMachine());
		}
		
		private IEnumerator WaitForSlotMachine()
		{
			while (SlotMachine.instance == null)
			{
				// Yielding a plain value resumes the coroutine on the next frame.
				yield return 1;
			}
			GotSlotMachine();
		}
		
		private void GotSlotMachine()
		{
			// From here on, every reels-stopped event runs PlayReelStopVoiceOvers.
			SlotMachine.instance.OnReelsStopped += PlayReelStopVoiceOvers;
		}

		public void AddAudioSource(AudioSource source)
		{
			_sfxSources.Add(source);
		}

		public void RemoveAudioSource(AudioSource source)
		{
			// Removing a source that was never added does nothing.
			if (_sfxSources.Contains(source))
			{
				_sfxSources.Remove(source);
			}
		}
	
		/// <summary>
		/// Fades each registered source over 0.5 s, then clears the whole list at once rather than
		/// removing sources inside the loop.
		/// </summary>
		public void StopAllSfx() {
			
			int i = 0;
			int count = _sfxSources.Count;
			while(i < count) {

				AudioPlayer.instance.FadeAudioSource(_sfxSources[i], 0.5f);
				i++;
			}
			_sfxSources.Clear();
		}
		
		public void PlayReelStopVoiceOvers()
		{
			float delay = 0.3f;
			if (_customVoDelay > 0f)
			{
				delay = _customVoDelay;
				// For example, with _customVoDelay set to 1.2 this stop waits 1.2 s and the
				// following one waits 0.3 s again.
				_customVoDelay = 0f;
			}
			StartCoroutine(PlayReelStopVoiceOversCor(delay));
		}

		private IEnumerator PlayReelStopVoiceOversCor(float delay)
		{
			// Checked before the wait, so a skipped stop also skips the delay.
			if (_ignoreReelStopVoiceOversThisSpinTrigger)
			{
				_ignoreReelStopVoiceOversThisSpinTrigger = false;
				yield break;
			}

			//Big win shouldn't depend on a connection
			double ratio = SlotMachine.instance.GetWinRatio();

			// The ratio was read before this wait, so the value at the moment the reels stopped is
			// used even if it changes during the delay.
			yield return new WaitForSeconds (delay);
			
			// So we don't have a 2nd voice-over on top of the first time a FS is triggered.
			if ((SlotMachine.instance).WonFreeSpins() || SlotMachine.instance.WonMoreFreeSpins())
			{
				// Free-spin wins return here after the delay, so no reel-stop voice-over is played
				// for them.
				yield break;
			}		

			if (AudioPlayer.instance._globalVo != null) 
			{
				FCSoundClip voClip = null;

				float minWinForVo = SlotMachine.instance._themeConfig.GetBigWinAmount(0);
				// If the amount at index 0 is 10, a ratio of 12 takes the big-win branch, while a
				// ratio of exactly 10 falls through to the exclamation check.
				if(ratio > minWinForVo) 
				{
					int bigWinType = SlotMachine.instance._themeConfig.GetBigWinType((float)ratio);
					voClip = GetReelStopBigWinVO(bigWinType);
				} 
				else if(ratio > _reelSpinManager._reelSpinList._randomExclamationAmount) 
				{
					if (SlotMachine.instance.WonXInARow(5)) {
						voClip = AudioPlayer.instance._globalVo._lights_VO_five_of_a_kind;
						// Falls back to a random exclamation when the five-of-a-kind clip has no
						// audio assigned.
						if (voClip._audioClip == null) {
							voClip = AudioPlayer.instance._globalVo.GetRandomExclamation();
						}
					}
					else
					{
						if (PlayingCustomStopSoundEvent != null && PlayingCustomStopSoundEvent())
						{
							yield break;
						}

						voClip = AudioPlayer.instance._globalVo.GetRandomExclamation();
					}
				}

				// voClip stays null when the ratio is at or below both thresholds or when no clip
				// matches the big-win type.
				if (voClip != null) {
					AudioPlayer.instance.PlaySoundEffect(voClip, 0.0f);
				}
			}
		}

		/// <summary>
		/// Maps a BigWinType value to a short reel-stop voice-over; types not listed, or a missing
		/// VO pack, give null.
		/// </summary>
		public FCSoundClip GetReelStopBigWinVO(int winType)
		{
			FCSoundClip voClip = null;
			
			AudioVoPack globalVo = AudioPlayer.instance._globalVo;
			if(globalVo == null) 
			{
				return voClip;
			}
				
			switch(winType) 
			{
				case (int)BigWinType.Epic:
				{
					voClip = globalVo._lights_VO_epic_win;
				}
				break;
				case (int)BigWinType.Mega:
				{
					voClip = globalVo._lights_VO_mega_win;
				}
				break;
				case (int)BigWinType.Big:
				{
					if (_reelSpinManager.GetRandomPercent() < 0)
					{
						voClip = globalVo.GetRandomExclamation();
					}
					else
					{
						voClip = globalVo._lights_VO_big_win;
					}

				}
				break;
			}
			
			return voClip;
		}
		
		/// <summary>
		/// Converts a win ratio to a big-win type through the theme config and returns the longer
		/// big-win voice-over for it.
		/// </summary>
		public FCSoundClip GetBigWinVO(double winWager)
		{
			int bigWinType = SlotMachine.instance._themeConfig.GetBigWinType((float)winWager);
			return GetBigWinVO(bigWinType);
		}

		/// <summary>
		/// Unlike GetReelStopBigWinVO, returns the _bigWinVO clips; unlisted types or a missing VO
		/// pack give null.
		/// </summary>
		public FCSoundClip GetBigWinVO(int bigWinType)
		{
			AudioVoPack globalVo = AudioPlayer.instance._globalVo;
			if(globalVo != null) 
			{				
				switch(bigWinType) 
				{
					case (int)BigWinType.Epic:
					{
						return globalVo._bigWinVOEpic;
					}
					case (int)BigWinType.Mega:
					{
						return globalVo._bigWinVOMega;
					}
					case (int)BigWinType.Big:
					{
						return globalVo._bigWinVOBig;
					}
				}
			}
			
			return null;
		}

		public void PlayRandomExclamation(float delay = 0f)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalVo.GetRandomExclamation(), delay);
		}

		/// <summary>
		/// Needs AudioPlayer.instance and SlotMachine.instance set, and replaces _sfxDict wholesale
		/// each time it runs.
		/// </summary>
		public void SetupSoundDict()
		{
			AudioPlayerGlobalAudio globalAudio = AudioPlayer.instance._globalAudio;
			// NormalReelStop uses the random stop list when the single normal stop clip has no
			// audio, and ScatterLand falls back to the five nudge clips when no scatter hits are
			// defined.
			Dictionary<ReelSpinSFX, List<FCSoundClip>> sfxToSoundDict = new Dictionary<ReelSpinSFX, List<FCSoundClip>> ()
			{
				{ReelSpinSFX.Riser1, new List<FCSoundClip> {globalAudio._lights_SFX_Riser_1}},
				{ReelSpinSFX.Riser2, new List<FCSoundClip> {globalAudio._lights_SFX_Riser_2}},
				{ReelSpinSFX.Riser3, new List<FCSoundClip> {globalAudio._lights_SFX_Riser_3}},
				{ReelSpinSFX.Riser4, new List<FCSoundClip> {globalAudio._lights_SFX_Riser_4}},
				{ReelSpinSFX.BonusLand, globalAudio._defaultBonusSymbolHits.ToList ()},
				{ReelSpinSFX.ScatterTrigger, new List<FCSoundClip> {globalAudio._lights_bonus_trigger}},
				{ReelSpinSFX.NormalReelStop, globalAudio._lights_normal_stop._audioClip == null ? globalAudio._normal_stop_random.ToList () : new List<FCSoundClip> {globalAudio._lights_normal_stop}},
				{ReelSpinSFX.Shing, new List<FCSoundClip> {globalAudio._lights_shing}},
				{ReelSpinSFX.WildLand, new List<FCSoundClip> {globalAudio._defaultWildSymbolHit}},
				{ReelSpinSFX.Nudge1, new List<FCSoundClip> {globalAudio._lights_nudge_1}},
				{ReelSpinSFX.Nudge2, new List<FCSoundClip> {globalAudio._lights_nudge_2}},
				{ReelSpinSFX.Nudge3, new List<FCSoundClip> {globalAudio._lights_nudge_3}},
				{ReelSpinSFX.Nudge4, new List<FCSoundClip> {globalAudio._lights_nudge_4}},
				{ReelSpinSFX.Nudge5, new List<FCSoundClip> {globalAudio._lights_nudge_5}},
				{ReelSpinSFX.Rumble, new List<FCSoundClip> {globalAudio._lights_rumble}},
				{ReelSpinSFX.Cascade, new List<FCSoundClip> {globalAudio._lights_cascade}},
				{ReelSpinSFX.RiserEnd, new List<FCSoundClip> {globalAudio._lights_riser_end}},
				{ReelSpinSFX.RumbleV2, new List<FCSoundClip> {globalAudio._lights_rumble_v2}},
				{ReelSpinSFX.RumbleV3, new List<FCSoundClip> {globalAudio._lights_rumble_v3}},
				{ReelSpinSFX.ScatterLand, globalAudio._defaultScatterSymbolHits.Length > 0 ? globalAudio._defaultScatterSymbolHits.ToList() : new List<FCSoundClip> {globalAudio._lights_nudge_1, globalAudio._lights_nudge_2, globalAudio._lights_nudge_3, globalAudio._lights_nudge_4, globalAudio._lights_nudge_5}}
		
			};

			_sfxDict = sfxToSoundDict;

			AudioVoPack globalVo = AudioPlayer.instance._globalVo;
			if (globalVo != null)
			{
				_sfxDict.Add(ReelSpinSFX.VOBonus, new List<FCSoundClip> {globalVo._lights_VO_bonus});
				// Free spins reuse the same bonus voice-over clip as VOBonus.
				_sfxDict.Add(ReelSpinSFX.VOFreeSpins, new List<FCSoundClip> {globalVo._lights_VO_bonus});
				_sfxDict.Add(ReelSpinSFX.VOOneMore, new List<FCSoundClip> {globalVo._lights_VO_onemore});
				_sfxDict.Add(ReelSpinSFX.VOChance, new List<FCSoundClip> {globalVo._lights_VO_chance});
				_sfxDict.Add(ReelSpinSFX.VODoubleWildChance, new List<FCSoundClip> {globalVo._lights_VO_doublewildchance});
				_sfxDict.Add(ReelSpinSFX.VO1Bonus, new List<FCSoundClip> {globalVo._lights_VO_1_Bonus});
				_sfxDict.Add(ReelSpinSFX.VO2Bonus, new List<FCSoundClip> {globalVo._lights_VO_2_Bonus});
				_sfxDict.Add(ReelSpinSFX.VO3Bonus, new List<FCSoundClip> {globalVo._lights_VO_3_Bonus});
				_sfxDict.Add(ReelSpinSFX.VO4Bonus, new List<FCSoundClip> {globalVo._lights_VO_4_Bonus});
				_sfxDict.Add(ReelSpinSFX.VO5Bonus, new List<FCSoundClip> {globalVo._lights_VO_5_Bonus});
				_sfxDict.Add(ReelSpinSFX.VO6Bonus, new List<FCSoundClip> {globalVo._lights_VO_6_Bonus});
				_sfxDict.Add(ReelSpinSFX.VO7Bonus, new List<FCSoundClip> {globalVo._lights_VO_7_Bonus});
				_sfxDict.Add(ReelSpinSFX.VO8Bonus, new List<FCSoundClip> {globalVo._lights_VO_8_Bonus});
				_sfxDict.Add(ReelSpinSFX.VO9Bonus, new List<FCSoundClip> {globalVo._lights_VO_9_Bonus});
				_sfxDict.Add(ReelSpinSFX.VO10Bonus, new List<FCSoundClip> {globalVo._lights_VO_10_Bonus});
				_sfxDict.Add(ReelSpinSFX.VORetrigger, new List<FCSoundClip> {globalVo._lights_VO_Retrigger});
				_sfxDict.Add(ReelSpinSFX.VOTwoMore, new List<FCSoundClip> {globalVo._lights_VO_twomore});
				_sfxDict.Add(ReelSpinSFX.VOBonusToWild, new List<FCSoundClip> {globalVo._lights_VO_bonus_to_wild});
			}
			else
			{
				// Without a VO pack the scatter trigger and VO keys hold null lists, so a key
				// being present does not mean clips exist.
				_sfxDict[ReelSpinSFX.ScatterTrigger] = null;
				_sfxDict.Add(ReelSpinSFX.VOBonus, null);
				_sfxDict.Add(ReelSpinSFX.VOOneMore, null);
				_sfxDict.Add(ReelSpinSFX.VOChance, null);
				_sfxDict.Add(ReelSpinSFX.VODoubleWildChance, null);
				_sfxDict.Add(ReelSpinSFX.VO1Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VO2Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VO3Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VO4Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VO5Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VO6Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VO7Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VO8Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VO9Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VO10Bonus, null);
				_sfxDict.Add(ReelSpinSFX.VORetrigger, null);
				_sfxDict.Add(ReelSpinSFX.VOTwoMore, null);
				_sfxDict.Add(ReelSpinSFX.VOBonusToWild, null);
			}

			//Make overrides. Any sound definitions in the theme config will override any previous settings
			SlotMachineThemeConfig themeConfig = SlotMachine.instance._themeConfig;
			if (themeConfig != null)
			{
				var overrides = themeConfig._sfxOverrides;
				if (overrides != null && overrides.Length > 0)
				{
					for (int i = 0, iLength = overrides.Length; i < iLength; i++)
					{
						// An override uses its clip array when it has entries, otherwise its
						// single clip wrapped in a list.
						var sound = overrides[i].clipArray == null || overrides[i].clipArray.Length == 0 ? new List<FCSoundClip> {overrides[i].clip} : overrides[i].clipArray.ToList();

						// Overrides replace defaults or add new keys; when two overrides name the
						// same sfx, the later one wins.
						if (_sfxDict.ContainsKey(overrides[i].sfx))
						{
							_sfxDict[overrides[i].sfx] = sound;
						}
						else
						{
							_sfxDict.Add(overrides[i].sfx, sound);
						}
					}
				}
			}
			
			// Hands the same dictionary instance to ReelSpinInfo's static field, so both read one
			// map.
			ReelSpinInfo.sfxDict = _sfxDict;
		}

		/// <summary>
		/// For each info whose sfx's first clip loops, absorbs the _sfxTime of the directly
		/// following infos that also contain that sfx with positive time, zeroing theirs. With
		/// times 1, 0.5, 0.5, 0 sharing one looping sfx, the first becomes 2.0, the next two 0, and
		/// the last stops the chain; zeroed infos are then skipped when the outer loop reaches
		/// them.
		/// </summary>
		public void PotentiallyExtendSounds(List<ReelSpinInfo> singleReelInfo)
		{
			for (int i = 0; i < singleReelInfo.Count; i++)
			{
				var info = singleReelInfo[i];
				if (info._sfx != null && info._sfx.Count > 0 && info._sfxTime > 0)
				{
					for (int j = 0; j < info._sfx.Count; j++)
					{
						if (_sfxDict.ContainsKey(info._sfx[j]))
						{
							var list = _sfxDict[info._sfx[j]];
							FCSoundClip sound = null;
							if (list.Count > 0)
							{
								sound = list[0];
							}
							else {
								// An sfx mapped to an empty list has no clip to test for looping,
								// so it is skipped.
								continue;
							}
							
							// Only the first clip's looping flag decides whether the sound is
							// extended.
							if (sound._looping)
							{
								for (int k = i + 1; k < singleReelInfo.Count; k++)
								{
									if (singleReelInfo[k]._sfxTime > 0 && singleReelInfo[k].ContainsSFX(info._sfx[j]))
									{
										info._sfxTime += singleReelInfo[k]._sfxTime;
										singleReelInfo[k]._sfxTime = 0f;
									}
									else
									{
										break;
									}
								}
							}
						}
					}
				}
			}
		}
	}
