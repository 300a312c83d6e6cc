using System;
using UnityEngine;
using UnityEngine.UI;

public class ResearchButton : CostButton
{
    [SerializeField] private Text secondaryAmountField;
    [SerializeField] private Sprite notEnoughResourcesButtonSprite;
    [SerializeField] private ColorData red;
    [SerializeField] private ColorData blue;
    private int secondaryAmount;

    /// <summary>
    /// Delegate combination runs SubstractCost first and then onClicked, so what onClicked shows is
    /// judged on the money left. A null onClicked leaves only the cost.
    /// </summary>
    public void SetUp(string text, int moneyAmount, int timeAmount = 0, Action onClicked = null, bool hasEnoughResources=true)
    {
        SetUp(CostType.Money, text, moneyAmount, false, SubstractCost + onClicked,hasEnoughResources);
        secondaryAmount = timeAmount;
        secondaryAmountField.text = timeAmount.ToString();
        iconDisplay.color = Color.white;
        
        button.overrideSprite=hasEnoughResources?null:notEnoughResourcesButtonSprite;
    }

    /// <summary>
    /// Charges the money amount and passes secondaryAmount of time.
    /// </summary>
    protected override void SubstractCost()
    {
        GameDataManager.Instance.AddMoney(-amount);
        GameDataManager.Instance.PassTime(secondaryAmount);
    }
}
