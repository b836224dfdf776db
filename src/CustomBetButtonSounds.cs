using UnityEngine;

/// <summary>
/// The sound a theme's bet button plays on a press.
/// </summary>
public class CustomBetButtonSounds : MonoBehaviour
{
	public FCSoundClip _singleSound;
}
