/*
 * Shows the player's money as a counter that ticks toward the real amount. Update colours the text
 * by direction and starts LazyTimeChanger while the shown and real amounts differ. The coroutine
 * steps the shown value and clears its handle when it arrives. OutOfMoney is raised when the
 * amount reaches zero.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MoneyDisplay : MonoBehaviour {
    public Text display;
    private int amountToDisplay;
    public ColorData normalColor;
    public ColorData increasingColor;
    public ColorData decreasingColor;
    /// <summary>
    /// Latches on the first OutOfMoney raise and is never cleared, so the event fires at most once
    /// per component.
    /// </summary>
    private bool outOfMoney = false;
    Coroutine currentLazyChanger;

    public event Action OutOfMoney;

    void Start () 
	{
        amountToDisplay = Mathf.CeilToInt(GetMoneyAmount());
	}

    void OnDisable()
    {
        // A coroutine cut off by deactivation never reaches its own reset, so clearing the handle
        // lets Update start a new one.
        currentLazyChanger = null;
    }

    IEnumerator LazyTimeChanger()
    {
        while (amountToDisplay != Mathf.CeilToInt(GetMoneyAmount()))
        {
            var sign = amountToDisplay < GetMoneyAmount() ? 1 : -1;
            int difference = Mathf.Abs(amountToDisplay - GetMoneyAmount());

            // Moves 3 per step above a gap of 100 and waits min(0.1, 1/gap) seconds. A gap of 5
            // waits 0.1 s, 50 waits 0.02 s, and 250 moves 3 every 0.004 s.
            if (difference > 100)
                sign *= 3;

            amountToDisplay += sign;
            float sleepTime = Math.Min(0.1f, 1f / difference);
            yield return new WaitForSeconds(sleepTime);
        }
       
        currentLazyChanger = null;
    }

    public void InstantValueChange()
    {
        amountToDisplay = Mathf.CeilToInt(GetMoneyAmount());
    }

	public void Update () 
	{
        // Increasing colour while below the real amount, decreasing while above it or at zero or
        // less. Below 7 the text blinks, using the decreasing colour in each second whose whole
        // part is a multiple of 3.
        if(amountToDisplay < GetMoneyAmount())
            display.color = increasingColor;
        else if (amountToDisplay > GetMoneyAmount() || GetMoneyAmount() <= 0)
            display.color = decreasingColor;
        else if(GetMoneyAmount() < 7)
            display.color = ((int)Time.time % 3 == 0) ? decreasingColor : normalColor;
        else
            display.color = normalColor;

        if (display != null)
        {
            if(currentLazyChanger == null && amountToDisplay != Mathf.CeilToInt(GetMoneyAmount()))
            {
                currentLazyChanger = StartCoroutine(LazyTimeChanger());
            }

            // Negative balances are displayed as 0.
            display.text = Mathf.Max(0, amountToDisplay) + "";
        }

        if(GetMoneyAmount() <= 0 && !outOfMoney)
        {
            outOfMoney = true;
            if (OutOfMoney != null)
                OutOfMoney();
        }
	}

    int GetMoneyAmount()
    {
        return GameDataManager.Instance.GetCurrentMoney();
    }   
}
