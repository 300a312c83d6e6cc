/*
 * Shows one patient as a clickable card with a portrait, perk icons with tooltips, and symptom
 * icons. All of these are drawn from the PatientData together with the live stats that
 * GameDataManager returns for it. SetUp refreshes the card, and perk icons appear only once the
 * patient is declared insane. Nervous perks register a per-frame handler that Update runs to blink
 * their icons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PatientCard : MonoBehaviour
{
    /// <summary>
    /// Filled by SetUp with one entry per Nervous perk and run every frame by Update.
    /// </summary>
    List<Action> perkHandlersToBeCalledOnUpdate = new List<Action>();
    public List<UIButton> perkIcons;
    public PatientData data;
    public UIButton button;
    public Image cardBackgroundDisplay;
    public Sprite activeCardBackground;
    public Sprite inactiveCardBackground;
    public Image portraitDisplay;
    public Text symptomAmountDisplay;
    public List<Image> symptomIcons;
    public ColorData colorOfActiveSymbols;
    public ColorData colorOfInactiveSymbols;
    public Image unknown;

    void OnEnable()
    {
        UpdatePerkIconsVisiblility();
    }
    /// <summary>
    /// Passing null keeps the current data and only refreshes the display, so data must already be
    /// set.
    /// </summary>
    public void SetUp(PatientData patientData = null)
    {
        if(patientData!=null)
            data = patientData;

        // Stops at whichever list is shorter, so extra perks get no icon and extra icons keep
        // their old sprite.
        for (int i = 0; i < perkIcons.Count && i < data.personality.perks.Count; i++)
        {
            perkIcons[i].normalSprite = data.personality.perks[i].icon;
            // The tooltip is the perk name, uppercased and in quotes, then a blank line, then its
            // translated description.
            perkIcons[i].tooltip = "'" + data.personality.perks[i].displayName.Translation().ToUpper() + "'\n\n" + data.personality.perks[i].toolTip.Translation();
            if (data.personality.perks[i].type == PersonalityPerkData.Type.Nervous)
            {
                perkHandlersToBeCalledOnUpdate.Add(HighligtNervousPerkIcons);
            }
        }
        
        UpdatePerkIconsVisiblility();

        var stats = GameDataManager.Instance.GetPatient(data);
        // Patients who are unavailable or resting stay clickable but get the disabled sprite, the
        // gray photo and the inactive symbol color.
        if (stats.AvailableForVisit && !stats.IsResting)
        {
            button.interactable = true;
            button.overrideSprite = null;
            portraitDisplay.sprite = data.smallColorPhoto;
            foreach (var image in symptomIcons)
            {
                image.color = colorOfActiveSymbols;
            }
            symptomAmountDisplay.color = colorOfActiveSymbols;
        }
        else
        {
            Debug.Log(stats.data.patientName + " is resting");
            button.interactable = true;
            button.overrideSprite = button.disabledSprite;
            portraitDisplay.sprite = data.smallGrayPhoto;
            foreach (var image in symptomIcons)
            {
                image.color = colorOfInactiveSymbols;
            }
            symptomAmountDisplay.color = colorOfInactiveSymbols;
        }

        // Symptoms are revealed only for patients declared insane; otherwise the unknown marker
        // shows and the count is blank.
        if (stats.declaredInsane)
        {
            unknown.enabled = false;
            // Example: three symptom parts on five icons fill the first three and hide the last
            // two.
            for (int i = 0; i < symptomIcons.Count; i++)
            {
                if (i < stats.PossibleSymptomParts.Count)
                {
                    symptomIcons[i].enabled = true;
                    symptomIcons[i].sprite = stats.PossibleSymptomParts[i].icon9x9;
                }
                else
                {
                    symptomIcons[i].enabled = false;
                }
            }
            symptomAmountDisplay.text = stats.symptomPoints.ToString();
        }
        else
        {
            unknown.enabled = true;
            foreach (var image in symptomIcons)
            {
                image.enabled = false;
            }
            symptomAmountDisplay.text = "";
        }
    }

    public void SetSelected(bool value)
    {
        if (value)
            button.Select();
        else
            button.Deselect();
        SetToolTipsEnabled(value);
    }

    /// <summary>
    /// Tooltips follow selection because they are switched by enabling or disabling the perk icons'
    /// UIButton components.
    /// </summary>
    public void SetToolTipsEnabled(bool value)
    {
        foreach (var perkIcon in perkIcons)
        {
            perkIcon.GetComponent<UIButton>().enabled = value;
        }
    }

    public void OnClicked()
    {
        MainUIHandler.Instance.mapScreen.OnPatientCardClicked(data);
    }

    void Update()
    {
        foreach (var action in perkHandlersToBeCalledOnUpdate)
        {
            action();
        }
    }

    /// <summary>
    /// Blinks every quarter second while health points are 1 or less: (int)(Time.time * 4) is even
    /// from 0 to 0.25 s and odd from 0.25 to 0.5 s, and so on.
    /// </summary>
    private void HighligtNervousPerkIcons()
    {
        for (int i = 0; i < perkIcons.Count && i < data.personality.perks.Count; i++)
        {
            if (data.personality.perks[i].type == PersonalityPerkData.Type.Nervous)
            {
                bool highlighted = (int)(Time.time * 4) % 2 == 0 &&
                                   !(GameDataManager.Instance.GetPatient(data).healthPoints > 1);
                perkIcons[i].overrideMaterial = highlighted ? MainUIHandler.Instance.highlightedMaterial : null;
            }
        }
    }

    private void UpdatePerkIconsVisiblility()
    {
        for (int i = 0; i < perkIcons.Count; i++)
        {
            perkIcons[i].gameObject.SetActive(GameDataManager.Instance.GetPatient(data).declaredInsane);
        }
    }
}
