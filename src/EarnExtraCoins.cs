/*
 * A full-screen window that creates one child dialog per prefab in Awake, stacked 250 units apart
 * vertically under _childParent, with their buttons disabled. Start reports that loading is done,
 * and AfterShow then enables each child's button.
 */
using System.Collections.Generic;
using UnityEngine;

public class EarnExtraCoins : FullScreenWindow
{
  public ChildDialog[] _childPrefabs;
  public Transform _childParent;

  private List<ChildDialog> _children = new List<ChildDialog>();

  public override void Awake()
  {
    base.Awake();

    // Every iteration instantiates the prefab at the same index, so each element yields one child.
    for (int i = 0; i < _childPrefabs.Length; i++)
    {
      var prefab = _childPrefabs[i];
      var item = Instantiate(prefab);
      _children.Add(item);
      item._parent = this;
      item.transform.parent = _childParent;
      item.transform.localPosition = new Vector3(0, i * 250, 0);
      item.SetButtonStatus(false);
    }
  }

  public override void Start()
  {
    base.Start();
    DoneLoading();
  }

  protected override void AfterShow()
  {
    base.AfterShow();

    foreach (var item in _children)
    {
      item.SetButtonStatus(true);
    }
  }
}
