/*
 * One row of the debug list. Fill sets its text, shows or hides its button and stores the asset,
 * and GUIOnClick passes the row to any onClick subscriber, doing nothing when there is none.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugUILine : MonoBehaviour
{
  public System.Action<DebugUILine> onClick;
  public Button _button;
  public TextBoxProxy _text;

  [HideInInspector]
  public object _userData;

  public void GUIOnClick()
  {
    if (onClick != null)
      onClick(this);
  }

  public void Fill(string text, bool showButton, object userData)
  {
    _button.gameObject.SetActive(showButton);
    _text.text = text;
    _userData = userData;
  }
}
