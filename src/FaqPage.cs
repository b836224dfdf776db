/*
 * One FAQ category page. Init sets its title and adds a question button for each part in the
 * category, built from the window's prefab. A click on any of those buttons is re-raised as
 * OnClick together with this page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FaqPage : MonoBehaviour
{
  [SerializeField]
  private TextBoxProxy _title;
  [SerializeField]
  private Button _backButton;
  [SerializeField]
  private RectTransform _buttonsRoot;

  public event Action<FaqPage, FaqCategoryButton> OnClick;

  public object _userData { get; set; }

  public void Init(FaqWindow wnd, FaqData.Category category)
  {
    _userData = category;

    _title.text = category._title;

    foreach (var part in category._parts)
    {
      var newButton = Instantiate(wnd._questionButtonPrefab);
      newButton.gameObject.SetActive(true);
      newButton.transform.ParentToStretched(_buttonsRoot);
      newButton.Init(part);
      newButton.OnClick += GUI_PartOnClick;
    }
  }

  private void GUI_PartOnClick(FaqCategoryButton button)
  {
    if (OnClick != null) OnClick(this, button);
  }
}
