/*
 * Holds the UI layer's name and looks up the indices of four engine layers by name, once, when the
 * class is first used.
 */
using UnityEngine;

/// <summary>
/// The engine layers the game draws on.
/// </summary>
public static class Layers
{
    public const string ui = "UI";

    /// <summary>
    /// NameToLayer returns the layer's index, or -1 when the project has no layer with that name;
    /// the same holds for the three lines below.
    /// </summary>
    public static readonly int symbolsLayerMask = LayerMask.NameToLayer("Symbols");
    public static readonly int reelsOverlayLayerMask = LayerMask.NameToLayer("ReelsOverlay");
    public static readonly int scene3dMidId = LayerMask.NameToLayer("Scene3dMid");
    public static readonly int scene3dAboveId = LayerMask.NameToLayer("Scene3dAbove");
}
