using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A theme's land animations, one entry per symbol, kept on the theme's specific UI object.
/// </summary>
public class SymbolLandAnimationContainer : MonoBehaviour
{
	public List<SymbolLandAnimation.AnimationEntry> _animations = new List<SymbolLandAnimation.AnimationEntry>();
}
