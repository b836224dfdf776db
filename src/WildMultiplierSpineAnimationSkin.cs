/*
 * When enabled, reads the last spin's _mechanicKey value and picks a skin: "default", or "x" plus
 * the value when it exceeds 1, so 3 gives "x3". If skin objects exist, they are toggled by
 * comparing entries of _animationNamesMult with that name. Otherwise each skeleton gets the skin,
 * is reset, and loops its animation from the chosen name array.
 */
using UnityEngine;

public class WildMultiplierSpineAnimationSkin : MonoBehaviour
{
	public SkeletonAnimation[] _animations;
	public GameObject[] _skinObjects;
	public string[] _animationNamesMult;	// animation names to set for each skeleton.
	public string[] _animationNamesNormal;	// animation names to set for each skeleton.
	public string _mechanicKey;

	private void OnEnable()
	{
		if(SlotMachine.instance._lastSpinResultSummary != null)
		{
			float wmResult;
			SlotMachine.instance._lastSpinResultSummary.TryGetMechanicData(_mechanicKey, out wmResult);

			string skinName = "default";
			string[] animNames = _animationNamesNormal;
			if(wmResult > 1)
			{
				skinName = "x" + wmResult;
				animNames = _animationNamesMult;
			}

			if(_skinObjects.Length > 0)
			{
				for(int i = 0; i < _animationNamesMult.Length; i++)
				{
					if(_animationNamesMult[i] == skinName)
					{
						_skinObjects[i].SetActive(true);
					}
					else
					{
						_skinObjects[i].SetActive(false);
					}
				}
			}
			else
			{
				for(int i = 0; i < _animations.Length; i++)
				{
					// Reset follows the initialSkinName change so the skeleton is rebuilt with the
					// new skin before its animation is set.
					_animations[i].initialSkinName = skinName;
					_animations[i].Reset();

					if(animNames != null && i < animNames.Length) {
						_animations[i].state.SetAnimation(0, animNames[i], true);
					}
				}
			}
		}
	}
}
