/*
 * Base board node that keeps its config and index, and sits at the slot transform it is given.
 * Subclasses override the roll-time model hook and the landing hook.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class DiceGameBoardNode : MonoBehaviour {
    public GameObject _landFx;
    public float _landFxDelay;
    public float _landFxAnimTime;

    public DiceGameBoardNodeConfig _config { get; private set; }
    public int _nodeIndex { get; private set; }

    public virtual void Init(int index, Transform root, DiceGameBoardNodeConfig config) {
        _config = config;
        _nodeIndex = index;
        transform.SetParent(root);
        transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Runs at roll time, before any animation; the base node changes nothing.
    /// </summary>
    public virtual void OnPlayerLandModel(DiceGameBoard board, DiceGameManager.DiceGameSave saveData) {
    }
    
    public virtual void OnPlayerLand(DiceGameBoard board, DiceGameBoardPlayer player) {
        if (_landFx != null) {
            // Shows the landing effect after _landFxDelay and hides it _landFxAnimTime later, for
            // example on at 0.2 s and off at 1.2 s.
            HelperMethods.CallAfterDelay(() => _landFx.SetActive(true), _landFxDelay, false);
            HelperMethods.CallAfterDelay(() => _landFx.SetActive(false), _landFxDelay + _landFxAnimTime, false);
        }
    }
}
