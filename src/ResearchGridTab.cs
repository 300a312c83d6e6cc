/*
 * Builds the research cards once in Awake, one per device, and sets them up again each time the
 * tab is enabled.
 */
using UnityEngine;

public class ResearchGridTab : ResearchTab
{
    public GameObject deviceCardPrefab;
    public GameObject consumableCardPrefab;
    public GameObject shopSlotPrefab;
    public Transform grid;

    protected override void Awake()
    {
        base.Awake();
        InstantiateCards();
    }

    private void OnEnable()
    {
        UpdateView();
    }

    private void InstantiateCards()
    {
        foreach (var device in devices)
        {
            DeviceCard card;
            // Devices whose stats have quantity set get the consumable card prefab.
            if (GameDataManager.Instance.GetDevice(device).quantity)
            {
                card = Instantiate(consumableCardPrefab, transform).GetComponent<DeviceCard>();
            }
            else
            {
                card = Instantiate(deviceCardPrefab, transform).GetComponent<DeviceCard>();    
            }
            card.SetUp(device);
            cards.Add(card);
            // Each card is moved into its own shop slot, which is reparented under grid.
            ShopSlot slot = Instantiate(shopSlotPrefab, transform).GetComponent<ShopSlot>();
            slot.transform.SetParent(grid);
            slot.AddDevice(card.transform);
        }
    }

    /// <summary>
    /// Runs on every enable; the cards it walks through already exist because Awake created them.
    /// </summary>
    private void UpdateView()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].SetUp(null);
        }
    }
}
