/*
 * Sets the look of one tier choice. SetSelected toggles the selection marker, and SetComplete
 * swaps the active and complete objects, fades the item to half alpha and disables its select
 * button.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class QuestStarSelectItem : MonoBehaviour
{
    public GameObject _active;
    public GameObject _complete;
    public GameObject _selected;
    public CanvasGroup _cg;
    public Button _selectButton;
    public TextBoxProxy _betText;

    public void SetSelected(bool selected)
    {
        _selected.SetActive(selected);
    }

    public void SetComplete(bool complete)
    {
        _active.SetActive(!complete);
        _complete.SetActive(complete);
        _cg.alpha = (complete) ? 0.5f : 1.0f;
        _selectButton.interactable = !complete;
    }
}
