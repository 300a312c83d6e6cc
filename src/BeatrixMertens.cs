/*
 * Reacts to the patient's variation changing. "Normal" hides the missing image. "Deleted" shows
 * it, resets the stored patient record to locked and undiagnosed, and removes its page from the
 * book. Any other value changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeatrixMertens : MonoBehaviour
{
    public Image missing;

    void Awake()
    {
        GetComponent<Patient>().OnVariationSet += SetVariation;
    }

    void SetVariation(string value)
    {
        switch (value)
        {
            case "Normal":
                missing.enabled = false;
                return;
            case "Deleted":
                break;
            default:
                return;
        }


        missing.enabled = true;
        // The record is found through the Patient component's data, so a Patient must sit on this
        // same object.
        var patient = GameDataManager.Instance.GetPatient(this.GetComponent<Patient>().data);
        patient.declaredInsane = false;
        patient.declaredSane = false;
        patient.symptomPoints = 8;
        patient.canBeUnlockedRandomly = false;
        patient.unlocked = false;

        MainUIHandler.Instance.bookOfLunacy.RemovePatientPage(patient.data);
    }

    private void OnEnable()
    {
    }
}
