/*
 * Changes the mask sprite when the patient's variation changes. MaskOn, MaskOff and NoMask use
 * elements 0, 1 and 2 of maskSprites, so the array must hold at least three sprites. Other values
 * leave the sprite unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MonaTheMole : MonoBehaviour
{
    public Image mask;

    public Sprite[] maskSprites;

    void Awake()
    {
        GetComponent<Patient>().OnVariationSet += SetVariation;
    }

    void SetVariation(String value)
    {
        switch (value)
        {
            case "MaskOn":
                mask.sprite = maskSprites[0];
                break;
            case "MaskOff":
                mask.sprite = maskSprites[1];
                break;
            case "NoMask":
                mask.sprite = maskSprites[2];
                break;
        }
    }

    private void OnEnable()
    {
        Debug.Log(gameObject.name);
    }
}
