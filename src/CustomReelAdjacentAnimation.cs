/*
 * Moves and scales the slot machine's reel holder for this layout while the component lives, and
 * additively loads a named scene in Awake. On destroy it puts back the captured position and scale
 * and unloads that same scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Placeholder class, because we can't add Scene to CustomMechanicsBase on asset side. Asset: CustomReelPositionAdjacent
/// </summary>
public class CustomReelAdjacentAnimation : MonoBehaviour
{
	public Vector3 _reelPos;
	public Vector3 _reelPosTablet;
	public bool _lerp;
    public Vector3 _reelScaleAdjustment = Vector3.one;
    public Vector3 _reelScaleAdjustmentTablet = Vector3.one;


	private SlotMachine _slotMachine;
	private Vector3 _oldPos;
	private Vector3 _oldScale;
    private Transform _animation;

	private void Awake()
	{
        _slotMachine = SlotMachine.instance;
		_oldPos = _slotMachine._reelsHolder.localPosition;
        _oldScale = _slotMachine._reelsHolder.localScale;

        Vector3 newPos = _reelPosTablet;
		Vector3 newScale = _reelScaleAdjustmentTablet;
		// With lerping, a ratio of 0 gives the widescreen values and 1 gives the tablet values, so
		// 0.5 lands halfway between them. Without lerping, the widescreen flag picks between the
		// two sets.
		if (_lerp)
		{
			float lerpRatio = AspectRatioScaler.GetLerpRatio(true);
			newPos = Vector3.Lerp(_reelPos, _reelPosTablet, lerpRatio);
			newScale = Vector3.Lerp(_reelScaleAdjustment, _reelScaleAdjustmentTablet, lerpRatio);
		}
		else
		{
			if (Brain._widescreen)
			{
				newPos = _reelPos;
				newScale = _reelScaleAdjustment;
			}
		}
		_slotMachine._reelsHolder.localPosition = newPos;
		_slotMachine._reelsHolder.localScale = newScale;

        SceneManager.LoadScene("sonic objects", LoadSceneMode.Additive);
	}

	private void OnDestroy()
	{
		_slotMachine._reelsHolder.localPosition = _oldPos;
		_slotMachine._reelsHolder.localScale = _oldScale;

        if (_animation != null)
        {
            Destroy(_animation.gameObject);
        }

        SceneManager.UnloadScene("sonic objects");
	}
}
