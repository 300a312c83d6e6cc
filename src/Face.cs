/*
 * Chooses a patient's expression each frame and passes it to the eyes and mouth. Outside treatment
 * and the experimentation panel, it only repaints the current expression. During them, it derives
 * the expression from recent treatment results and from the current patient's health and
 * personality points. OnTreated records the time of the last success or failure, and these times
 * drive short expression overrides.
 */
using UnityEngine;
using UnityEngine.UI;

public class Face : MonoBehaviour
{
    public enum Expression
    {
        Neutral, Angry, Happy, Sad, Sleepy, Sceptical, Unwilling, Worried, Defeated, Frightened, Anxious, Denial, Malicious, Secretive, Compliant, Adorable,
        Peaceful, Sour, Disappointed, Upset, Mourning, Surprised, Shouting, Stunned, Disgusted, Enthusiastic, Relieved, Dead, Grieving, Disbelieve, Terrified, BlindRage
    }

    public Expression currentExpression;

    public Patient patient;

    public Eyes eyes;
    public Mouth mouth;

    /// <summary>
    /// Starting at -10 keeps the one- and two-second override windows in Update closed at startup.
    /// </summary>
    public float timeOfLastDamage = -10;

    public float timeOfLastSuccesfullTreatment = -10;

    public void OnTreated(bool succes)
    {
        if (succes)
        {
            timeOfLastSuccesfullTreatment = Time.time;
        }
        else
        {
            timeOfLastDamage = Time.time;
        }
    }

    public void UpdateMouthAndEyes()
    {
        eyes.SetExpression(currentExpression);
        // With no stats, the patient counts as having personality, so the mouth isn't forced open.
        mouth.SetExpression(currentExpression, patient?.stats?.hasPersonality ?? true);
    }

    public void Update()
    {
        UpdateMouthAndEyes();

        if (!DeviceSelector.isInTreatment && !MainUIHandler.Instance.experimentationPanel.activeInHierarchy)
            return;

        var stats = GameDataManager.Instance.currentPatient;

        // Checks run in this order: damage within the last second, then overdose, then success
        // within two seconds, then health bands. Because UpdateMouthAndEyes has already run, a new
        // expression appears on the next frame.
        if (Time.time - timeOfLastDamage < 1)
        {
            currentExpression = Expression.Denial;
        }
        else if (Patient.Get().OverDosed)
        {
            currentExpression = Expression.Relieved;
        }
        else if (Time.time - timeOfLastSuccesfullTreatment < 2)
        {
            currentExpression = Expression.Relieved;
        }
        else if (stats.healthPoints >= 4)
        {
            // Example: health 5 with personality 3 gives Worried, since 3 is greater than 2 but
            // not greater than 3.
            if (stats.personalityPoints > 3) currentExpression = Expression.Neutral;
            else if (stats.personalityPoints > 2) currentExpression = Expression.Worried;
            else if (stats.personalityPoints > 0) currentExpression = Expression.Stunned;
            else currentExpression = Expression.Surprised;
        }
        else if (stats.healthPoints > 2)
        {
            currentExpression = Expression.Frightened;
        }
        else if (stats.healthPoints > 0)
        {
            currentExpression = Expression.Anxious;
        }
        else
        {
            currentExpression = Expression.Shouting;
        }
    }
}
