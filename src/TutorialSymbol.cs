/*
 * Shows a slot symbol's static sprite on this object's UI Image. The symbol for _value is looked
 * up in the machine's symbol collection, a pooled animation for it is taken and optionally skinned
 * for paytable display, and its static sprite is then copied.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialSymbol : MonoBehaviour
{
    public SymbolValue _value;
    public void GrabSymbol(float animTime)
    {
        SymbolSpriteData data = new SymbolSpriteData(SlotMachine.instance._model._symbolCollectionManagerModel.GetSymbol(_value), false);
        SymbolAnimation anim = SymbolPoolManager.GetFromPool(data._symbolAnimationPrefab);

        SMBCustomSymbolAnimationSkin smbAnimationSkin = anim.GetComponent<SMBCustomSymbolAnimationSkin>();

        if (smbAnimationSkin != null)
        {
            smbAnimationSkin.OnPaytableCreate(anim, _value);
        }
        
        Sprite sprite = anim._staticAnimationSR.sprite;


        HelperMethods.GetOrAddComponent<Image>(this.transform).sprite = sprite;
    }

    public void RestoreSymbol(float animTime)
    {

    }
}
