/*
 * Runs a symptom-matching device that shows a symptom symbol on an info screen and checks it
 * against the symptom chosen on a knob. Enabling it resets health and charge, builds a 20-slot
 * mine layout, colours the lamps from that layout, and hands NextTask to the mount as its
 * callback. NextTask starts a loop that hides the symbol and then shows a random one. Pressing the
 * charge button stops the loop, scores the shown symbol against the knob's choice, and passes
 * NextTask to Invoke with a 3-second delay. A separate charge path checks the reached charge step
 * against the mine layout, lowers symptomHealth or records a failure, and blinks the reached lamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class BasisDevicePrototype2 : Device
{
    /// <summary>
    /// Links one symptom to the light and dark sprites shown for it and to the knob icon that
    /// SetSymptom enables when that symptom is selected.
    /// </summary>
    [System.Serializable]
    public class SymptomSprites
    {
        public Image knobIconDisplay;
        public Sprite spriteLight;
        public Sprite spriteDark;
        public SymptomPartData symptom;
    }

    public SymptomPartListData symptoms;
    public SymptomSprites[] symptomSprites;
    public Image background;
    public Sprite dark;
    public Sprite bright;
    public UIKnob knob;

    public UIButton button;
    public Image beam;
    public AudioInfo beamAudio;
    public AudioInfo beamStartAudio;

    public float timeToCharge;

    public float powerMultiplier = 0.3f;
    public float powerScale;

    public AnimationCurve chargeCurve;
    public AnimationCurve symbolMovementCurve;

    public GameObject symbol;
    public Image symbolFill;
    public Image symbolDark;

    /// <summary>
    /// OnTreatmentEnded reads this flag to decide whether an unfinished charge must still be ended
    /// and scored.
    /// </summary>
    bool charging;
    float timeOfBeginCharge;
    private float timeOfLastEndedCharge;
    private float timeOfBeamEnd;
    private float timeOfPointRemoved;
    /// <summary>
    /// A value of 0 means no charge. SetLampColors then skips the charge highlight, and
    /// CurrentChargeStep maps 0 to step 0.
    /// </summary>
    float chargeValue;

    public Color weakColor;
    public Color normalColor;
    public Color correctColor;
    public Color failColor;
    public Color chargeColor;

    public Material chargeMaterial;

    /// <summary>
    /// Kept in the range 0..1. It is reset to 1 on enable and on each NextTask, and lowered by
    /// ComputeDamage in CheckForSucces.
    /// </summary>
    private float symptomHealth = 1f;

    public Image[] lamps;

    public bool useHighlight = false;

    /// <summary>
    /// Holds one flag per charge step. A true flag marks a mine, and ending a charge on a mine
    /// counts as a failure.
    /// </summary>
    bool[] mineConfiguration;
    private bool shouldUpdate;
    /// <summary>
    /// This is null while the symbol is hidden, and OnChargeButtonDown counts a null as a match.
    /// </summary>
    private SymptomSprites currentSymbolOnInfoScreen;

    /// <summary>
    /// A non-null value means the symbol loop is running, which is the only time a charge button
    /// press is accepted.
    /// </summary>
    private Coroutine currentTaskRoutine;
    private Coroutine doBlink;

    void Awake()
    {
        // Loads the beam clip and mutes it; CheckForSucces later restarts playback from the start.
        GetComponent<AudioSource>().clip = beamAudio.GetAudio();
        GetComponent<AudioSource>().volume = 0f;
    }


    void Start()
    {
        MainUIHandler.Instance.SendToBack(infoScreen.transform );

        // SetSymptom ends in NextTask, so a symbol loop also starts here, besides the one started
        // by the mount callback.
        SetSymptom(knob.currentStep);

    }

    private void OnEnable()
    {
        shouldUpdate = true;
        symptomHealth = 1f;
        chargeValue = 0f;


        infoScreen.SetActive(true);
        // Must run before anything reads a charge step against the layout, because SetLampColors
        // and CheckForSucces index mineConfiguration.
        SetMineConfiguration();


        mount.MountToPatient(0.8f, NextTask);
    }

    IEnumerator DoChangingSymbolsFlows() {

        // This part runs inside StartCoroutine before NextTask stores the new handle, so
        // currentTaskRoutine still refers to the previous loop; stopping it keeps a single symbol
        // loop alive.
        if (currentTaskRoutine != null) {
            StopCoroutine(  currentTaskRoutine);
        }

        while (true)
        {
            symbol.SetActive(false);
            currentSymbolOnInfoScreen = null;

            // Each cycle keeps the symbol hidden for 0.1 to 2 seconds, then shows it for 0.25 to 2
            // seconds plus one frame.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 2f));
            symbol.SetActive(true);

            currentSymbolOnInfoScreen = symptomSprites.RandomElement();
            symbolFill.sprite = currentSymbolOnInfoScreen.spriteLight;
            symbolDark.sprite = currentSymbolOnInfoScreen.spriteDark;

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 2f));

            yield return null;
        }
    }

    /// <summary>
    /// Places min(2 × patients without symptoms, 4) mines, walking down from the top slot and
    /// skipping further each time a slot is taken. With two such patients, the mines land on 19,
    /// then 19−2−1=16, then 16−2−2=12, then 12−2−3=7. With no such patients, no mines are placed.
    /// </summary>
    void SetMineConfiguration()
    {
        mineConfiguration = new bool[20];

        int patientsWithoutSymptoms = GameDataManager.Instance.PatientStats.Count(patient => !patient.hasSymptoms);

        int counter = mineConfiguration.Length - 1;
        int numMines = 0;
        while (numMines < patientsWithoutSymptoms * 2 && numMines < 4)
        {
            while (mineConfiguration[counter])
            {
                counter = counter - 2 - numMines;
            }
            mineConfiguration[counter] = true;
            numMines++;
        }

        SetLampColors();
    }

    void Update()
    {
    }

    /// <summary>
    /// Lamp i reads mineConfiguration[i], so there can be at most 20 lamps. Mines show failColor,
    /// slots 18 and 19 show correctColor, slots from 3·20/4=15 up show normalColor, and the rest
    /// show weakColor. The first mine always sits on slot 19.
    /// </summary>
    void SetLampColors()
    {
        for (int i = 0; i < lamps.Length; i++)
        {
            if (mineConfiguration[i])
            {
                lamps[i].color = failColor;
            }
            else
            {
                if (i == mineConfiguration.Length - 1 || i == mineConfiguration.Length - 2)
                {
                    lamps[i].color = correctColor;
                }
                else
                {
                    lamps[i].color = i >= 3 * mineConfiguration.Length / 4 ? normalColor : weakColor;
                }
            }
        }

        // While charging, every lamp up to the current step gets the charge material or colour.
        // The other lamps lose any override material.
        for (int i = 0; i < lamps.Length; i++)
        {
            if (i <= CurrentChargeStep() && chargeValue != 0f)
            {
                if (useHighlight)
                {
                    lamps[i].material = chargeMaterial;
                }
                else
                {
                    lamps[i].color = (chargeColor);
                }
            }
            else
            {
                lamps[i].material = null;
            }
        }
    }


    /// <summary>
    /// Resets health and the fill, then starts a fresh symbol loop; the loop itself stops any
    /// earlier one.
    /// </summary>
    void NextTask()
    {

        Debug.Log("NextTask");



        symptomHealth = 1f;
        symbolFill.fillAmount = 1f;


        currentTaskRoutine = StartCoroutine( DoChangingSymbolsFlows() );
    }

    public float ComputeChargeValue() {
        // Normalises the elapsed charge time by timeToCharge and maps it through chargeCurve. For
        // example, 1 s of a 2 s charge evaluates the curve at 0.5.
        return chargeCurve.Evaluate((Time.time - timeOfBeginCharge) / timeToCharge);
    }

    public int CurrentChargeStep() {
        // Truncates chargeValue × 20 and caps the result at 19. For example, 0.52 gives step 10,
        // and 1.0 gives 20, which is capped to 19.
        return Mathf.Min( (int)(chargeValue * mineConfiguration.Length) , mineConfiguration.Length - 1 );
    }


    public void OnChargeButtonDown() {

		Debug.Log("POINTER DOWN!");

		// Presses during the 3-second pause, or before any loop has started, are ignored.
		if (currentTaskRoutine == null) {
			return;
		}


		StopCoroutine(currentTaskRoutine);
		currentTaskRoutine = null;



        // The knob step indexes symptomSprites here, so its order must match the knob's steps.
        if (currentSymbolOnInfoScreen == null || currentSymbolOnInfoScreen.symptom == symptomSprites[knob.currentStep].symptom)
        {
            AddSuccesStats();
        }
        else {
            AddFailStats();
        }

        this.Invoke(NextTask , 3f);
    }

    /// <summary>
    /// Releases the pressed look and locks the button before scoring, so the charge cannot be ended
    /// twice.
    /// </summary>
    void EndCharge()
    {
        timeOfLastEndedCharge = Time.time;

        SetButtonPressedOverride(false);
        button.interactable = false;

        charging = false;
        CheckForSucces();
    }


    void CheckForSucces()
    {
        // Landing on a mine records a failure. Otherwise the device deals damage and restarts the
        // beam audio, and either way the reached lamp blinks until coroutines are stopped.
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
    /// Returns the larger of 1/(19 − step) and 0.05 + 0.2 × charge. At step 10 with charge 0.52,
    /// this is max(0.111, 0.154) = 0.154. At step 19 the float division gives infinity, which the
    /// Clamp01 in CheckForSucces turns into 0 health.
    /// </summary>
    float ComputeDamage()
    {
        float strenghFuncValue = 1f / (mineConfiguration.Length - 1 - CurrentChargeStep());
        float timeFuncValue = 0.05f + chargeValue * 0.2f;
        return Mathf.Max(strenghFuncValue, timeFuncValue);
    }

    private IEnumerator DoBlink(int currentStep)
    {
        // Takes over the shared SymptomPointsBar blink state, which OnDeviceRemoved releases
        // again.
        SymptomPointsBar.overrideBlinkStatus.isSet = true;

        while (true) {
            if (useHighlight)
            {
                lamps[currentStep].material = chargeMaterial;
            }
            else
            {
                lamps[currentStep].color = (chargeColor);
            }

            symbolFill.color = Color.white;
            SymptomPointsBar.overrideBlinkStatus.value = true;

            yield return new WaitForSeconds(0.2f);

            if (useHighlight)
            {
                lamps[currentStep].material = null;
            }
            else
            {
                // On each off phase the lamp is restored to failColor or correctColor, whatever
                // colour it had before.
                lamps[currentStep].color = (mineConfiguration[currentStep] ? failColor : correctColor);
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
            // Null clears the override so the button falls back to its normal look.
            button.overrideMaterial = null;
            button.overrideSprite = null;
        }
    }

    public void SetSymptom(int index)
    {
        // Replaces the device's worksWith list with only the selected symptom, and index must be
        // valid for symptoms.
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

        NextTask();
    }


    public override void OnTreatmentEnded()
    {
        GetComponent<AudioSource>().volume = 0f;

        // EndCharge starts a blink coroutine, and the StopAllCoroutines below stops it together
        // with the symbol loop.
        if (charging)
        {
            EndCharge();
        }

        shouldUpdate = false;
        beam.enabled = false;

        StopAllCoroutines();


        beam.enabled = false;

    }

    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
        beam.enabled = false;
        GetComponent<AudioSource>().volume = 0f;
        SymptomPointsBar.overrideBlinkStatus.isSet = false;
    }
}
