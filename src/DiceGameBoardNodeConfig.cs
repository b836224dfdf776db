/*
 * Per-node jump settings, used when the player leaves this node.
 */
using UnityEngine;

[CreateAssetMenu]
public class DiceGameBoardNodeConfig : ScriptableObject {
    public float _jumpPower;
    public float _jumpTime;
}
