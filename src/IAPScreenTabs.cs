/*
 * Switches the store between tab pages: only the selected page's root stays active, and its button
 * image fades in while the others fade out. On start it opens the gems tab (index 1) when
 * IAPScreenV2._showGems is set, or tab 0 otherwise, without animation.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class IAPScreenTabs : MonoBehaviour
{
  public Page[] _pages;
  public float _animTime;

  private void Start()
  {
    ShowTab( IAPScreenV2._showGems ? 1 : 0, true );
  }

  public void ShowTab( int index )
  {
    ShowTab( index, false );
  }

  public void ShowTab( int index, bool instant )
  {
    // An index that matches no page deactivates every root and fades every button out.
    for ( int i = 0; i < _pages.Length; i++ )
    {
      bool matches = i == index;
      Page page = _pages[i];
      page._root.SetActive( matches );

      // A zero duration makes the fade take effect at once; otherwise it runs over _animTime.
      DOTweenModuleUI.DOFade( page._buttonImage, matches ? 1 : 0, instant ? 0 : _animTime );
    }
  }

  [Serializable]
  public class Page
  {
    public GameObject _root;
    public Image _buttonImage;
  }
}
