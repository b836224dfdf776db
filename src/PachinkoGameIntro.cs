/*
 * Looks up the PachinkoGame on the same GameObject during Awake and keeps it.
 */
using UnityEngine;
using DG.Tweening;

public class PachinkoGameIntro : MonoBehaviour
{
	PachinkoGame _pachinko;

	void Awake()
	{
		_pachinko = GetComponent<PachinkoGame>();
	}

	void OnStart(PachinkoGame game)
	{
	}

	void OnExit()
	{
	}
}
