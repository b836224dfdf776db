/*
 * Links the counter to the shared manager entry for the slot's ProgressiveLite tournament key, or
 * seeds it with a fixed 1,000,000 when there is no key.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class JackpotCounterLite : MonoBehaviour
{
    public JackpotCounter _counter;
    ProgressiveLite _progLite;

    void Start()
    {
        _progLite = SlotMachine.instance._model.GetCustomMechanics<ProgressiveLite>();

        if(!string.IsNullOrEmpty(_progLite._tourneyKey))
        {
            JackpotCounterManager.instance.SetCounter(_progLite._tourneyKey, _counter);
        }
        else
        {
            _counter.AddToCounter(1000000);
        }
    }
}
