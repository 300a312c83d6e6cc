/*
 * Shows one tab of device cards on the research screen. Awake collects the non-secret devices of
 * the tab's device type. Every frame, the cards of equipped devices are hidden. Subclasses can
 * override Show, DoShowFlow and DeselectCards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResearchTab : MonoBehaviour
{
    [SerializeField]  protected DeviceData.DeviceType deviceType;
    [TextArea] public string description;
    [SerializeField] protected List<DeviceCard> cards;

    /// <summary>
    /// Filled in Awake with the devices whose type is deviceType and that are not secret.
    /// </summary>
    protected List<DeviceData> devices;


    protected virtual void Awake()
    {
        devices = GameDataManager.Instance.allDevices.Where(
            d => d.type == deviceType && !d.secret);
    }

    protected virtual void Update()
    {
        foreach (DeviceCard card in cards)
        {
            // Runs every frame. A card stays visible when no DeviceInfo entry matches its data, or
            // when the matching entry is not equipped.
            DeviceInfo info = GameDataManager.Instance.DeviceInfo.Find(d => d.data == card.data);
            card.gameObject.SetActive(info == null || !info.equipped);
        }
    }

    public void ResetupAllCards()
    {
        cards.Map(c => c.SetUp());
    }

    public virtual Coroutine Show(System.Action onComplete = null)
    {
        // Started on MainUIHandler, because Unity cannot start a coroutine on an inactive
        // GameObject, and this tab may be inactive until DoShowFlow activates it.
        return MainUIHandler.Instance.StartCoroutine(DoShowFlow(onComplete));
    }

    public virtual IEnumerator DoShowFlow(System.Action onComplete = null)
    {
        gameObject.SetActive(true);
        // Waits one frame after activation before calling onComplete.
        yield return null;
        onComplete?.Invoke();
    }

    public virtual void DeselectCards(bool clearBottomRightButton = true)
    {
        foreach (DeviceCard card in cards)
        {
            // The base version only clears each card button's override material and ignores
            // clearBottomRightButton.
            card.button.overrideMaterial = null;
        }
    }
}
