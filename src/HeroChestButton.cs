/*
 * Fills a chest button's labels with the chest count and the type name followed by "Chest".
 */
using UnityEngine;

public class HeroChestButton : MonoBehaviour
{
    public TextBoxProxy _chestTypeText;
    public TextBoxProxy _countText;
    
    public void Init(ChestType type, int count)
    {
        _countText.text = count.ToString();
        _chestTypeText.text = type.ToString() + " Chest";
    }
}
