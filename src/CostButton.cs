/*
 * Shows a cost as label, amount and type icon on a button. SetUp stores the type and amount, sets
 * the click handler and, when substractCostOnClick is true, adds SubstractCost so a click also
 * deducts the amount through GameDataManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CostButton : MonoBehaviour
{
    public enum CostType
    {
        Time,
        Money,
        Science
    }

    public UIButton button;
    [SerializeField] protected Text textField;
    [SerializeField] protected Text amountField;
    [SerializeField] protected Image iconDisplay;

    [SerializeField] protected Sprite timeIcon;
    [SerializeField] protected Sprite moneyIcon;
    [SerializeField] protected Sprite scienceIcon;

    protected CostType type;

    protected int amount;

    public void SetUp(CostType type, string text, int amount, bool substractCostOnClick = false, Action onClicked = null, bool interActable = true)
    {
        this.type = type;

        button.interactable = interActable;

        // The handler is set first and the deduction is appended after it, so setting it here does
        // not lose SubstractCost.
        button.SetNewOnClickEvent(onClicked);

        if (substractCostOnClick)
        {
            button.AddOnClickEvent(SubstractCost);
        }

        textField.text = text;
        this.amount = amount;
        amountField.text = amount.ToString();
        SetIcon();
    }

    protected void SetIcon()
    {
        switch (type)
        {
            case CostType.Time:
                iconDisplay.sprite = timeIcon;
                break;
            case CostType.Money:
                iconDisplay.sprite = moneyIcon;
                break;
            case CostType.Science:
                iconDisplay.sprite = scienceIcon;
                break;
        }

        // Resizes the image to the chosen sprite's pixel size, as the three icons may differ.
        iconDisplay.SetNativeSize();
    }

    /// <summary>
    /// Time is spent through PassTime with the positive amount, while money and research points get
    /// a negative add: a Money cost of 5 calls AddMoney(-5).
    /// </summary>
    protected virtual void SubstractCost()
    {
        switch (type)
        {
            case CostType.Time:
                GameDataManager.Instance.PassTime(amount);
                break;
            case CostType.Money:
                GameDataManager.Instance.AddMoney(-amount);
                break;
            case CostType.Science:
                GameDataManager.Instance.AddResearchPoints(-amount);
                break;
        }
    }
}
