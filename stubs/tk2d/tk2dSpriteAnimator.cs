// Stand-in for 2D Toolkit (tk2dSpriteAnimator): plays and stops the sprite's clip; no frames are shipped.
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	private bool _playing;
	private int _currentFrame;

	public bool Playing
	{
		get { return _playing; }
	}

	/// <summary>Plays the default clip from where it stands.</summary>
	public void Play()
	{
		_playing = true;
	}

	public void StopAndResetFrame()
	{
		_playing = false;
		_currentFrame = 0;
	}
}
