/*
 * Holds small animation helpers: a static feature-flag mask, a component that plays, stops or
 * skips an Animator and turns listener events into completion, destroy and general callbacks, and
 * a component that waits for the slot machine instance and then silences a sibling sound-event
 * component around machine loading and daily wheel windows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameGenieHelper
{
	[Flags]
	public enum Feature
	{
		Promos = 0x1,
		Quests = 0x2,
		DailyChallenges = 0x4,
		FreeSpins = 0x8,
		BonusGames = 0x10,
		BigWins = 0x20
	}

	public static string _originalThemeId;

	public static string _replaceThemeId;

	public static Feature _disabledFeatures;

	/// <summary>
	/// True when any bit of the given mask is set in _disabledFeatures, so Promos|Quests (0x3)
	/// counts as disabled if either of the two is.
	/// </summary>
	public static bool IsFeatureDisabled(Feature features)
	{
		return (_disabledFeatures & features) != 0;
	}

	public static string ReplaceTournamentTheme(string text)
	{
		return text;
	}

	public static string RestoreTournamentTheme(string text)
	{
		return text;
	}
}
public class GenericAnimation : MonoBehaviour
{
	public Action<string> OnComplete;

	public Action<string> OnEvent;

	public string _completedEventName = "Completed";

	public AnimationEventsListener _eventListener;

	public Animator _animator;

	public bool _destroyOnCompletion = true;

	/// <summary>
	/// Subscribes only here, so a listener assigned after Awake is not hooked up by this class.
	/// </summary>
	private void Awake()
	{
		if (_eventListener != null)
		{
			_eventListener.OnEventReceived += HandleEvent;
		}
	}

	public void Play()
	{
		if (_animator != null)
		{
			_animator.enabled = true;
		}
	}

	public void Stop()
	{
		if (_animator != null)
		{
			_animator.enabled = false;
		}
	}

	public void SkipToEnd()
	{
		if (_animator != null)
		{
			// Layer 0 is the base layer; replaying its current state at
			// normalized time 1 jumps straight to its last frame.
			AnimatorStateInfo currentAnimatorStateInfo = _animator.GetCurrentAnimatorStateInfo(0);
			_animator.Play(currentAnimatorStateInfo.fullPathHash, -1, 1f);
		}
	}

	/// <summary>
	/// The completion name and "Destroy" are exclusive branches, so a completion event does not
	/// destroy the object; every event, those two included, is then forwarded to OnEvent, even
	/// after Destroy is requested, since Unity defers destruction to the end of the frame.
	/// </summary>
	public void HandleEvent(string eventName)
	{
		if (eventName == _completedEventName)
		{
			if (OnComplete != null)
			{
				OnComplete(eventName);
			}
		}
		else if (eventName == "Destroy" && _destroyOnCompletion)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		if (OnEvent != null)
		{
			OnEvent(eventName);
		}
	}
}
public class GenericAnimationSoundEvent : MonoBehaviour
{
	public AnimationEventsListener _eventListener;

	public FCSoundClip _sound;

	public bool _dontPlaySound;

	public string _eventName = "PlaySound";

	public AudioSource _soundSource { get; private set; }

	private void Awake()
	{
	}

	public void HandleEvent(string s)
	{
	}
}
public class GenericAnimationSoundEventStop : MonoBehaviour
{
	private GenericAnimationSoundEvent _event;

	/// <summary>
	/// Polls once per frame until SlotMachine.instance exists, because the handlers below subscribe
	/// to it; _event is looked up only after that wait.
	/// </summary>
	private System.Collections.IEnumerator Start()
	{
		while (SlotMachine.instance == null)
		{
			yield return 1;
		}
		SlotMachine.instance.OnEarlyLoad += OnEnterSlotMachine;
		DailyWheelWindow.OnWheelOpen += MuteSoundTemporarily;
		DailyWheelWindow.OnWheelClose += UnmuteSound;
		_event = GetComponent<GenericAnimationSoundEvent>();
	}

	private void OnEnterSlotMachine()
	{
		if (_event != null && _event._soundSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(_event._soundSource, 0.2f, 0f, 0f, false, true);
		}
	}

	private void MuteSoundTemporarily()
	{
		_event._dontPlaySound = true;
		if (_event != null && _event._soundSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(_event._soundSource, 0.2f, 0f, 0f, false, true);
		}
	}

	private void UnmuteSound()
	{
		_event._dontPlaySound = false;
	}

	private void OnDestroy()
	{
		if (SlotMachine.instance != null)
		{
			SlotMachine.instance.OnEarlyLoad -= OnEnterSlotMachine;
		}
		DailyWheelWindow.OnWheelOpen -= MuteSoundTemporarily;
		DailyWheelWindow.OnWheelClose -= UnmuteSound;
	}
}
