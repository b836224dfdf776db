/*
 * Holds one map step's objects and the animations that the map triggers on them. These are the
 * barricade swap, overlay fade, key and sign animations, and the step sound. Awake collects the
 * overlay Images and builds one walk path per root from that root's child transforms.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class JailMapProgressBonusStep : MonoBehaviour
{

	public Transform _lockedTransform;
	public Transform _unlockedTransform;
	public GameObject _overlayRoot;
	private Image[] _overlayImages;
	public JailMapProgressBonusCharacter[] _zombies;
	public GameObject _staticBarricade;
	public GameObject _barricadeAnim;
	public bool _keyStep;
	public SkeletonAnimation _keyAnim;
	public GameObject _staticMultSign;
	public string _idleAnimName;
	public string _winAnimName;
	public SkeletonAnimation _signAnim;
	public string _signIdleAnimName;
	public string _signWinAnimName;

	public GameObject[] _walkPointsRoot;
	/// <summary>
	/// Filled in Awake, one list per walk root. It stays null when no roots are set.
	/// </summary>
	public List<Transform>[] _walkPoints;

	public FCSoundClip _stepSfx;
	public bool _useCustomKeySfxDelay;
	public float _customKeySfxDelay;

	private void Awake()
	{
		_overlayImages = _overlayRoot.GetComponentsInChildren<Image>();

		//We use root objects in order to return a list of transforms
		if (_walkPointsRoot != null && _walkPointsRoot.Length > 0)
		{
			_walkPoints = new List<Transform>[_walkPointsRoot.Length];
			for (int i = 0; i < _walkPointsRoot.Length; i++)
			{
				_walkPoints[i] = new List<Transform>();
				// The results include the root itself and come in hierarchy order, which becomes
				// the order of the waypoints.
				_walkPointsRoot[i].GetComponentsInChildren<Transform>(_walkPoints[i]);
				// Loops backwards so that removing the root does not shift the entries still to be
				// checked.
				for (int j = _walkPoints[i].Count - 1; j >= 0; j--)
				{
					if (_walkPoints[i][j] == _walkPointsRoot[i].transform)
					{
						_walkPoints[i].Remove(_walkPoints[i][j]);
					}
				}
			}
		}
	}

	public void KeyStepIdleAnim()
	{
		_keyAnim.state.SetAnimation(0, _idleAnimName, false);
		_signAnim.state.SetAnimation(0, _signIdleAnimName, false);
	}

	public IEnumerator KeyStepWinAnim(float delay)
	{
		PlayStepSfx();
		// When the flag is set, the custom delay replaces the caller's delay. The sound plays at
		// once, and the animations start after the delay.
		delay = _useCustomKeySfxDelay ? _customKeySfxDelay : delay;
		yield return new WaitForSeconds(delay);
		_keyAnim.state.SetAnimation(0, _winAnimName, false);
		_signAnim.state.SetAnimation(0, _signWinAnimName, false);
	}

	public void AnimateBarricade()
	{
		// Swaps the static barricade for its animated version.
		_staticBarricade.SetActive(false);
		_barricadeAnim.SetActive(true);
	}

	public void DisableBarricade()
	{
		_staticBarricade.SetActive(false);
		_barricadeAnim.SetActive(false);
	}

	public void DisableOverlays()
	{
		_overlayRoot.SetActive(false);
	}

	public void FadeOverlay()
	{
		// Fades every overlay Image to zero alpha over 0.5s. The objects themselves stay active.
		for (int i = 0; i < _overlayImages.Length; i++)
		{
			_overlayImages[i].DOFade(0, 0.5f);
		}
	}

	public void PlayStepSfx()
	{
		// Plays the step sound only when a valid clip is assigned.
		if (FCSoundClip.IsValid(_stepSfx))
			AudioPlayer.instance.PlaySoundEffect(_stepSfx);
	}

}
