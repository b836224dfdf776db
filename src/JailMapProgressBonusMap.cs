/*
 * Sets up the jail map for a progress step and plays that step's reveal. Init hides the fog past
 * each passed key step and clears barricades, overlays and zombies on earlier steps. It then gives
 * the current step to PlayStep. On a key step, the player characters are hidden and the key
 * animation is shown. On other steps, the characters are placed at the end of the previous step's
 * walk path, and AnimateStepCor can run the barricade break, win poses, walk and overlay fade.
 * _fogObjects pairs by index with _keySteps, and each entry of _playerChars pairs by index with a
 * walk path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Derived from the MapProgressBonusMap
/// Used to animate and progress through the gameData so we don't need multiple MapProgressBonusMap script derivatives
/// </summary>
public class JailMapProgressBonusMap : MapProgressBonusMap
{

	public GameObject[] _fogObjects;
	public Animator _fogAnimator;
	public int[] _keySteps;
	public JailMapProgressBonusCharacter[] _playerChars;
	public JailMapProgressBonusStep[] _steps;

	public GameObject _overlayButton;
	public float _preAnimDelay = 1;
	public float _destroyBarricadeDelay = 1;
	public float _moveStepDelay = 1;
	public float _characterMoveDuration = 2;

	public override void Init(int currentStep, bool doRevealAnim)
	{
		//Want to make sure the end state is displayed when state is -1
		if (currentStep == -1)
			currentStep = _steps.Length - 1;

		// Fog i is hidden only once the current step is past _keySteps[i]. For example, with
		// _keySteps {3,7} and currentStep 5, only fog 0 is hidden.
		for (int i = 0; i < _fogObjects.Length; i++)
		{
			if (currentStep > _keySteps[i])
			{
				_fogObjects[i].SetActive(false);
			}
		}

		// Steps after the current one are skipped, so they keep their scene defaults.
		for (int i = 0, count = _steps.Length; i < count; i++)
		{
			if (i > currentStep)
				continue;

			if (i == currentStep)
			{
				PlayStep(currentStep, doRevealAnim);
			}
			else
			{
				_steps[i].DisableOverlays();
				_steps[i].DisableBarricade();
				if (_steps[i]._zombies != null && _steps[i]._zombies.Length > 0)
				{
					for (int z = 0; z < _steps[i]._zombies.Length; z++)
					{
						_steps[i]._zombies[z].gameObject.SetActive(false);
					}
				}

			}
		}

		// The overlay button is shown only when no reveal animation plays.
		_overlayButton.SetActive(!doRevealAnim);

		// From() makes the map grow from half scale to its current scale over 0.3s.
		transform.DOScale(0.5f, 0.3f).From();

	}

	private void PlayStep(int currentStep, bool doAnim)
	{
		if (_steps[currentStep]._keyStep)
		{
			if (_steps[currentStep]._staticMultSign != null)
				_steps[currentStep]._staticMultSign.SetActive(false);

			for (int c = 0; c < _playerChars.Length; c++)
			{
				_playerChars[c].gameObject.SetActive(false);
			}

			_steps[currentStep]._keyAnim.gameObject.SetActive(true);
			if (!doAnim)
			{
				_steps[currentStep].KeyStepIdleAnim();
			}
			else
			{
				// Tells the fog animator which step was reached before the key win animation
				// starts.
				_fogAnimator.SetInteger("Step", currentStep);
				StartCoroutine(_steps[currentStep].KeyStepWinAnim(_preAnimDelay));
			}
		}
		else
		{
			// Step 0 has no previous path, so the characters keep their scene positions.
			if (currentStep > 0)
			{
				for (int c = 0; c < _playerChars.Length; c++)
				{
					JailMapProgressBonusCharacter character = _playerChars[c];
					// Character c stands at the end of path c of the previous step. Each step
					// therefore needs at least as many walk roots as there are player characters.
					List<Transform> waypoints = _steps[currentStep - 1]._walkPoints[c];
					character.transform.position = waypoints[waypoints.Count - 1].position;
					character.transform.rotation = waypoints[waypoints.Count - 1].rotation;
				}
			}

			if (!doAnim)
			{
				if (_steps[currentStep]._zombies != null && _steps[currentStep]._zombies.Length > 0)
				{
					for (int z = 0; z < _steps[currentStep]._zombies.Length; z++)
					{
						_steps[currentStep]._zombies[z].IdleCharacter();
					}
				}
			}
			else
			{
				StartCoroutine(AnimateStepCor(currentStep));
			}
		}
	}

	private IEnumerator AnimateStepCor(int step)
	{
		_steps[step].PlayStepSfx();
		yield return new WaitForSeconds(_preAnimDelay);
		_steps[step].AnimateBarricade();
		yield return new WaitForSeconds(_destroyBarricadeDelay);
		for (int c = 0; c < _playerChars.Length; c++)
		{
			_playerChars[c].WinCharacter();
		}
		for (int z = 0; z < _steps[step]._zombies.Length; z++)
        {
			_steps[step]._zombies[z].WinCharacter();
        }
		yield return new WaitForSeconds(_moveStepDelay);
		for (int c = 0; c < _playerChars.Length; c++)
		{
			// The walks start as separate coroutines, so all characters move at the same time.
			StartCoroutine(_playerChars[c].MoveCharacter(_steps[step]._walkPoints[c], _characterMoveDuration));
		}
		_steps[step].FadeOverlay();
		// Reads the step after the animated one, so an animated step must not be the last step. If
		// that next step is a key step, the characters are hidden once the walk time has passed,
		// and the key animation is shown idling.
		if (_steps[step + 1]._keyStep)
		{
			yield return new WaitForSeconds(_characterMoveDuration);

			for (int c = 0; c < _playerChars.Length; c++)
			{
				_playerChars[c].gameObject.SetActive(false);
			}

			if (_steps[step + 1]._staticMultSign != null)
				_steps[step + 1]._staticMultSign.SetActive(false);
			_steps[step + 1]._keyAnim.gameObject.SetActive(true);
			_steps[step + 1].KeyStepIdleAnim();
		}
	}

	public override void Hide()
	{
		// Shrinks the map quickly, then destroys the whole object when the tween completes.
		transform.DOScale(0.2f, 0.1f).OnComplete(() => Destroy(gameObject));
	}

	[ExecuteInEditMode]
	public void ShowLocked(bool locked)
	{
		// Switches each step between its locked and unlocked visuals.
		foreach (var step in _steps)
		{
			step._unlockedTransform.gameObject.SetActive(!locked);
			step._lockedTransform.gameObject.SetActive(locked);
		}
	}

}
