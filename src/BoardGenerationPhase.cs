using UnityEngine;

/// <summary>
/// Final is 0, so unset fields of this type hold Final.
/// </summary>
public enum BoardGenerationPhase
{
    Final,     // The final board used after any cascades
    MidOutcome, // The intermediate board with cascade symbols, but before cascades and feature removal have been applied
}
