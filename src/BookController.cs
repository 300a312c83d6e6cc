/*
 * Runs the in-game book as a singleton over pages, the ordered list of page objects. All
 * navigation funnels into GoToPage(GameObject), which deactivates the previous page, activates the
 * new one, plays the turn sound, picks the dust overlay and refreshes the edge buttons. Show
 * slides the book up and TweenOut slides it down, deactivating it at the end so DoWaitForBookClose
 * can finish. Page lists are also edited from outside, as DevicePagesHandler does, followed by
 * OnPageInserted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BookController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; menu items and page handlers reach the book through it.
    /// </summary>
    public static BookController Instance {get; private set;}


    const float bookOpenDelay = 0.4f;
    /// <summary>
    /// Position of currentPage in pages, or -1 when no page is current or it is not in the list.
    /// </summary>
    public int CurrentPageIndex { get => pages.IndexOf(currentPage); }
    
    public Image book;
    public AnimationCurve tweenInCurve;
    public AnimationCurve tweenOutCurve;
    public List<GameObject> pages;

    public TextData dutyPart1;
    public TextData dutyPart2;
    public Text dutiesDisplay1;
    public Text dutiesDisplay2;

    GameObject currentPage;
    public UIButton turnPrevPage;
    public UIButton turnNextPage;
    public UIButton contentButtonInBack;
    public UIButton contentButtonInFront;

    public Sprite cursorLeft;
    public Sprite cursorRight;

    public List<Sprite> dust;
    public Image dustDisplay;


    #region Unity lifecylce methods
    void Awake()
    {
        Instance = this;
        dutiesDisplay1.text = dutyPart1.text.Translation();
        // The treatment reward from the game state is passed to Translation as an argument for the
        // second duties text.
        dutiesDisplay2.text = dutyPart2.text.Translation(GameDataManager.Instance.state.treatmentReward);
        // Requires pages to be non-empty, since it opens pages[0].
        GoToTableOfContent();
    }
    #endregion


    #region Book methods
    public void Show()
    {
        if (currentPage == null) {
            GoToPage(pages[0]);
        }
        MainUIHandler.Instance.bookButton.Select();
        gameObject.SetActive(true);
        TweenIn();
        MainUIHandler.Instance.AutoSetMapButton(0);
        if (MainUIHandler.Instance.deviceSelector.currentDevice != null) {
            MainUIHandler.Instance.deviceSelector.currentDevice.hasLookedAtDeviceInBookSinceAdded = true;
        }
    }

    public IEnumerator DoWaitForBookClose()
    {
        yield return new WaitWhile(() => gameObject.activeInHierarchy);
    }

    YieldInstruction TweenIn()
    {
        AudioHandler.Instance.bookOpen.Play();
        // Slides the book from y -220 up to 180 over bookOpenDelay seconds; TweenOut runs the same
        // path in reverse.
        return this.TweenLocalPosition(new Vector3(320f,-220,0),new Vector3(320f,180,0),bookOpenDelay, 0, true, tweenInCurve);
    }

    public YieldInstruction TweenOut()
    {
        AudioHandler.Instance.bookClose.Play();
        System.Action callback = () => gameObject.SetActive(false);
        // The final callback deactivates the book only after the slide-out finishes, so it stays
        // visible while moving.
        return this.TweenLocalPosition(new Vector3(320f,180,0),new Vector3(320f,-220,0),bookOpenDelay, 0, true, tweenOutCurve,TweenExtension.PlaybackMode.Forward,null,null,callback);
    }
    #endregion

    //Used by triggers in the book that get mouse overs to make turn symbol appear
    public void OnMouseOverLeftTurnRegion()  { MainUIHandler.Instance.SetCursor(cursorLeft);  }
    public void OnMouseOverRightTurnRegion() { MainUIHandler.Instance.SetCursor(cursorRight); }
    public void OnMouseExitTurnRegion() { MainUIHandler.Instance.SetNormalCursor(); }
    public void GoToPage(GameObject page)
    {
        // Reselecting the current page skips the swap and sound but still refreshes the buttons.
        if(currentPage != page)
        {
            if(currentPage != null) {
                currentPage.SetActive(false);
                // The turn sound plays only when a previous page existed.
                AudioHandler.Instance.pageTurn.Play();
            }

            currentPage = page;
            
            if(currentPage != null) {
                currentPage.SetActive(true);
            }

            int index = CurrentPageIndex;
            // Cycles through the dust sprites and mirrors every 4 pages horizontally and every 8
            // vertically: with 4 sprites, index 5 gives dust[1], x scale -1 (5/4=1, odd) and y
            // scale 1 (5/8=0); index 12 gives dust[0] flipped on both axes.
            dustDisplay.sprite = dust[index % dust.Count];
            dustDisplay.transform.localScale = new Vector3(index / 4 % 2 == 0 ? 1 : -1, index / 8 % 2 == 0 ? 1 : -1, 1f);
        }

        HandleButtonVisibilities();
    }

    public void GoToPatientPage(PatientData data, bool doDeclareFlow) 
    {
        var page = GoToPage<PatientPage>(p => p.data == data);
        if(doDeclareFlow) {
            page.StartDeclareFlow();
        }
    }


    public DevicePage GoToDevicePage(DeviceData data) => GoToPage<DevicePage>(p => p.data == data);

    /// <summary>
    /// Opens and returns the matching page component, or returns null without changing page when
    /// nothing matches.
    /// </summary>
    public T GoToPage<T>(System.Func<T, bool> predicate) where T : MonoBehaviour
    {
        var page = FindPage<T>(predicate);
        if (page != null)
        {
            GoToPage(page.gameObject);
            return page;
        }
        return null;
    }

    /// <summary>
    /// Scans pages in book order and returns the first component of type T that satisfies the
    /// predicate; pages without that component are skipped.
    /// </summary>
    public T FindPage<T>(System.Func<T, bool> predicate) where T : class
    {
        foreach (var page in pages)
        {
            var component = page.GetComponent<T>();
            if (component != null && predicate(component))
            {
                return component;
            }
        }
        return null;
    }

    public void RemovePatientPage(PatientData data) 
    {
        var page = FindPage<PatientPage>(p => p.data == data);
        if (page != null)
        {
            RemovePage(page.gameObject);
        }
    }
    public void RemovePage(GameObject page) 
    {
        // Removes the page from navigation before destroying its object.
        pages.Remove(page);
        Destroy(page);
    }

    public void TurnNextPage(){
        // If the current page is not in the list (index -1), this turns to pages[0].
        if(CurrentPageIndex < pages.Count - 1)
        {
            GoToPage(pages[CurrentPageIndex + 1]);
        }
    }

    public void TurnPrevPage()
    {
        if(CurrentPageIndex > 0)
        {
            GoToPage(pages[CurrentPageIndex - 1]);
        }
    }

    public void GoToTableOfContent()
    {
        GoToPage(pages[0]);
    }

    /// <summary>
    /// Needed after inserting into pages directly, since the next-page button depends on
    /// pages.Count.
    /// </summary>
    public void OnPageInserted()
    {
        HandleButtonVisibilities();
    }

    void HandleButtonVisibilities()
    {

        int index = CurrentPageIndex;

        bool isFirstPage = index == 0;

        //On the first page (table of contents) a different button is used to leave
        contentButtonInFront.gameObject.SetActive(isFirstPage);
        contentButtonInBack.gameObject.SetActive(!isFirstPage);
        // On the first page only the front button shows and it is not interactable; on other pages
        // only the back button shows, interactable.
        contentButtonInFront.interactable = contentButtonInBack.interactable = !isFirstPage;

        turnPrevPage.gameObject.SetActive(index > 0);
        turnNextPage.gameObject.SetActive(index < pages.Count - 1);

        // At either end one turn button has just been hidden, so the cursor is reset in case it
        // still shows a turn arrow.
        if(index == 0 || index == pages.Count - 1)
        {
            MainUIHandler.Instance.SetNormalCursor();
        }
    }
}
