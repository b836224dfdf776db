/*
 * Adds the warp target index and the warp jump tuning to the node config.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[CreateAssetMenu]
public class DiceGameBoardNodeFastForwardConfig : DiceGameBoardNodeConfig {
    public int _fastForwardIndex;
    public float _fastForwardJumpPower;
    public float _fastForwardJumpTime;
}
