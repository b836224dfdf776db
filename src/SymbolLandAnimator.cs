using UnityEngine;

/// <summary>
/// An effect played on a symbol when it lands, lasting _duration seconds.
/// </summary>
public class SymbolLandAnimator : MonoBehaviour
{
	public float _duration = 1f;
}
