using Spine.Unity;
using UnityEngine;

/// <summary>
/// One slot of the Sonic capture bar: it holds a captured animal (None when empty) and its
/// value, and rises when filled.
/// </summary>
public class AnimalContainer : MonoBehaviour
{
	public SkeletonAnimation _skeleton;
	public string _riseAnimation = "rise";
	public string _idleAnimation = "idle";
	public TextBoxProxy _valueText;

	public SymbolValue _symbolValue = SymbolValue.None;
	public double _value;

	public void PlayRiseSkeletonAnimation()
	{
		if (_skeleton == null || _skeleton.state == null)
		{
			return;
		}
		_skeleton.state.SetAnimation(0, _riseAnimation, false);
		if (!string.IsNullOrEmpty(_idleAnimation))
		{
			_skeleton.state.AddAnimation(0, _idleAnimation, true, 0f);
		}
	}
}
