/*
 * Shows one patient's book page: personal details on the left, and on the right the sanity
 * verdict, illness, symptom points, personality and treatment status. SetUp rebuilds the page from
 * the patient's current stats each time the page is enabled, and DoDeclareFlow replays the right
 * side as an animation of stamps and hand-written text. The writing sound is not owned here: every
 * start and stop goes through the PatientPagesHandler in handler, which must be set before the
 * page writes text or is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class PatientPage : MonoBehaviour
{
    public PatientData data;

    [Header("Left side")]
    [SerializeField] public Image photo;
    [SerializeField, Space] public Text day;
    [SerializeField, Space] public Text name;
    [SerializeField] public Text sex;
    [SerializeField] public Text age;
    [SerializeField] public Text occupation;
    [SerializeField, Space] public Text description;

    [Header("Right side")]
    [SerializeField] public GameObject sane;
    [SerializeField] public GameObject insane;

    [SerializeField] public Text illnessName;
    [SerializeField] public Text symptomPointAmountTitle;
    [SerializeField] public Text symptomPointAmount;
    [SerializeField] public Text symptomPointTypesTitle;
    [SerializeField] public List<Image> symptomPointTypes;

    [SerializeField] public Text personalityTitle;
    [SerializeField] public Text personalityName;
    [SerializeField] public Text plusPerk;
    [SerializeField] public Text minusPerk;
    [SerializeField] public Image personalitySymbol;

    [SerializeField] public Text currentStatus;
    [SerializeField] public Image currentStatusBox;
    [SerializeField] public Sprite awaitingTreatmentSprite;
    [SerializeField] public Sprite undergoingTreatmentSprite;
    [SerializeField] public Sprite TreatmentCompletedSprite;
    [SerializeField] public Sprite TreatmentFailedSprite;

    internal PatientPagesHandler handler;

    public virtual void Awake()
    {
        LocalizedFontHandler.HandleAllSubTexts(this);
    }

    private void OnEnable()
    {
        SetUp();
    }

    private void OnDisable()
    {
        // Mutes the writing sound when the page closes; Unity stops the page's coroutines on
        // deactivation, so a write cut off mid-flow would otherwise leave the sound on.
        SetWritingSound(false);
    }

    public void SetUp()
    {
        // Returns early without data; PatientPagesHandler calls SetUp again after assigning it.
        if (data == null)
            return;

        // Clears the right side first so the page does not keep icons, perks or status from an
        // earlier setup.
        ResetRightSide();
        
        
        var stats = GameDataManager.Instance.GetPatient(data);
        photo.sprite = data.ColorPhoto;
        photo.SetNativeSize();
        // Max keeps the day at least 1, so a patient whose scan day is still 0 shows day 1.
        day.text = Texts.Original.dayX.Translation(Mathf.Max(1, stats.dayOfCompletedMindScan)).ToUpper();
        name.text = data.patientName.Translation();
        sex.text = data.sex.Translation().ToUpper();
        age.text = data.ageIsKnown ? Texts.Original.x_yearsOld.Translation(data.age).ToUpper() : Texts.Original.unknown.Translation().ToUpper();
        occupation.text = data.occupation.Translation().ToUpper();
        description.text = data.journal.Translation();

        // Illness, symptom and personality details, and the symptom description appended to the
        // journal, appear only once the patient is declared sane or insane.
        if (stats.DeclaredSaneOrInsane)
        {
            description.text += "\n\n";
            description.text += data.symptom.description.Translation();

            Debug.Log("Setting Insane active: " + stats.declaredInsane);

            insane.SetActive(stats.declaredInsane);
            sane.SetActive(stats.declaredSane);

            if (stats.declaredInsane)
            {
                illnessName.text = data.symptom.displayName.Translation().ToUpper();
                symptomPointAmount.text = stats.symptomPoints.ToString();
                // Enables one icon per possible symptom part in slot order: with 5 slots and 3
                // parts, slots 0 to 2 show part icons and slots 3 and 4 are hidden with the
                // transparent sprite. Parts beyond the slot count are not shown.
                for (int i = 0; i < symptomPointTypes.Count; i++)
                {
                    if (i < stats.PossibleSymptomParts.Count)
                    {
                        symptomPointTypes[i].enabled = true;
                        symptomPointTypes[i].sprite = stats.PossibleSymptomParts[i].icon36x36;
                    }
                    else
                    {
                        symptomPointTypes[i].enabled = false;
                        symptomPointTypes[i].sprite = MainUIHandler.Instance.transparentSprite;
                    }
                }
            }
            else
            {
                // For a sane patient the icons only get the transparent sprite; they stay disabled
                // from ResetRightSide.
                symptomPointTypes.Map(s => s.sprite = MainUIHandler.Instance.transparentSprite);
            }

            personalityTitle.text = Texts.Original.personalityType.Translation().ToLower();
            personalityName.text = stats.hasPersonality ? data.personality.displayName.Translation().ToUpper() : Texts.Original.erased.Translation().ToUpper();
            // Perk texts are filled only when the personality has at least two perks, the first as
            // plus and the second as minus; otherwise they stay empty from the reset. An erased
            // personality also leaves both empty.
            if (stats.data.personality.perks.Count >= 2)
            {
                plusPerk.text = stats.hasPersonality ? stats.data.personality.perks[0].displayName : "";
                minusPerk.text = stats.hasPersonality ? stats.data.personality.perks[1].displayName : "";
            }

            personalitySymbol.enabled = stats.hasPersonality;
            // The sprite is set even while the symbol is disabled, so enabling it later, as
            // DoDeclareFlow does, shows this icon.
            personalitySymbol.sprite = data.personality.iconHugeForBook;
        }

        // Same status priority as the list entries: sane, then no symptoms, then zero health, then
        // currently in treatment, then declared insane; with no match the status stays empty after
        // the reset.
        if (stats.declaredSane)
        {
            currentStatusBox.sprite = awaitingTreatmentSprite;
            currentStatus.text = Texts.Original.noTreatmentNeeded.Translation().ToLower();
        }
        else if (!stats.hasSymptoms)
        {
            currentStatusBox.sprite = TreatmentCompletedSprite;
            currentStatus.text = Texts.Original.treatmentCompleted.Translation().ToLower();
        }
        else if (stats.healthPoints == 0)
        {
            currentStatusBox.sprite = TreatmentFailedSprite;
            currentStatus.text = Texts.Original.treatmentFailed.Translation().ToLower();
        }
        else if (DeviceSelector.isInTreatment && data == GameDataManager.Instance.currentPatient.data)
        {
            currentStatusBox.sprite = undergoingTreatmentSprite;
            currentStatus.text = Texts.Original.undergoingTreatment.Translation().ToLower();
        }
        else if (stats.declaredInsane)
        {
            if (stats.unlocked)
            {
                currentStatusBox.sprite = awaitingTreatmentSprite;
                currentStatus.text = Texts.Original.awaitingTreatment.Translation().ToLower();
            }
            else
            {
                currentStatusBox.sprite = TreatmentFailedSprite;
                currentStatus.text = "???";
            }
        }
    }

    public void StartDeclareFlow()
    {
        StartCoroutine(DoDeclareFlow());
    }

    /// <summary>
    /// Works from the texts SetUp already wrote: each label's text is saved and blanked, then
    /// written back letter by letter, so SetUp must have run with the declared stats first or the
    /// flow writes back empty labels. The two symptom title labels are not cleared by
    /// ResetRightSide, so their saved text is whatever they held before.
    /// </summary>
    public IEnumerator DoDeclareFlow()
    {
        insane.SetActive(false);
        sane.SetActive(false);
        string illnessNameText = illnessName.text;
        illnessName.text = "";
        string symptomPointTypesTitleText = symptomPointTypesTitle.text;
        symptomPointTypesTitle.text = "";
        symptomPointTypes.Map(s => s.enabled = false);
        string symptomPointAmountTitleText = symptomPointAmountTitle.text;
        symptomPointAmountTitle.text = "";
        string symptomPointAmountText = symptomPointAmount.text;
        symptomPointAmount.text = "";
        string personalityTitleText = personalityTitle.text;
        personalityTitle.text = "";
        string personalityNameText = personalityName.text;
        personalityName.text = "";
        string plusPerkText = plusPerk.text;
        plusPerk.text = "";
        string minusPerkText = minusPerk.text;
        minusPerk.text = "";
        personalitySymbol.enabled = false;
        string currentStatusText = currentStatus.text;
        currentStatus.text = "";
        var stats = GameDataManager.Instance.GetPatient(data);

        // Timeline: a 0.8 second pause, the first two stamp sounds together, 0.2 seconds, the
        // third stamp sound, then the sane or insane stamp appears.
        var longWait = new WaitForSeconds(0.8f);
        var shortWait = new WaitForSeconds(0.2f);
        yield return longWait;
        AudioHandler.Instance.stamp1.Play();
        AudioHandler.Instance.stamp2.Play();
        yield return shortWait;
        AudioHandler.Instance.stamp3.Play();

        insane.SetActive(stats.declaredInsane);
        sane.SetActive(stats.declaredSane);
        
        yield return longWait;
        // Written for either verdict; for a sane patient SetUp left the illness name empty, so
        // this writes nothing but still switches the writing sound on and off.
        yield return Write(illnessName, illnessNameText);

        if (stats.declaredInsane)
        {
            yield return longWait;
            yield return shortWait;
            yield return Write(symptomPointAmountTitle, symptomPointAmountTitleText);
            yield return shortWait;
            yield return Write(symptomPointAmount, symptomPointAmountText);
            yield return shortWait;
            yield return shortWait;

            yield return Write(symptomPointTypesTitle, symptomPointTypesTitleText);
            yield return shortWait;
            // Each slot costs one short wait even when it has no symptom part, so the pause grows
            // with the number of icon slots, not parts.
            for (int i = 0; i < symptomPointTypes.Count; i++)
            {
                if (i < stats.PossibleSymptomParts.Count)
                {
                    DoShortWritingSoundBurst();
                    symptomPointTypes[i].enabled = true;
                }
                yield return shortWait;
            }
            yield return shortWait;
        }


        yield return shortWait;
        yield return Write(personalityTitle, personalityTitleText);
        yield return shortWait;

        DoShortWritingSoundBurst();
        personalitySymbol.enabled = true;

        yield return shortWait;
        yield return Write(personalityName, personalityNameText);

        // Perks are written only if SetUp produced text for them, so patients with an erased
        // personality or fewer than two perks skip these steps and their waits.
        if (!string.IsNullOrEmpty(plusPerkText))
        {
            yield return shortWait;
            yield return Write(plusPerk, plusPerkText);
        }

        if (!string.IsNullOrEmpty(minusPerkText))
        {
            yield return shortWait;
            yield return Write(minusPerk, minusPerkText);
        }
        yield return longWait;
        yield return Write(currentStatus, currentStatusText);

        // While fewer than four patients are successfully examined, the map button blinks after
        // the flow; the blinking stops once that button is no longer interactable or the book is
        // no longer active in the hierarchy.
        if (GameDataManager.Instance.PatientStats.Count(patient => patient.SuccessfullyExamined) < 4)
        {
            MainUIHandler.Instance.DrawAttentionToButtonWithBlink(
                MainUIHandler.Instance.mapButton,
                2,
                () => !MainUIHandler.Instance.mapButton.interactable || !MainUIHandler.Instance.bookOfLunacy.gameObject.activeInHierarchy,
                startdelay: 2f,
                blinkDuration: 0.2f,
                delayBetweenEffects: 3);
        }
    }

    /// <summary>
    /// Runs as a nested coroutine when yielded, so the caller resumes only after every letter is
    /// written; the sound is on for exactly that span.
    /// </summary>
    IEnumerator Write(Text display, string text)
    {
        SetWritingSound(true);
        yield return TextUtils.WriteOutLetters(display, text);
        SetWritingSound(false);
    }

    /// <summary>
    /// Starts a separate coroutine, so the caller does not wait for the 0.1 second burst to end.
    /// </summary>
    private void DoShortWritingSoundBurst()
    {
        StartCoroutine(doWritingSound(0.1f));
    }

    IEnumerator doWritingSound(float duration)
    {
        SetWritingSound(true);
        yield return new WaitForSeconds(duration);
        SetWritingSound(false);
    }

    private void SetWritingSound(bool active)
    {
        handler.SetWritingSound(active);
    }

    /// <summary>
    /// The symptom and personality title labels are left untouched here; DoDeclareFlow blanks and
    /// restores them itself.
    /// </summary>
    private void ResetRightSide()
    {
        insane.SetActive(false);
        sane.SetActive(false);
        illnessName.text = "";
        symptomPointAmount.text = "";
        symptomPointTypes.Map(s => s.enabled = false);
        personalityName.text = "";
        personalitySymbol.enabled = false;
        plusPerk.text = "";
        minusPerk.text = "";
        currentStatus.text = "";
    }
}
