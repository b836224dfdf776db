/*
 * Builds a three-pane FAQ from the game settings data: a column of category buttons, one hidden
 * page per category, and a question view with its links. _listView holds the three panes side by
 * side, and ScrollToPage slides it by thirds of its width: index 0 for categories, 1 for a
 * category page and 2 for a question. Clicking a category shows only its page and slides to pane
 * 1. Clicking a question fills the question view and slides to pane 2. ContactUs is static and
 * opens a prefilled support email.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FaqWindow : MonoBehaviour
{
  // NOTE: This is not a truly optimal usage of a hardcoded tag. A 'tag' mechanism should be in place
  // the moment we want more styles than 'default' and 'centered'
  private const string CENTERED_TAG = "centered";
  [SerializeField]
  private RectTransform _faqHolder;
  [SerializeField]
  private RectTransform _buttonsRoot;
  [SerializeField]
  private RectTransform _pagesRoot;
  [SerializeField]
  private FaqPage _faqPagePrefab;
  [SerializeField]
  private LinkButton _linkButtonPrefab;
  [SerializeField]
  private LinkButton _normalButtonPrefab;

  public FaqCategoryButton _faqButtonPrefab;
  public FaqCategoryButton _questionButtonPrefab;

  [SerializeField]
  private RectTransform _listView;

  [SerializeField]
  private RectTransform _linksRoot;

  [SerializeField]
  private TextBoxProxy _quesitonTitle;
  [SerializeField]
  private TextBoxProxy _questionBody;
  [SerializeField]
  private TextBoxProxy _questionBodyCentered;

  private List<FaqPage> _pages = new List<FaqPage>();
  private List<LinkButton> _links = new List<LinkButton>();

  public void Awake()
  {
    Init(GameSettings.instance._footprint.faqData);

    // Jumps to the category list without animation, so the window opens on it.
    ScrollToPage(0, true);
  }

  public void Pressed_ContactUs()
  {
    ContactUs();
  }

  public static void ContactUs(string extraText = "Please add feedback below:")
  {
    // The email body starts with the client debug info, followed by the caller's prompt text.
    var clientId = HelperMethods.GetClientDebugInfo() + "\n\n" + extraText + "\n\n";

    var lifetimeSpend = DataPersister.instance._data.lifetimeUsdSpendVerified;

    var overrideString = string.Empty;

    // Lifetime verified spend tags the subject: 100 or more adds " [Verified]", anything above
    // zero, such as 50, adds " [Support]", and zero adds nothing.
    if (lifetimeSpend >= 100.0)
    {
      overrideString = " [Verified]";
    }
    else
    {
      if (lifetimeSpend > 0.0)
      {
        overrideString = " [Support]";
      }
    }

    var subject = "The Walking Dead Slots" + overrideString;
    var recipient = "support@slots-help.example";

    FC.Debug.Log("Sidebar: Clicked_GetHelp");
    TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.get_help), true);

    Prime31.EtceteraAndroid.showEmailComposer(recipient, subject, clientId, false);

    // After the composer opens, a GenericError log dump is sent as well.
    ConsoleLog.instance.SendLogDump(false, RemoteSaves.LogDumpType.GenericError);
  }

  // Scroll to a page, identified by it's tag
  public void ShowPageWithTag(string tag)
  {
    // kind of a stupid way to do it, but let's start simple
    foreach (var cat in GameSettings.instance._footprint.faqData._categories)
    {
      // The first part with a matching tag wins. The page is chosen by reference comparison, as in
      // CategoryOnClick.
      foreach (var part in cat._parts)
      {
        if (part._tag == tag)
        {
          // Scroll over to the category's page
          foreach (var page in _pages)
          {
            if (page._userData == cat)
            {
              page.gameObject.SetActive(true);
            }
            else
            {
              page.gameObject.SetActive(false);
            }
          }

          // Then show the FAQ
          ShowQuestion(part, true);
          return;
        }
      }
    }
  }

  private void Init(FaqData data)
  {
    CreateCategoryButtons(data);
    CreatePages(data);
  }

  private void CreateCategoryButtons(FaqData data)
  {
    foreach (var cat in data._categories)
    {
      var category = Instantiate(_faqButtonPrefab);
      category.gameObject.SetActive(true);
      category.transform.ParentToStretched(_buttonsRoot);
      category.Init(cat);
      category.OnClick += CategoryOnClick;
    }
  }

  private void CreatePages(FaqData data)
  {
    foreach (var cat in data._categories)
    {
      CreateCategory(cat);
    }
  }

  private void CreateCategory(FaqData.Category cat)
  {
    var page = Instantiate(_faqPagePrefab);
    page.gameObject.SetActive(true);
    page.transform.ParentToStretched(_pagesRoot);
    page.Init(this, cat);
    page.OnClick += CategoryButtonOnClick;
    // Each page is hidden right after setup. CategoryOnClick or ShowPageWithTag later activates
    // only the chosen one.
    page.gameObject.SetActive(false);
    _pages.Add(page);
  }

  private void CategoryButtonOnClick(FaqPage page, FaqCategoryButton button)
  {
    var data = button._userData as FaqData.SectionPart;

    ShowQuestion(data);
  }

  private void CategoryOnClick(FaqCategoryButton button)
  {
    var data = button._userData as FaqData.Category;

    foreach (var page in _pages)
    {
      // Compares the stored category by reference, so only the page built from that same Category
      // object stays active.
      if (page._userData == data)
      {
        page.gameObject.SetActive(true);
      }
      else
      {
        page.gameObject.SetActive(false);
      }
    }

    ScrollToPage(1);
  }

  private void ShowQuestion(FaqData.SectionPart part, bool immediate = false)
  {
    ScrollToPage(2, immediate);

    _quesitonTitle.text = part._title;

    TextBoxProxy target = null;

    // A part tagged "centered" uses the centred text box and hides the other one, so after each
    // call only one body box is active.
    if (part._tag == CENTERED_TAG)
    {
      target = _questionBodyCentered;
      _questionBody.gameObject.SetActive(false);
    }
    else
    {
      target = _questionBody;
      _questionBodyCentered.gameObject.SetActive(false);
    }

    target.gameObject.SetActive(true);
    target.text = part._body;

    CreateLinks(part);
  }

  private void ScrollToPage(int pageIndex, bool immediate = false)
  {
    if (immediate)
    {
      // Each pane is a third of the width: with a sizeDelta.x of 3000, page 2 puts the view at x =
      // -2000.
      _listView.anchoredPosition = new Vector2(-_listView.sizeDelta.x / 3 * pageIndex, 0);
    }
    else
    {
      // Killing the tween tagged with this window's id first stops an earlier slide from fighting
      // the new one when clicks come quickly.
      DOTween.Kill(GetInstanceID(), false);
      _listView.DOAnchorPos(new Vector2(-_listView.sizeDelta.x / 3 * pageIndex, 0), 0.3f).SetId(GetInstanceID());
    }
  }

  public void QuestionBackOnClick()
  {
    ScrollToPage(1);
  }

  public void CategoryBackOnClick()
  {
    ScrollToPage(0);
  }

  private void CreateLinks(FaqData.SectionPart part)
  {
    // Links from the previously shown question are destroyed before the new part's links are
    // added.
    foreach (var link in _links)
    {
      Destroy(link.gameObject);
    }

    _links.Clear();

    foreach (var linkData in part._links)
    {
      LinkButton linkPrefab = _linkButtonPrefab;

      // Style Normal uses _normalButtonPrefab, and every other style keeps _linkButtonPrefab.
      switch (linkData._style)
      {
        case LinkButton.Data.Style.Normal:
          linkPrefab = _normalButtonPrefab;
          break;
      }

      var link = Instantiate(linkPrefab);
      link.gameObject.SetActive(true);
      // With worldPositionStays false, the prefab's local layout is kept under _linksRoot.
      link.transform.SetParent(_linksRoot, false);

      link.Init(linkData, this);
      _links.Add(link);
    }
  }
}
