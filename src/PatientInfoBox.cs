/*
 * Shows one patient's portrait, name and treatment status as an entry in the book's patient list.
 * Init stores the patient and links the entry to its page, and the status is refreshed each time
 * the entry is enabled by looking the patient up again in GameDataManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class PatientInfoBox : BookMenuItem
{
    private PatientData data;

    [SerializeField] public Image portrait;
    [SerializeField] public Text patientName;
    [SerializeField] public Text status;
    [SerializeField] public Image currentStatusBox;
    [SerializeField] public Sprite awaitingTreatmentSprite;
    [SerializeField] public Sprite undergoingTreatmentSprite;
    [SerializeField] public Sprite treatmentCompletedSprite;
    [SerializeField] public Sprite treatmentFailedSprite;

    public void Init(PatientStats stats, GameObject page)
    {
        Init(page);

        this.data = stats.data;

        portrait.sprite = data.smallColorPhoto;
        patientName.text = data.patientName.Translation();

        UpdateStats(stats);
    }

    public void OnEnable()
    {
        UpdateStats();
    }

    private void UpdateStats()
    {
        // Before Init runs, data is null and nothing is refreshed.
        if (data != null)
            UpdateStats(GameDataManager.Instance.GetPatient(data));
    }

    private void UpdateStats(PatientStats stats)
    {
        // Branches are checked in priority order: declared sane wins over everything, a patient
        // without symptoms counts as completed, zero health points as failed, then the patient
        // currently in treatment, then declared insane. A patient matching none of them keeps
        // whatever status was shown before.
        if (stats.declaredSane)
        {
            currentStatusBox.sprite = awaitingTreatmentSprite;
            status.text = Texts.Original.noTreatmentNeeded.Translation().ToLower();
        }
        else if (!stats.hasSymptoms)
        {
            currentStatusBox.sprite = treatmentCompletedSprite;
            status.text = Texts.Original.treatmentCompleted.Translation().ToLower();
        }
        else if (stats.healthPoints == 0)
        {
            currentStatusBox.sprite = treatmentFailedSprite;
            status.text = Texts.Original.treatmentFailed.Translation().ToLower();
        }
        else if (DeviceSelector.isInTreatment && stats.data == GameDataManager.Instance.currentPatient.data)
        {
            currentStatusBox.sprite = undergoingTreatmentSprite;
            status.text = Texts.Original.undergoingTreatment.Translation().ToLower();
        }
        else if (stats.declaredInsane)
        {
            // Declared insane but not unlocked shows the failed sprite with "???" in place of a
            // status text.
            if (stats.unlocked)
            {
                currentStatusBox.sprite = awaitingTreatmentSprite;
                status.text = Texts.Original.awaitingTreatment.Translation().ToLower();
            }
            else
            {
                currentStatusBox.sprite = treatmentFailedSprite;
                status.text = "???";
            }
        }
    }
}
