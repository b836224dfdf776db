/*
 * Snaps the player to the saved node's position, with no animation.
 */
using DG.Tweening;
using UnityEngine;

public class DiceGameBoardPlayer : MonoBehaviour {
    public void Init(DiceGameManager.DiceGameSave saveData, DiceGameBoardNode[] nodes) {
        transform.position = nodes[saveData._nodeIndex].transform.position;
    }
}
