/*
 * Picks a random background sprite at Start and parents device cards into the slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ShopSlot : MonoBehaviour
{
    public Image display;
    public List<Sprite> sprites;

    public void AddDevice(Transform card)
    {
        card.SetParent(transform);
        // Fixed offset of 3 units right and 3 down inside the slot.
        card.localPosition = new Vector3(3, -3, 0);
    }
    void Start()
    {
        display.sprite = sprites.RandomElement();
    }
}
