/*
 * Runs a charge-and-release treatment device: the knob picks the symptom, holding the charge
 * button sweeps chargeValue across 20 lamp slots, and releasing lands on one slot. Slots flagged
 * in mineConfiguration record a failure. Any other slot lowers symptomHealth, and Update then
 * drains symbolFill down to it while the beam and its audio run. When the fill hits zero a success
 * is recorded, and NextTask later refills the symbol and may re-place the mines. Update, the blink
 * coroutines and SetLampColors share chargeValue, mineConfiguration and the timestamps, and
 * shouldUpdate stops the loop once treatment ends or the device decouples.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BasisDevicePrototype : Device
{
    public SymptomPartListData symptoms;
    public SymptomSprites[] symptomSprites;

    /// <summary>
    /// SetSymptom copies the matching entry's sprites onto symbolFill and symbolDark and enables
    /// only that entry's knob icon.
    /// </summary>
    [System.Serializable]
    public class SymptomSprites
    {
        public Image knobIconDisplay;
        public Sprite spriteLight;
        public Sprite spriteDark;
        public SymptomPartData symptom;

    }
    public Image background;
    public Sprite dark;
    public Sprite bright;
    public UIKnob knob;
    public UIButton button;
    public Image beam;
    public SimpleSpriteAnimation beamAnimSparks;
    public AudioInfo beamAudio;
    public AudioInfo beamStartAudio;
    public Image deviceLight;
    public float timeToCharge;
    public float powerScale;

    /// <summary>
    /// One flag per lamp slot; a release on a true slot fails. Each slot covers 0.05 of
    /// chargeValue.
    /// </summary>
    bool[] mineConfiguration = new bool[20];
    public AnimationCurve chargeCurve;

    public AnimationCurve symbolMovementCurve;

    public GameObject symbol;
    public Image symbolFill;
    public Image symbolDark;
    /// <summary>
    /// Fill drained per second while it is above symptomHealth; 0.3 empties a full symbol in about
    /// 3.3 s.
    /// </summary>
    public float powerMultiplier = 0.3f;
    bool charging;

    float symptomHealth = 1f;
    float timeOfBeginCharge;
    float timeOfLastEndedCharge;
    float timeOfBeamEnd;
    float timeOfPointRemoved;
    /// <summary>
    /// Kept after release so CheckForSucces and the lamps can read it, then decays to 0 in Update.
    /// </summary>
    float chargeValue;

    public Color weakColor;
    public Color normalColor;
    public Color correctColor;
    public Color failColor;
    public Color failColor2;

    public Color chargeColor;
    public Material chargeMaterial;
    public Image[] lamps;

    public SimpleSpriteAnimationWithAudio brokenSparks;
    public bool useHighlight;

    bool shouldUpdate;

    /// <summary>
    /// While set, Update skips SetLampColors so the blink is not overwritten.
    /// </summary>
    Coroutine doBlink;

    private void Awake()
    {
        GetComponent<AudioSource>().clip = beamAudio.GetAudio();
        GetComponent<AudioSource>().volume = 0;
    }
    private void Start()
    {
        MainUIHandler.Instance.SendToBack(infoScreen.transform);

        SetSymptom(knob.currentStep);
    }

    /// <summary>
    /// NextTask is passed as the mount callback. mineConfiguration is not cleared here, so the
    /// lamps first show the previous layout.
    /// </summary>
    private void OnEnable()
    {
        isDoingExecutionFlow = false;
        shouldUpdate = true;
        symptomHealth = 1f;
        chargeValue = 0;

        infoScreen.SetActive(true);

        SetLampColors();
        mount.MountToPatient(0.8f, NextTask);
    }

    /// <summary>
    /// With no symptom-free patients all slots stay clear. Otherwise it makes count draws, or 1.5
    /// times count at 30 money or more, capped at 13 draws (18 above 35 money). Repeated indices
    /// can leave fewer mines than draws. Example: count 4 with money 40 gives 6 draws.
    /// </summary>
    IEnumerator SetMineConfiguration()
    {
        mineConfiguration = new bool[20];
        int count = GameDataManager.Instance.PatientStats.Count(patient => !patient.hasSymptoms);

        if (count > 0)
        {
            brokenSparks.Resume();
            int amountOfMines = GameDataManager.Instance.GetCurrentMoney() >= 30 ? count + count / 2 : count;
            int maxMines = GameDataManager.Instance.GetCurrentMoney() > 35 ? 18 : 13;
            for (int i = 0; i < amountOfMines && i < maxMines; i++)
            {
                int index = UnityEngine.Random.Range(0, mineConfiguration.Length);
                mineConfiguration[index] = true;
            }


            // A mine on the top slot makes a full charge fail.
            if (count >= 2 || numberOfSuccessesWithCurrentPatient >= 2)
            {
                mineConfiguration[mineConfiguration.Length - 1] = true;
            }
            
            // Leaves two or three mines in slots 16 to 19. Slot 19 is already set, so a lone mine
            // there gets a partner in slots 16 to 18, and if all four are mines, slot 17 is
            // cleared.
            if (count >= 2)
            {
                //minimum two because otherwise predictable
                int countOfMinesInLastQuarter = 0;
                for (int i = mineConfiguration.Length - 4; i < mineConfiguration.Length; i++)
                {
                    if (mineConfiguration[i])
                    {
                        countOfMinesInLastQuarter++;
                    }
                }

                if (countOfMinesInLastQuarter < 2)
                {
                    mineConfiguration[UnityEngine.Random.Range(mineConfiguration.Length - 4, mineConfiguration.Length - 1)] = true;
                }

                if (countOfMinesInLastQuarter == 4)
                {
                    mineConfiguration[mineConfiguration.Length - 3] = false;
                }
            }

        }

        SetLampColors();
        yield return null;
    }

    bool isDoingExecutionFlow;
    private void Update()
    {

        if (shouldUpdate == false) { return; }

        deviceLight.enabled = beam.isActiveAndEnabled;

        // The symbol stays hidden for 2.2 s after a point is removed, which covers NextTask's
        // refill at 1.8 s.
        symbol.SetActive(data.WorksWithTheCurrentSymptomsInSymptomBar() && symbolFill.fillAmount > 0 && Time.time - timeOfPointRemoved > 2.2f);
        if (beam.isActiveAndEnabled)
        {
            symbol.transform.localPosition = new Vector2(1f, 18);
        }
        else
        {
            // Bobs up to 5 pixels above 18 on a 5-second cycle measured from the beam end; 2.5 s
            // after the beam ends, the curve is read at 0.5.
            symbol.transform.localPosition = new Vector2(1, Mathf.RoundToInt(18 + symbolMovementCurve.Evaluate((Time.time - timeOfBeamEnd) * 0.2f % 1) * 5));
        }

        // Checked before chargeValue is recomputed, so a release scores last frame's value.
        if (charging && Input.GetMouseButtonUp(0))
        {
            EndCharge();
        }

        if (charging)
        {
            chargeValue = ComputeChargeValue();
        }

        if(doBlink == null)
        {
            SetLampColors();
        }
        

        // chargeValue 1 maps to slot 19, so holding to the end releases there automatically.
        if (charging && chargeValue >= 1)
        {
            EndCharge();
        }

        if (symbolFill.fillAmount - symptomHealth > 0)
        {
            beam.gameObject.SetActive(true);
            isDoingExecutionFlow = true;
            GetComponent<AudioSource>().volume = beamAudio.GetCombinedVolume(1);
            // Image clamps fillAmount to 0..1, so the drain lands exactly on 0.
            symbolFill.fillAmount -= powerMultiplier * Time.deltaTime;

            // One symptom point removed: NextTask refills the symbol after 1.8 s, and the
            // completed sound follows at 2 s.
            if (symbolFill.fillAmount == 0)
            {
                timeOfPointRemoved = Time.time;
                AddSuccesStats();
                if(NumberOfCorrectUses() == 1) //only when first is fixed wthe first time
                {
                    StartCoroutine(DoBlinkSymptomWheel());
                }

                this.Invoke(() => { AudioHandler.Instance.completed.Play(); }, 2f);
                this.Invoke(NextTask, 1.8f);
            }
        }
        else
        {
            isDoingExecutionFlow = false;
            symbolFill.color = Color.white;

            // 0.6 s after a release the blink stops. chargeValue falls by 1 per second except
            // within 1 s of a point removal, and the button re-arms once chargeValue is 0 and 1.75
            // s have passed.
            if (!charging && Time.time - timeOfLastEndedCharge > 0.6f)
            {
                if (doBlink != null)
                {
                    StopCoroutine(doBlink);
                    doBlink = null;
                    SymptomPointsBar.overrideBlinkStatus.isSet = false;
                }

                if (Time.time - timeOfPointRemoved > 1f)
                {
                    chargeValue -= 1 * Time.deltaTime;
                }

                if (chargeValue <= 0)
                {
                    chargeValue = 0;

                    if (Time.time - timeOfPointRemoved > 1.75f)
                    {
                        button.interactable = true;
                    }
                }
            }

            if (beam.isActiveAndEnabled)
            {
                beam.gameObject.SetActive(false);
                timeOfBeamEnd = Time.time;
                GetComponent<AudioSource>().volume = 0;
            }
            deviceLight.enabled = beam.isActiveAndEnabled;
        }
    }

    /// <summary>
    /// 15 s after the first correct use, blinks the knob button if the knob still has not moved,
    /// and keeps blinking until it does.
    /// </summary>
    IEnumerator DoBlinkSymptomWheel()
    {
        int knobSetting = knob.currentStep;
        yield return new WaitForSeconds(15f);
        if (knobSetting == knob.currentStep)
        {
            MainUIHandler.Instance.DrawAttentionToButtonWithBlink(knob.GetComponent<UIButton>(), 3, () => !(knobSetting == knob.currentStep));
        }
    }

    /// <summary>
    /// Mines alternate between two colours every third of a second. Mine-free slots 18 and 19 show
    /// correctColor, slots below 15 (3 * 20 / 4) show weakColor, and slots 15 to 17 show
    /// normalColor. Lamps up to CurrentChargeStep then take the charge look. There must be no more
    /// lamps than the 20 slots.
    /// </summary>
    void SetLampColors()
    {
        int blink = (int)(Time.time * 3);
        for (int i = 0; i < lamps.Length; i++)
        {
            if (mineConfiguration[i])
            {
                lamps[i].color = blink % 2 == 0 ? failColor : failColor2;
            }
            else if (i >= mineConfiguration.Length - 2)
            {
                lamps[i].color = correctColor;
            }
            else
            {
                lamps[i].color = i < 3 * mineConfiguration.Length / 4 ? weakColor : normalColor;
            }
        }

        for (int i = 0; i < lamps.Length; i++)
        {
            if (i <= CurrentChargeStep() && chargeValue != 0)
            {
                if (useHighlight)
                {
                    lamps[i].material = chargeMaterial;
                }
                else
                {
                    lamps[i].color = chargeColor;
                }
            }
            else
            {
                lamps[i].material = null;
            }
        }
    }

    void NextTask()
    {
        StartCoroutine(DoNextTaskFlow());
    }

    /// <summary>
    /// New mines are placed before the first success with a patient. Later they are placed on every
    /// third success, or on a 33 percent chance, but only once the device has had a success since
    /// it was added.
    /// </summary>
    IEnumerator DoNextTaskFlow()
    {
        controls.interactable = false;

        if (numberOfSuccessesWithCurrentPatient == 0 || ((numberOfSuccessesWithCurrentPatient % 3 == 0 || MathUtils.Chance(0.33f)) && numberOfSuccessesSinceDeviceAdded != 0))
        {
            yield return SetMineConfiguration();
        }

        ResetSymptomHealth();
        controls.interactable = true;
    }

    private void ResetSymptomHealth()
    {
        symptomHealth = 1;
        symbolFill.fillAmount = 1;
    }

    /// <summary>
    /// Reads chargeCurve at the hold time divided by timeToCharge; with timeToCharge 2, one second
    /// of holding reads the curve at 0.5.
    /// </summary>
    public float ComputeChargeValue()
    {
        return chargeCurve.Evaluate((Time.time - timeOfBeginCharge) / timeToCharge);
    }

    /// <summary>
    /// 0.42 gives slot 8; 1.0 gives 20, which is capped to 19.
    /// </summary>
    public int CurrentChargeStep()
    {
        return Mathf.Min((int)(chargeValue * mineConfiguration.Length), mineConfiguration.Length - 1);
    }

    public void OnChargeButtonDown()
    {
        if(!data.WorksWithTheCurrentSymptomsInSymptomBar())
        {
            return;
        }

        beamStartAudio.Play(0.6f);
        charging = true;
        SetButtonPressedOverride(true);
        timeOfBeginCharge = Time.time;
    }

    /// <summary>
    /// The button stays disabled until Update re-arms it. The sparks are mirrored at random and
    /// restarted before the slot is scored.
    /// </summary>
    void EndCharge()
    {
        timeOfLastEndedCharge = Time.time;
        SetButtonPressedOverride(false);
        button.interactable = false;
        charging = false;
       beamAnimSparks.transform.localScale = new Vector3(MathUtils.CoinFlip() ? 1 : -1, 1, 1);
        beamAnimSparks.SetCurrentFrame(0);
        CheckForSucces();
    }

    /// <summary>
    /// A mine slot records a failure and leaves symptomHealth alone; either way the landing lamp
    /// blinks.
    /// </summary>
    private void CheckForSucces()
    {
        if (mineConfiguration[CurrentChargeStep()])
        {
            AddFailStats();
        }
        else
        {
            float damage = ComputeDamage();
            symptomHealth -= damage;
            symptomHealth = Mathf.Clamp01(symptomHealth);
            GetComponent<AudioSource>().Stop();
            GetComponent<AudioSource>().Play();
        }
        doBlink = StartCoroutine(DoBlink(CurrentChargeStep()));
    }

    /// <summary>
    /// Takes the larger of 1 over the slots above the landing slot and 0.05 plus a fifth of the
    /// charge. Slot 15 at charge 0.78 gives max(0.25, 0.206) = 0.25, and slot 18 gives 1. Slot 19
    /// divides by zero, giving infinity, which the clamp in CheckForSucces turns into health 0.
    /// </summary>
    float ComputeDamage()
    {
        var failDamage = 1f / (mineConfiguration.Length - 1 - CurrentChargeStep());
        var successDamage = 0.05f + chargeValue * 0.2f;
        return Mathf.Max(failDamage, successDamage);
    }

    /// <summary>
    /// Loops every 0.2 s until Update stops it, once the fill has caught up and 0.6 s have passed,
    /// or until StopAllCoroutines runs.
    /// </summary>
    IEnumerator DoBlink(int currentStep)
    {
        SymptomPointsBar.overrideBlinkStatus.isSet = true;

        while (true)
        {
            if (useHighlight)
            {
                lamps[currentStep].material = chargeMaterial;
            }
            else
            {
                lamps[currentStep].color = chargeColor;
            }
            symbolFill.color = Color.white;
            SymptomPointsBar.overrideBlinkStatus.value = true;
            yield return new WaitForSeconds(0.2f);

            if(useHighlight)
            {
                lamps[currentStep].material = null;
            }
            else
            {
                lamps[currentStep].color = mineConfiguration[currentStep] ? failColor : correctColor;
            }
            symbolFill.color = Color.gray;
            SymptomPointsBar.overrideBlinkStatus.value = false;
            yield return new WaitForSeconds(0.2f);
        }

    }

    void SetButtonPressedOverride(bool pressed)
    {
        if (pressed)
        {
            button.overrideMaterial = button.pressedMaterial;
            button.overrideSprite = button.pressedSprite;
        }
        else
        {
            button.overrideMaterial = null;
            button.overrideSprite = null;
        }
    }

    /// <summary>
    /// Makes symptoms[index] the device's only symptom and refills the symbol, discarding any
    /// partial progress.
    /// </summary>
    public void SetSymptom(int index)
    {
        data.worksWith.Clear();
        data.worksWith.Add(symptoms[index]);
        foreach (var symptomSprite in symptomSprites)
        {
            if (symptomSprite.symptom == symptoms[index])
            {
                symbolFill.sprite = symptomSprite.spriteLight;
                symbolDark.sprite = symptomSprite.spriteDark;
                symptomSprite.knobIconDisplay.enabled = true;
            }
            else
            {
                symptomSprite.knobIconDisplay.enabled = false;
            }
        }

        ResetSymptomHealth();
    }
    /// <summary>
    /// A charge in progress is still scored; Update then stays idle until OnEnable runs.
    /// </summary>
    public override void OnTreatmentEnded()
    {
        GetComponent<AudioSource>().volume = 0;
        if (charging)
        {
            EndCharge();
        }
        shouldUpdate = false;
        beam.gameObject.SetActive(false);
        StopAllCoroutines();
    }

    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
        beam.gameObject.SetActive(false);

        GetComponent<AudioSource>().volume = 0;
        SymptomPointsBar.overrideBlinkStatus.isSet = false;
        ResetSymptomHealth();
    }

    /// <summary>
    /// Like OnTreatmentEnded, it scores a charge in progress and idles Update, but it leaves
    /// coroutines and audio volume as they are.
    /// </summary>
    public override void Decouple()
    {
        base.Decouple();

        if (charging)
        {
            EndCharge();
        }

        shouldUpdate = false;
        beam.gameObject.SetActive(false);
    }
}
