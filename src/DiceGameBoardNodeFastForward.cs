/*
 * Node that warps the player further along the path. At roll time it rewrites the saved position;
 * on landing it plays the warp jump.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class DiceGameBoardNodeFastForward : DiceGameBoardNode {
    public FCSoundClip _warpSound;

    private DiceGameBoardNodeFastForwardConfig _myConfig;
    
    public override void Init(int index, UnityEngine.Transform root, DiceGameBoardNodeConfig config) {
        base.Init(index, root, config);
        // Null unless the config is the fast-forward subtype; the board picks this prefab only for
        // that config type.
        _myConfig = config as DiceGameBoardNodeFastForwardConfig;
    }
    
    public override void OnPlayerLandModel(DiceGameBoard board, DiceGameManager.DiceGameSave saveData) {
        base.OnPlayerLandModel(board, saveData);
        // Moves the saved position to the warp target before the player visibly gets there.
        saveData._nodeIndex = _myConfig._fastForwardIndex;
    }
    
    public override void OnPlayerLand(DiceGameBoard board, DiceGameBoardPlayer player) {
        base.OnPlayerLand(board, player);
        AudioPlayer.instance.PlaySoundEffect(_warpSound, 0.5f);
        board.MovePlayerToNodeDirect(_myConfig._fastForwardIndex, _myConfig._fastForwardJumpPower, _myConfig._fastForwardJumpTime, 0.5f);
    }
}
