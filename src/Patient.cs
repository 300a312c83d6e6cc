/*
 * Represents the patient currently in the scene. It publishes itself through a static instance
 * and, when enabled, fetches its stats record for its data from GameDataManager. Treat is the main
 * path: it applies a device's success or failure values to health and personality, plays sounds,
 * and may speak, set bar cooldowns or prompt the player toward the book. Update clamps both stats
 * into 0..6 every frame, so code that adds to them can briefly leave the range. OnTreatmentStarted
 * should run at the start of each treatment to reset the per-treatment counter and the snapshots
 * that later checks read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using static StringExtensions;
using static GameDataManager;
using System.Linq; 
public class Patient : MonoBehaviour
{
    /// <summary>
    /// Set in OnEnable and cleared only in OnDestroy; Get returns it as is.
    /// </summary>
    static Patient Instance;
    public PatientData data;
    /// <summary>
    /// Reset to zero by OnTreatmentStarted. Treat warns when it equals exactly 3, and OverDosed
    /// becomes true from 4.
    /// </summary>
    public int numberOfDrugsGivenThisTreatment;
    /// <summary>
    /// Snapshot taken in OnTreatmentStarted; PatientMonitor compares it with the live value to
    /// flash the personality icon.
    /// </summary>
    public bool hadPersonalityAtStartOfTreatment;
    public int symptompointsAtStartOfTreatment;

    [Header("Speech")]
    public TextMonitor speechBox;
    public Face face;
    public Mouth mouth;
    [HideInInspector] public Face.Expression baseMood;




    float healthRegenerationRate = 0.005f;
    float personalityRegenerationRate = 0.01f;
    public PatientStats stats { get; private set; }
    public event Action<string> OnVariationSet;
    public string currentVariation { get; private set; }

    [Header("Editor:")]
    public string textureAssetsPatientFolderName;
    public string textureAssetsPatientFilesName;


    /// <summary>
    /// A single variation counts as having none; two or more are needed.
    /// </summary>
    public bool HasVariations => data.variations != null && data.variations.Length > 1;

    public bool OverDosed => numberOfDrugsGivenThisTreatment > 3;

    public static Patient Get()
    {
        return Instance;
    }

    /// <summary>
    /// Runs before OnEnable, so the face already points back to this patient when blinking starts.
    /// </summary>
    private void Awake()
    {
        face.patient = this;
        mouth.pitch = data.voicePitch;
    }

    void OnEnable()
    {
        Instance = this;


        // Stats stays null until this runs, which is why Update checks for null.
        stats = GameDataManager.Instance.GetPatient(data);

        // The coroutine is started on the eyes component, so it runs for that component's lifetime
        // rather than this one's.
        face.eyes.StartCoroutine(face.eyes.DoIdleBlinking(data.blinkAmountMultiplier));
    }

    public virtual void SetVariation(string value)
    {
        currentVariation = value;
        OnVariationSet?.Invoke(value);
    }

    private void Update()
    {
        if (stats != null)
        {
            // Example: health 5 plus a +3 device gives 8 for the rest of the frame, then is pulled
            // back to 6 here.
            stats.healthPoints = Mathf.Clamp(stats.healthPoints, 0, 6);
            stats.personalityPoints = Mathf.Clamp(stats.personalityPoints, 0, 6);
        }
    }

    public void OnTreatmentStarted()
    {
        // The opening remark is only spoken when at least one patient record has no symptoms and
        // the current patient still has a personality.
        if (GameDataManager.Instance.PatientStats.Count(p => !p.hasSymptoms) != 0 && GameDataManager.Instance.currentPatient.hasPersonality)
        {
            StartCoroutine(DoStartTreatmentSpeak());
        }


        // These resets come after the coroutine starts, but the coroutine reads stats only after
        // its delay.
        numberOfDrugsGivenThisTreatment = 0;
        hadPersonalityAtStartOfTreatment = stats.hasPersonality;
        symptompointsAtStartOfTreatment = stats.symptomPoints;
    }

    IEnumerator DoStartTreatmentSpeak()
    {
        // Symptom points are clamped to 1..5, giving a 1.75 to 2.75 second wait: 0 points gives
        // 1.75 s, 4 gives 2.5 s, and 9 gives 2.75 s.
        var speakAfter = Mathf.Clamp(stats.symptomPoints, 1, 5) * 0.25f + 1.5f;
        yield return new WaitForSeconds(speakAfter);
        // Checked again after the wait so nothing is said if the treatment ended meanwhile.
        if (DeviceSelector.isInTreatment)
        {
            if (data.canSpeak)
            {
                Speak(Texts.Original.treatmentStartedSpeeches.RandomElement().Translation(), Face.Expression.Worried, Priority.Low, 3f);
            }
        }
    }

    public void Treat(DeviceData deviceData, bool succes)
    {
        // Both cooldown states are read before anything changes, so cooldowns set later in this
        // call only affect later calls.
        bool healthBarCooldown = MainUIHandler.Instance.patientMonitor.healthBar.coolDownInfo.isOnCooldown;
        bool personalityBarCooldown = MainUIHandler.Instance.patientMonitor.personalityBar.coolDownInfo.isOnCooldown;

        if (succes == true)
        {
            face.OnTreated(true);

            // The warning comes when a device with the quantity flag is used while the counter
            // stands at exactly 3, one use before OverDosed.
            if (GameDataManager.Instance.GetDevice(deviceData).quantity && Patient.Get().numberOfDrugsGivenThisTreatment == 3)
            {
                if (data.canSpeak)
                {
                    string randomSpeech = Texts.Original.allmostOverdosedSpeeches.RandomElement().Translation();
                    Speak(randomSpeech, Face.Expression.Denial, Priority.Low, 3f);
                }
            }

            MainUIHandler.Instance.symptomPointsBar.DestroyHighlightedPoints();


            if (personalityBarCooldown == false)
            {
                // Personality only changes while the patient still has some, unless the device's
                // value is 6, which can restore it from zero.
                if (stats.personalityPoints > 0 || deviceData.personalityOnSucces == 6)
                {
                    if (deviceData.powerLevel != 0)
                    {
                        // A non-zero power level defers the change by 1.3 s. The coroutine then
                        // picks the gain sound only for a positive amount, so zero plays the loss
                        // sound.
                        StartCoroutine(AddPersonalityPointDelayed(1.3f, deviceData.personalityOnSucces));
                    }
                    else
                    {
                        // Sounds play only when the change can move the value inside 0..6; the
                        // addition itself is unconditional and relies on Update to clamp.
                        if(deviceData.personalityOnSucces > 0 && stats.personalityPoints < 6)
                        {
                            AudioHandler.Instance.gainPersonality.Play();
                        }

                        else if(deviceData.personalityOnSucces < 0 && stats.personalityPoints > 0)
                        {
                            AudioHandler.Instance.personalityPointLost.Play();
                        }

                        stats.personalityPoints += deviceData.personalityOnSucces;
                    }
                }
            }

            if (healthBarCooldown == false)
            {
                if(deviceData.healthOnSucces > 0 && stats.healthPoints < 6)
                {
                    AudioHandler.Instance.destress.Play();
                }

                stats.healthPoints += deviceData.healthOnSucces;
            }

            if (deviceData.setsPersonalityOnCooldown)
            {
                // The flag itself is passed on, and it is always true inside this branch.
                MainUIHandler.Instance.patientMonitor.personalityBar.SetOnCooldown(deviceData.setsPersonalityOnCooldown);
            }

            if (deviceData.setsHealthOnCooldown)
            {
                MainUIHandler.Instance.patientMonitor.healthBar.SetOnCooldown(deviceData.setsHealthOnCooldown);
            }
        }
        else
        {
            Device currentDevice = MainUIHandler.Instance.deviceSelector.currentDevice;
            // The hint is skipped on hard difficulty, once the book has been opened since the
            // device was added, or after 3 correct uses.
            if(!GameDataManager.Instance.IsHardDifficulty && !MainUIHandler.Instance.deviceSelector.currentDevice.hasLookedAtDeviceInBookSinceAdded && currentDevice.NumberOfCorrectUses() < 3)
            {
                // With no correct uses the blink count grows with failures: 2 fails gives 3
                // blinks. Any correct use gives 1.
                var numberOfBlinksBeforeTurningRed = currentDevice.NumberOfCorrectUses() == 0 ? currentDevice.NumberOfFails() + 1 : 1;
                // The book counts as looked at as soon as its object is active in the hierarchy.
                Func<bool> wasLookedAtPredicate = () =>
                {
                    return MainUIHandler.Instance.bookOfLunacy.gameObject.activeInHierarchy;
                };

                MainUIHandler.Instance.DrawAttentionToButtonWithBlinkHybrid(MainUIHandler.Instance.bookButton, 3, numberOfBlinksBeforeTurningRed, wasLookedAtPredicate);
            }


            // Face reaction, screen shake and speech happen only for devices that have a health
            // penalty and only while the health bar is not cooling down.
            if (deviceData.healthOnFail != 0 && healthBarCooldown == false)
            {
                face.OnTreated(false);
                MainUIHandler.Instance.ShakeScreen();
                string voiceOver;
                float speechLifeTime = 1.5f;
                // A tip needs both (correct ≤ 2 or fails ≤ 2) and (correct ≤ 5 or fails ≤ 1).
                // Example: 6 correct and 1 fail passes both; 6 correct and 2 fails fails the
                // second. Tips stay up for 5 s instead of 1.5 s.
                if (currentDevice != null && (currentDevice.NumberOfCorrectUses() <= 2 || currentDevice.NumberOfFails() <= 2) && (currentDevice.NumberOfCorrectUses() <= 5 || currentDevice.NumberOfFails() <= 1) && currentDevice.data.helpTips != null && currentDevice.data.helpTips.Count > 0)
                {
                    voiceOver = currentDevice.data.helpTips.RandomElement().Translation();
                    speechLifeTime = 5f;
                }
                else
                {
                    voiceOver = Texts.Original.treatmentFailSpeeches.RandomElement().Translation();
                }

                // Pleading is possible only at 3 health or less, with chance (6 − health)/10: 0.3
                // at 3 and 0.6 at 0. It also doubles the display time.
                if (stats.healthPoints <= 3 && UnityEngine.Random.value < (6 - stats.healthPoints) / 10f)
                {
                    speechLifeTime *= 2f;
                    voiceOver += "\n" + Texts.Original.treatmentFailPleadingSpeeches.RandomElement().Translation();
                }

                if (stats.healthPoints > 0 && data.canSpeak)
                {
                    Speak(voiceOver, Face.Expression.Denial, Priority.Low, speechLifeTime);
                }

                var deviceInfo = GameDataManager.Instance.GetDevice(deviceData);
                // On non-hard difficulty with no successes yet, the penalty lands only while
                // health is above 1 and the fail count is 1, 4, 7 and so on. Example: health 4 and
                // 2 fails means no loss.
                if (GameDataManager.Instance.IsHardDifficulty || deviceInfo.numberOfSuccesses > 0 || (stats.healthPoints > 1 && deviceInfo.numberOfFails % 3 == 1))
                {
                    stats.healthPoints += deviceData.healthOnFail;
                }

                if (deviceData.healthOnFail < 0)
                {
                    AudioHandler.Instance.mistake.Play();
                }
            }
            else if (deviceData.healthOnFail < 0)
            {
                AudioHandler.Instance.mindscanWrongSound.Play( 0.5f );
            }


            // Unlike health, the personality penalty ignores difficulty and success history.
            if (deviceData.personalityOnFail != 0 && personalityBarCooldown == false)
            {
                stats.personalityPoints += deviceData.personalityOnFail;

                if (deviceData.personalityOnFail < 0)
                {
                    AudioHandler.Instance.personalityPointLost.Play();
                }
            }
        }
    }

    public void TakeDamage(int healthpointsToLose)
    {
        // Works on GameDataManager's current patient record rather than on stats, and does not
        // clamp.
        GameDataManager.Instance.currentPatient.healthPoints -= healthpointsToLose;
        MainUIHandler.Instance.ShakeScreen();
        AudioHandler.Instance.mistake.Play();
    }

    IEnumerator AddPersonalityPointDelayed(float delay, int amount)
    {
        yield return new WaitForSeconds(delay);
        stats.personalityPoints += amount;
        (amount > 0 ? AudioHandler.Instance.gainPersonality : AudioHandler.Instance.personalityPointLost).Play();
    }

    /// <summary>
    /// Passed to the mouth as a callback so the spoken text can change the expression; keys that
    /// don't parse leave the expression as it is.
    /// </summary>
    public void ParseExpressionFromStringKey(string key)
    {
        if (Enum.TryParse(key, out Face.Expression result))
        {
            face.currentExpression = result;
        }
    }

    public void ResetFaceExpression()
    {
        face.currentExpression = baseMood;
    }

    /// <summary>
    /// The default lifetime of 1000 s keeps text up until something replaces it. The return value
    /// from the mouth is passed back so a coroutine can yield on it.
    /// </summary>
    public YieldInstruction Speak(string whatToSay, Face.Expression mood, Priority priority = Priority.Low, float messageLifeTime = 1000)
    {
        face.currentExpression = mood;

        return mouth.Speak(speechBox, whatToSay, priority, messageLifeTime, ParseExpressionFromStringKey);
    }

    public void ClearSpeechText(Priority priority)
    {
        // Clears the text by speaking an empty string at the given priority while keeping the
        // current expression.
        Speak("", face.currentExpression, priority, 1000f);
    }


    public void OnNewInkTestImage()
    {
    }

    void OnDestroy()
    {
        // Get returns null after destruction.
        Instance = null;
    }
}
