/*
 * Drives one bottom-right button slot that switches between several layouts: a cost button, a
 * research button, one big button, two small buttons, three tripple buttons, or an empty panel.
 * Each Show method first sets the shutter through HideAll, has the PanelFlipper display the chosen
 * layout, then fills in label, click handler, interactability and material. Every Show method
 * returns a wait instruction for a caller's coroutine to yield on. The tripple layout is the only
 * one that opens the shutter and skips the flipper.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BottomRightButtonPanel : MonoBehaviour
{
    [SerializeField]
    private ResearchButton researchButton;

    [SerializeField]
    private CostButton costButton;

    [SerializeField]
    private UIButton bigButton;

    [SerializeField]
    private GameObject smallButtonsHolder;

    [SerializeField]
    private UIButton smallButton1;

    [SerializeField]
    private UIButton smallButton2;

    [SerializeField]
    private ScreenShutHandler shutter;

    [SerializeField]
    private UIButton trippleButton1;

    [SerializeField]
    private UIButton trippleButton2;

    [SerializeField]
    private UIButton trippleButton3;

    [SerializeField]
    private GameObject emptyPanel;

    public PanelFlipper flipper;
    /// <summary>
    /// Shared 0.2 second wait returned by most Show methods; the one instance is reused for every
    /// call instead of allocating a new one.
    /// </summary>
    private WaitForSeconds tempWaitInstruction = new WaitForSeconds(0.2f);
    private GameObject currentButton;

    private void Awake()
    {
        // Starts the flipper on the empty panel, so the first Show call flips away from it.
        flipper.currentPanel = emptyPanel;
    }

    public YieldInstruction ShowCostButton(CostButton.CostType type, string text, int amount, bool substractCostOnClick = false, Action onClicked = null, bool interActable = true, Material normalMaterial = null)
    {
        HideAll();
        flipper.Show(costButton.gameObject);
        costButton.SetUp(type, text, amount, substractCostOnClick, onClicked, interActable);
        // Assigned after SetUp, so the passed material, including the null default, always
        // replaces the button's current one.
        costButton.button.normalMaterial = normalMaterial;

        return tempWaitInstruction;
    }

    public YieldInstruction ShowResearchButton(string text, int moneyCost, int timeCost = 0, Action onClicked = null, bool hasEnoughResources = true, Material normalMaterial = null)
    {
        HideAll();
        // The button clears its click events on click only when the research has a time cost; with
        // a timeCost of 0 they are kept.
        researchButton.button.clearEventsOnClick = timeCost != 0;
        flipper.Show(researchButton.gameObject);
        researchButton.SetUp(text, moneyCost, timeCost, onClicked, hasEnoughResources);
        researchButton.button.normalMaterial = normalMaterial;
        return tempWaitInstruction;
    }


    public YieldInstruction ShowBigButton(string text = null, Action onClicked = null, Material normalMaterial = null, bool allowSmallLetters = true, bool interactable = true)
    {
        HideAll();
        flipper.Show(bigButton.gameObject);
        // Texts longer than 12 characters get the small font when allowSmallLetters is true; a
        // text of exactly 12 characters still gets the larger font.
        if (text != null && text.Length > 12 & allowSmallLetters)
            bigButton.GetComponentInChildren<Text>().fontSize = LocalizedFontHandler.smallFontSize;
        else
            bigButton.GetComponentInChildren<Text>().fontSize = LocalizedFontHandler.largerFontSize;
        return SetupButton(bigButton, text, onClicked, interactable: interactable, normalMaterial: normalMaterial);
    }

    public YieldInstruction ShowSmallButtons(string text1 = null, string text2 = null, Action onClicked1 = null, Action onClicked2 = null, Material normalMaterial = null)
    {
        HideAll();
        flipper.Show(smallButtonsHolder.gameObject);
        // Both buttons share one font size: if either text has 12 or more characters, both switch
        // to the small font, so texts of 5 and 12 characters both render small.
        if ((text1 == null || text1.Length < 12) && (text2 == null || text2.Length < 12))
        {
            smallButton1.GetComponentInChildren<Text>().fontSize = LocalizedFontHandler.largerFontSize;
            smallButton2.GetComponentInChildren<Text>().fontSize = LocalizedFontHandler.largerFontSize;
        }
        else
        {
            smallButton1.GetComponentInChildren<Text>().fontSize = LocalizedFontHandler.smallFontSize;
            smallButton2.GetComponentInChildren<Text>().fontSize = LocalizedFontHandler.smallFontSize;
        }
        SetupButton(smallButton1, text1, onClicked1, normalMaterial: normalMaterial);
        return SetupButton(smallButton2, text2, onClicked2, normalMaterial: normalMaterial);
    }

    public YieldInstruction ShowTrippleButtons(bool active1, bool active2, bool active3, string text1 = null, string text2 = null, string text3 = null, Action onClicked1 = null, Action onClicked2 = null, Action onClicked3 = null, Material normalMaterial = null)
    {
        // This layout opens the shutter with HideAll(true) and does not call the flipper; it
        // returns a newly allocated 0.5 second wait rather than the shared one.
        HideAll(true);
        SetupButton(trippleButton1, text1, onClicked1, active1, normalMaterial);
        SetupButton(trippleButton2, text2, onClicked2, active2, normalMaterial);
        SetupButton(trippleButton3, text3, onClicked3, active3, normalMaterial);
        return new WaitForSeconds(0.5f);
    }

    public YieldInstruction ShowNothing()
    {
        HideAll();
        flipper.Show(emptyPanel);
        return tempWaitInstruction;
    }

    /// <summary>
    /// Only sets the shutter, closed by default and open when shutterOpen is true; it does not hide
    /// any panel itself.
    /// </summary>
    private void HideAll(bool shutterOpen = false)
    {
        shutter.Set(shutterOpen);
    }

    /// <summary>
    /// A null text leaves the button's existing label in place, while the click handler,
    /// interactable flag and material are always overwritten, including with null. Returns the
    /// shared short wait.
    /// </summary>
    private YieldInstruction SetupButton(
        UIButton button,
        string text = null,
        Action onClicked = null,
        bool interactable = true,
        Material normalMaterial = null)
    {
        if (text != null)
        {
            button.GetComponentInChildren<Text>().text = text;
        }
        button.SetNewOnClickEvent(onClicked);
        button.interactable = interactable;
        button.normalMaterial = normalMaterial;
        
        return tempWaitInstruction;
    }

    internal void DisableBigButton()
    {
        // Only clears the interactable flag; the label and click handler set by ShowBigButton stay
        // as they are.
        bigButton.interactable = false;
    }
}
