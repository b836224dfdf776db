/*
 * Paged info window for the hero feature that also downloads an Epic hero image. Awake reuses or
 * adds an image downloader, Init stores the tuning and starts the download, and showing the window
 * opens page 0. Next and Prev move one page at a time, and the buttons are disabled at either end.
 */
using UnityEngine;
using UnityEngine.UI;
public class HeroFeatureInfoWindow : WindowV2
{
  public Transform[]        _pageRoots;
  public RawImage           _heroImage;
  public GameObject         _spinner;
  public Pager              _pager;
  public Button             _nextButton, _prevButton;

  private int               _curPage;
  private FCQuadSpriteDownload _heroImageDownload;
  private HeroCollectTuning _tuning;

  #region Init

  private void Awake()
  {
    _heroImageDownload = GetComponentInChildren<FCQuadSpriteDownload>();
    if(_heroImageDownload == null)
    {
      _heroImageDownload = gameObject.AddComponent<FCQuadSpriteDownload>();
      _heroImageDownload._image = _heroImage;
      _heroImageDownload._preserveAspectRatio = false;
    }
  }
  public void Init(HeroCollectTuning tuning)
  {
    _tuning = tuning;
    GetHeroImage();
  }

  #endregion

  #region Show Pages

  protected override void OnBeforeShow()
  {
    TryShowPage(0);
  }

  private void TryShowPage(int pageIndex)
  {
    // Out-of-range indices are ignored, so NextPage on the last page or PrevPage on the first
    // changes nothing.
    if(pageIndex >= 0 && pageIndex < _pageRoots.Length)
    {
      for(var i = 0; i < _pageRoots.Length; i++)
      {
        _pageRoots[i].gameObject.SetActive(i == pageIndex);
        _pager.Show(pageIndex);
      }
      _curPage = pageIndex;
      UpdateButtons();
    }
  }

  private void GetHeroImage()
  {
    // Without a download manager no image is requested and the spinner is left as it is.
    if(DownloadManager.instance == null)
    {
      return;
    }

    HeroTuning heroTuning = null;
    // Takes the first hero tuning with Epic rarity.
    for(int i = 0; i < _tuning._tuningPerHero.Count; i++)
    {
      if(_tuning._tuningPerHero[i]._rarity == HeroRarity.Epic)
      {
        heroTuning = _tuning._tuningPerHero[i];
        break;
      }
    }
    // Seasons are indexed from 1, so season 2 reads index 1; the piece index is the count of Epic
    // XP steps for that season and selects which file name is downloaded.
    int pieceIndex = _tuning._xpPerLevelForRarity[_tuning.CurrentSeason - 1][HeroRarity.Epic].Length;
    if(heroTuning == null)
    {
      FC.Debug.LogError("HeroFeatureInfoWindow:GetHeroImage - heroTuning is null");
      return;
    }
    _heroImage.gameObject.SetActive(false);
    FCUtils.SafeSetStatus(_spinner, true);
    // Once loading finishes, the spinner is hidden and the image is shown.
    _heroImageDownload.OnLoad += () =>
                                 {
                                   FCUtils.SafeSetStatus(_spinner, false);
                                   _heroImage.gameObject.SetActive(true);
                                 };
    _heroImageDownload.DownloadAndReplaceInternalTextureCacheToDisk(heroTuning.GetFullFileName(pieceIndex), DownloadRequestSource.CollectibleCards);
  }

  private void UpdateButtons()
  {
    _prevButton.interactable = _curPage > 0;
    _nextButton.interactable = _curPage < _pageRoots.Length - 1;
  }

  public void NextPage()
  {
    TryShowPage(_curPage + 1);
  }

  public void PrevPage()
  {
    TryShowPage(_curPage - 1);
  }

  #endregion
}
