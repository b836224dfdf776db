/*
 * Logs the full hierarchy path of its object, worked out once in Awake, each time a pointer
 * presses on it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FCButtonDebugTap : MonoBehaviour, IPointerDownHandler
{
  public Button _button;
  private string _name;

  private void Awake()
  {
    _name = transform.GetFullHierarchyPath();
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    FC.Debug.Log("OnPointerDown: " + _name);
  }
}
