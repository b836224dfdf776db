/*
 * Registers each configured custom spin's debug buttons on the first debug page at Start and
 * removes the same handlers on destroy, so the array must not change in between.
 */
using UnityEngine;

public class ForceCustomSpin : MonoBehaviour
{
    public CustomSpin[] _customSpins;

    private void Start()
    {
        foreach (CustomSpin customSpin in _customSpins)
        {
            OptionsScreenDebugButtons._debugButtonsFirstPageOverride += customSpin.AddDebugButtons;
        }
    }

    private void OnDestroy()
    {
        foreach (CustomSpin customSpin in _customSpins)
        {
            OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= customSpin.AddDebugButtons;
        }
    }
}
