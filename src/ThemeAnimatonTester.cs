/*
 * Adds one debug button per configured test animation to the first page of the options screen's
 * debug buttons, and each button spawns that animation's prefab under a parent chosen from the
 * slot machine or its UI. Awake subscribes to the first-page override event and OnDestroy
 * unsubscribes, so the handler does not outlive this component.
 */
using UnityEngine;
using System.Collections.Generic;
using CustomObjects;
using UnityEngine.Events;

public class ThemeAnimatonTester : MonoBehaviour
{
    [System.Serializable]
    public class TestAnimation
    {
        public string _animName;
        public GameObject _anim;
        public TargetParent _parent;
    }

    public TestAnimation[] _anims;

    private void Awake()
    {
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
    }

    private void OnDestroy()
    {
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
    }

    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        int max = _anims.Length;
        for (int i = 0; i < max; i++)
        {
            // Copying the element into a loop-local variable gives each button's lambda its own
            // animation to capture.
            TestAnimation anim = _anims[i];
            buttons.Add(debug.AddButton("Test " + anim._animName, () => { PlayAnimation(anim); }, true, OptionsScreenDebugButtons.Visiblity.Both));
        }

    }

    private void PlayAnimation(TestAnimation anim)
    {
        UiManagerSlotMachine ui = SlotMachine.instance._uiManagerSlotMachine;
        Transform parent = null;

        switch (anim._parent)
        {
            case TargetParent.Default:
                parent = this.transform;
                break;
            case TargetParent.ReelsHolder:
                parent = SlotMachine.instance._reelsHolder;
                break;
            case TargetParent.UiFront:
                // Falls back to the main UI root when no front root is assigned.
                parent = (ui._uiFrontRoot != null) ? ui._uiFrontRoot.transform : ui._uiRoot.transform;
                break;
            case TargetParent.UiBack:
                parent = ui._uiBehindRoot.transform;
                break;
            case TargetParent.SlotMachine:
                parent = SlotMachine.instance.transform;
                break;
            case TargetParent.Root:
                parent = SlotMachine.instance.transform; 
                break;                            
        }

        // Parent stays null only for enum values not handled above, and then nothing is spawned.
        if (parent != null)
        {
            FCUtils.InstantiateAsChild(anim._anim.transform, parent, true);
        }
    }
}
