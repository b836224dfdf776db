using Spine.Unity;
using UnityEngine;

/// <summary>
/// The monkey standing beside the Super Monkey reels: it reacts to bonus points, plays the bonus
/// intro when the bonus triggers and the second outro when hero selection ends.
/// </summary>
public class MonkeyController : MonoBehaviour
{
	public SkeletonAnimation _skeleton;
	public string _idleAnim = "idle";
	public string _reactAnim = "react";
	public string _bonusIntroAnim = "bonus_intro";
	public string _bonusOutro2Anim = "bonus_outro2";

	private void Play(string anim)
	{
		if (_skeleton == null || _skeleton.state == null || string.IsNullOrEmpty(anim))
		{
			return;
		}
		_skeleton.state.SetAnimation(0, anim, false);
		_skeleton.state.AddAnimation(0, _idleAnim, true, 0f);
	}

	public void PlayReact()
	{
		Play(_reactAnim);
	}

	public void PlayBonusIntro()
	{
		Play(_bonusIntroAnim);
	}

	public void PlayBonusOutro2()
	{
		Play(_bonusOutro2Anim);
	}
}
