/*
 * Fills the end-of-game statistics screen each time it is enabled, reading patient counts, the
 * current day and research points from GameDataManager. It picks the ending to display from the
 * endings list and the preferred device from the recorded device info, then colors the ending
 * stamp border to match the chosen material.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Collections.Generic;

public class EndStatistics : MonoBehaviour
{
    public Text days;
    public Text patientsScanned;
    public Text patientsTreated;
    public Text patientsDeclaredSane;
    public Text patientsDeclaredInsane;
    public Text patientsDeclaredStressed;
    public Text personalitiesLost;
    public Material goodEndingMaterial;
    public Material badEndingMaterial;
    public Text ending;
    public Image endingStampBorder;
    public Text preferredDevice;
    public Image prefferedDeviceImage;
    public Text sciencePoints;
    public List<StoryEnding> endings;

    /// <summary>
    /// Pairs an event with the ending name and stamp material to show once that event has been seen
    /// by the player.
    /// </summary>
    [Serializable]
    public class StoryEnding
    {
        public EventData eventData;
        public TextData name;
        public Material material;
    }

    private void OnEnable()
    {
        days.text = GameDataManager.Instance.GetCurrentDay().ToString();

        // This count and the declared-insane count below both subtract one from the matching
        // patients, so four matching patients display as 3.
        patientsScanned.text = (GameDataManager.Instance.PatientStats.Count(p => p.DeclaredSaneOrInsane) - 1).ToString();
        patientsTreated.text = GameDataManager.Instance.PatientStats.Count(p => !p.hasSymptoms).ToString();
        patientsDeclaredInsane.text = (GameDataManager.Instance.PatientStats.Count(p => p.declaredInsane) - 1).ToString();
        patientsDeclaredSane.text = GameDataManager.Instance.PatientStats.Count(p => p.declaredSane).ToString();
        patientsDeclaredStressed.text = GameDataManager.Instance.PatientStats.Count(p => !p.alive).ToString();
        personalitiesLost.text = GameDataManager.Instance.PatientStats.Count(p => !p.hasPersonality).ToString();

        var currentEnding = GetCurrentEnding();
        // When no ending's event has been seen, the label shows "?" and the bad-ending material is
        // used.
        ending.text = currentEnding?.name.text.Translation() ?? "?";
        ending.material = currentEnding?.material ?? badEndingMaterial;
        // The border takes the "_Color" property of whichever material the label ended up with, so
        // it follows the ending's stamp.
        endingStampBorder.color = ending.material.GetColor("_Color");

        // Starts from the first device, so DeviceInfo must not be empty; only a strictly higher
        // success count replaces it, so on a tie the earlier device wins.
        var preferredDevice = GameDataManager.Instance.DeviceInfo[0];
        foreach (var device in GameDataManager.Instance.DeviceInfo)
        {
            if (device.numberOfSuccesses > preferredDevice.numberOfSuccesses)
                preferredDevice = device;
        }
        this.preferredDevice.text = preferredDevice.data.title.Translation();
        prefferedDeviceImage.sprite = preferredDevice.data.cardIllustration;

        sciencePoints.text = GameDataManager.Instance.GetCurrentResearchPoints().ToString();
    }

    private StoryEnding GetCurrentEnding()
    {
        // Returns the first ending in list order whose event is seen, so list order decides
        // priority when several are seen; null when none are.
        return endings.Find(e => e.eventData.IsSeenByPlayer());
    }
}
