using UnityEngine;

/// <summary>
/// Marks a symbol animation whose parts keep animating smoothly from one payline to the next
/// instead of restarting with every line.
/// </summary>
public class SmoothPaylineAnimationParts : MonoBehaviour
{
}
