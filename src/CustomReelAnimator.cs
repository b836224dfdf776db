/*
 * Instantiates the configured reel animator prefab beside the reel holder, under its parent, and
 * sets it up. On destroy it removes the game object of the slot machine's reel holder animator,
 * not the local _reelAnimator reference.
 */
using UnityEngine;

/// <summary>
/// Placeholder class, because we can't add Scene to CustomMechanicsBase on asset side. Asset: CustomReelPositionAdjacent
/// </summary>
public class CustomReelAnimator : MonoBehaviour
{
    [SerializeField]
    private ReelAnimator _reelAnimatorPrefab;

	private ReelAnimator _reelAnimator;
	private SlotMachine _sm;

    private void Awake()
    {
		_sm = SlotMachine.instance;
	    SetupReelAnimator();
    }

	private void OnDestroy()
    {
		ResetReelAnimator();
    }

	private void SetupReelAnimator()
	{
		if (_reelAnimatorPrefab != null)
        {
			Transform animatorTr = FCUtils.InstantiateAsChild(_reelAnimatorPrefab.transform, _sm._reelsHolder.parent, true);
            
            _reelAnimator = animatorTr.GetComponent<ReelAnimator>();
			_reelAnimator.SetUpAnimator();
		}
	}

	private void ResetReelAnimator()
    {
        if (_sm != null && _sm._reelHolderAnimator != null)
        {
            Destroy(_sm._reelHolderAnimator.gameObject);
        }
    }
}
