/*
 * Drives the top-right screen, which shows a patient photo, an animated patient character from its
 * children, an empty location or a placeholder, and sets the top-right label to match. Each mode
 * also tells the patient monitor which bars to show. Showing a photo restarts a noise clip whose
 * volume then fades along noiseFallOff.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;

public class TopRightTV : MonoBehaviour
{
    public Image imageDisplay;
    public Material normalImageMaterial;
    public Material brokenImageMaterial;
    public Image locationBackground;

    public GameObject patientContainer;
    public GameObject travelAnimationHolder;
    public List<Image> cityParts;
    public SimpleSpriteAnimation heightMeter;
    public SimpleSpriteAnimation speedometer;

    public Sprite noPicture;

    public AnimationCurve noiseFallOff;

    [SerializeField]
    private List<Patient> patients;
    private Patient currentCharacter;

    public AudioSource noise;

    public PatientData unknown;
    private float timeOfLastShownPhoto;

    private void Awake()
    {
        // Includes inactive children, so every character can be found and switched on later.
        patients = new List<Patient>(GetComponentsInChildren<Patient>(true));
    }

    private void Update()
    {
        // Volume is 0.02 times the curve read at half the elapsed time, so 2 s after a photo the
        // curve is read at 1; the noise is silent while the image is hidden.
        noise.volume = imageDisplay.IsActive() ? 0.02f * noiseFallOff.Evaluate((Time.time - timeOfLastShownPhoto) * 0.5f) : 0f;
    }


    public void ShowPatientPhoto(PatientData patientData, bool allowShowBars = false)
    {
        if (patientData == null)
        {
            patientData = unknown;
        }

        timeOfLastShownPhoto = Time.time;

        noise.Stop();
        noise.Play();

        MainUIHandler.Instance.topRightLabel.text = patientData.patientName.Translation().ToLower();

        patientContainer.SetActive(false);
        locationBackground.gameObject.SetActive(false);
        imageDisplay.gameObject.SetActive(true);
        imageDisplay.sprite = patientData.photo;
        imageDisplay.SetNativeSize();
        UpdateBars(patientData, allowShowBars);
    }
    /// <summary>
    /// On a location the bars describe the current patient whatever patientData is. Mind-scan bars
    /// need a patient who is declared insane or has had stress revealed, and symptom points need a
    /// declared-insane patient.
    /// </summary>
    private void UpdateBars(PatientData patientData, bool allowShowBars = false)
    {
        if (allowShowBars)
        {
            var patient = MainUIHandler.isOnLocation ? GameDataManager.Instance.currentPatient : GameDataManager.Instance.GetPatient(patientData);
            var canDoMindscan = patient != null && allowShowBars && (patient.declaredInsane || patient.stressRevealedInEvent);
            var symptompointsRevealed = patient != null && allowShowBars && patient.declaredInsane;
            MainUIHandler.Instance.patientMonitor.ShowBars(canDoMindscan, symptompointsRevealed);
        }
        else
        {
            MainUIHandler.Instance.patientMonitor.ShowBars(false);
        }
    }

    public void ShowCurrentPatient()
    {
        ShowCharacter(GameDataManager.Instance.currentPatient.data, true);
    }

    public void ShowCharacter(PatientData data, bool showLocation = false)
    {
        MainUIHandler.Instance.topRightLabel.text = data.patientName.Translation().ToLower();

        imageDisplay.gameObject.SetActive(false);

        // When showLocation is false, the background is left as it was.
        if (showLocation)
        {
            locationBackground.gameObject.SetActive(true);
        }
        // Swaps characters only when none is shown, the shown one is hidden, or the data differs;
        // if no child matches, no character stays active.
        if (currentCharacter == false || currentCharacter.isActiveAndEnabled == false || currentCharacter.data != data)
        {
            currentCharacter?.gameObject.SetActive(false);
            currentCharacter = patients.Find(p => p.data == data);
            currentCharacter?.gameObject.SetActive(true);
        }
        patientContainer.SetActive(true);
        //show disorder bar and symptom bar
        bool allowShowDisorders = MainUIHandler.isOnLocation && GameDataManager.Instance.currentPatient != null;
        UpdateBars(data, allowShowDisorders);
    }

    public void ShowNothing()
    {
        MainUIHandler.Instance.topRightLabel.text = "";
        patientContainer.SetActive(false);
        locationBackground.gameObject.SetActive(false);
        imageDisplay.gameObject.SetActive(true);
        imageDisplay.sprite = noPicture;
    }

    public void ShowEmptyLocation()
    {
        MainUIHandler.Instance.topRightLabel.text = MainUIHandler.Instance.mapScreen.currentLocation?.location?.title.Translation().ToLower() ?? "";

        // currentCharacter is kept, so the next ShowCharacter sees it inactive and turns it back
        // on.
        currentCharacter?.gameObject.SetActive(false);

        locationBackground.gameObject.SetActive(true);
        imageDisplay.gameObject.SetActive(false);

        //remove bars
        MainUIHandler.Instance.patientMonitor.ShowBars(false, false);
    }

    public void SetTvBroken(bool broken)
    {
        imageDisplay.material = broken ? brokenImageMaterial : normalImageMaterial;
    }
}
