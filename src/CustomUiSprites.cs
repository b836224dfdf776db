using UnityEngine;

/* 
 * it change some UI sprites for a custom set in the theme
 * available sprites in the BottomBarSprites and TopBarSprites structures
 * 
 */

public class CustomUiSprites : MonoBehaviour
{
    public TopBarSprites _topBarSprites;
    public BottomBarSprites _bottomBarSprites;

	private void Awake()
    {
        SlotMachine.instance.OnLoad += OnMachineLoad;
    }

    /// <summary>
    /// Either swapper may be absent, and each swap is applied only when it exists.
    /// </summary>
    private void OnMachineLoad(SlotMachineThemeConfig theme)
    {
        if (LobbyTopBar.instance._spriteSwapper != null)
        {
            LobbyTopBar.instance._spriteSwapper.SwapSprites(_topBarSprites);
        }

        if (SlotMachine.instance._uiManagerSlotMachine._spriteSwapper != null)
        {
            SlotMachine.instance._uiManagerSlotMachine._spriteSwapper.SwapSprites(_bottomBarSprites);
        }
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnLoad -= OnMachineLoad;
        // Only the top bar is restored; the bottom bar belongs to the slot machine UI.
        if (LobbyTopBar.instance._spriteSwapper != null)
        {
            LobbyTopBar.instance._spriteSwapper.RestoreDefault();
        }
    }
}
