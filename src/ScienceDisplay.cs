/*
 * Shows research points as a counter that steps one unit at a time toward the real amount. Update
 * colours the text by direction and starts LazyTimeChanger while the shown and real amounts
 * differ. The coroutine clears its handle once they match.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScienceDisplay : MonoBehaviour {
    public Text display;
    private int amountToDisplay;
    public ColorData normalColor;
    public ColorData increasingColor;
    public ColorData decreasingColor;
    Coroutine currentLazyChanger;

    void Start () 
	{
        amountToDisplay = Mathf.CeilToInt(GetScienceAmount());
	}

    void OnDisable()
    {
        // Clearing the handle lets Update restart counting after a coroutine is cut off by
        // deactivation.
        currentLazyChanger = null;
    }

    IEnumerator LazyTimeChanger()
    {
        while (amountToDisplay != Mathf.CeilToInt(GetScienceAmount()))
        {
            amountToDisplay +=  amountToDisplay < Mathf.CeilToInt(GetScienceAmount())? 1 : -1;
            // The gap is measured after the step. Arriving gives 1f/0 = infinity, so Min yields
            // 0.1, while a gap of 20 waits 0.05 s.
            float sleepTime = Math.Min(0.1f, 1f / Mathf.Abs(amountToDisplay - GetScienceAmount()));
            yield return new WaitForSeconds(sleepTime);
        }
       
        currentLazyChanger = null;
    }

    public void InstantValueChange()
    {
        amountToDisplay = Mathf.CeilToInt(GetScienceAmount());
    }

	public void Update () 
	{
        if(amountToDisplay < GetScienceAmount())
            display.color = increasingColor;
        else if (amountToDisplay > GetScienceAmount()||GetScienceAmount() < 0)
            display.color = decreasingColor;
        else
            display.color = normalColor;

        if (display != null)
        {
            if(currentLazyChanger == null && amountToDisplay != Mathf.CeilToInt(GetScienceAmount()))
            {
                currentLazyChanger = StartCoroutine(LazyTimeChanger());
            }

            // Unlike the money display, negative amounts are shown as they are.
            display.text = amountToDisplay + "";
        }
	}

    int GetScienceAmount()
    {
        return GameDataManager.Instance.GetCurrentResearchPoints();
    }
}
