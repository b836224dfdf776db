using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the theme's land animations after the reels stop: every visible symbol with an entry in
/// the theme's SymbolLandAnimationContainer gets its animator, and the step waits for the longest
/// one.
/// </summary>
public class SymbolLandAnimation : MonoBehaviour
{
	[Serializable]
	public class AnimationEntry
	{
		public SymbolValue _symbolValue;
		public SymbolLandAnimator _animation;

		/// <summary>
		/// The symbol tutorial does not use this animation.
		/// </summary>
		public bool _ignoreForMachineSymbolTutorial;
	}

	public IEnumerator OnReelsStopBlocking()
	{
		SymbolLandAnimationContainer container = SlotMachine.instance.GetMechanicsView<SymbolLandAnimationContainer>();
		if (container == null || container._animations.Count == 0)
		{
			yield break;
		}

		List<GameObject> playing = new List<GameObject>();
		float longest = 0f;
		for (int reel = 0; reel < ReelManagerView.instance._NumReels; reel++)
		{
			ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(reel);
			for (int row = 0; row < symbols.Length; row++)
			{
				AnimationEntry entry = container._animations.Find(e => e._symbolValue == symbols[row]._SymbolValue && e._animation != null);
				if (entry == null)
				{
					continue;
				}
				SymbolLandAnimator animator = Instantiate(entry._animation, symbols[row]._SymbolRoot);
				animator.transform.localPosition = Vector3.zero;
				animator.gameObject.SetActive(true);
				playing.Add(animator.gameObject);
				longest = Mathf.Max(longest, animator._duration);
			}
		}

		if (playing.Count == 0)
		{
			yield break;
		}
		yield return new WaitForSeconds(longest);
		for (int i = 0; i < playing.Count; i++)
		{
			if (playing[i] != null)
			{
				Destroy(playing[i]);
			}
		}
	}
}
