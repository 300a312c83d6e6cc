/*
 * Describes one serialized condition on game state and checks it on demand. Evaluate switches on
 * the selected type and reads the global game data. Counts and scores go through intRelation,
 * per-patient checks look up the patient field, and event checks use eventRef. Many checks compare
 * their outcome with boolVal, so one type can test either way. Event packs treat a list of these
 * as a gate that all must pass.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class Requirement
{
    /// <summary>
    /// Unity stores enum fields by their integer value, so inserting or reordering members here
    /// changes which type already saved requirements select.
    /// </summary>
    public enum Type
    {
        IsEventSeen,
        Goodness,
        Evilness,
        Science,
        Money,
        Day,
        Time,
        IsExamined,
        IsDeclaredSane,
        IsDeclaredInsane,
        IsTreated,
        HasPersonality,
        IsStressed,
        StressedOrDeclaredSane,
        PatientsExamined,
        PatientsTreated,
        PatientsCompleted,
        PatientsAvailableForVisit,
        PersonalitiesRemoved,
        AllPatientsDone,
        StressLevel,
        PersonalityLevel,
        IsAtLocationNOTIMPLEMENTED,
        IsOnStoryPath,
        HasTag,
        IsDemo,
        ActIs,
        LastPatientWasTreatedWell,
        DevicesDeveloped,
        IsRequirementsFilled,
        Act,
        Chance,
        MostlyGood,
        IsDone,
        DaysSinceMindScan,
        DaysSinceLastEncounter_NOT_IMPLEMENTED,
        CanPayMaintenance,
        IsAvailableForVisit,
        DaysSinceEvent,
        DaysSinceEventOrNotSeen,
        PatientsStressed
    }

    public Type type;
    /// <summary>
    /// Most numeric types pass their measured value to intRelation.Evaluate, but IsOnStoryPath,
    /// HasTag, ActIs and Chance read its value directly as the operand.
    /// </summary>
    public IntRelation intRelation;
    /// <summary>
    /// Defaults to true, so a boolean-style check tests the positive case unless the asset sets it
    /// to false.
    /// </summary>
    public bool boolVal = true;
    public PatientData patient;

    public EventData eventRef;

    public bool Evaluate()
    {
        switch (type)
        {
            case Type.IsEventSeen:
                return eventRef.IsSeenByPlayer() == boolVal;
            case Type.Goodness:
                return intRelation.Evaluate(GameDataManager.Instance.state.goodness);
            case Type.Evilness:
                return intRelation.Evaluate(GameDataManager.Instance.state.evilness);
            case Type.Money:
                return intRelation.Evaluate(GameDataManager.Instance.GetCurrentMoney());
            case Type.Science:
                return intRelation.Evaluate(GameDataManager.Instance.GetCurrentResearchPoints());
            case Type.Day:
                return intRelation.Evaluate(GameDataManager.Instance.GetCurrentDay());
            case Type.Time:
                return intRelation.Evaluate((int)GameDataManager.Instance.currentTime);
            case Type.IsExamined:
                return GameDataManager.Instance.GetPatient(patient).SuccessfullyExamined == boolVal;
            case Type.IsDeclaredSane:
                return GameDataManager.Instance.GetPatient(patient).declaredSane;
            case Type.IsDeclaredInsane:
                return GameDataManager.Instance.GetPatient(patient).declaredInsane;
            case Type.IsTreated:
                // With the default boolVal this is true when the patient has no symptoms; with
                // false it is true while symptoms remain.
                return GameDataManager.Instance.GetPatient(patient).hasSymptoms != boolVal;
            case Type.HasPersonality:
                return GameDataManager.Instance.GetPatient(patient).hasPersonality == boolVal;
            case Type.IsStressed:
                // Equality is left-associative, so this compares (healthPoints == 0) with boolVal.
                return GameDataManager.Instance.GetPatient(patient).healthPoints == 0 == boolVal;
            case Type.StressedOrDeclaredSane:
                return GameDataManager.Instance.GetPatient(patient).healthPoints == 0 ||
                       GameDataManager.Instance.GetPatient(patient).declaredSane;
            case Type.PatientsExamined:
                return intRelation.Evaluate(GameDataManager.Instance.PatientStats.Count(patient => patient.SuccessfullyExamined));
            case Type.PatientsTreated:
                return intRelation.Evaluate(
                    GameDataManager.Instance.PatientStats.Count(patient => patient.hasSymptoms == false));
            case Type.PatientsCompleted:
                return intRelation.Evaluate(GameDataManager.Instance.PatientStats.Count(patient =>
                           patient.hasSymptoms == false || patient.declaredSane || patient.alive == false));

            case Type.PatientsAvailableForVisit:
                return intRelation.Evaluate(
                    GameDataManager.Instance.PatientStats.Count(patient => patient.AvailableForVisit));
            case Type.PersonalitiesRemoved:
                return intRelation.Evaluate(
                    GameDataManager.Instance.PatientStats.Count(patient => patient.hasPersonality == false));
            case Type.AllPatientsDone:
                // Passes only when no patient is available for a visit and no locked, undeclared
                // patient remains that can still be unlocked randomly.
                if (GameDataManager.Instance.PatientStats.Count(patient => patient.AvailableForVisit) == 0)
                {
                    if (GameDataManager.Instance.PatientStats.Count(patient => patient.unlocked == false && patient.DeclaredSaneOrInsane == false && patient.canBeUnlockedRandomly == true) == 0)
                        return true;

                    else
                        return false;
                }
                else
                    return false;

            case Type.StressLevel:
                // Both level checks read the current patient, not the patient field. Stress is 6
                // minus health, so healthPoints 2 gives level 4.
                Debug.Log("Stresslevel: 6 - GameDataManager.Instance.currentPatient.healthPoints: " + (6 - GameDataManager.Instance.currentPatient.healthPoints));
                return intRelation.Evaluate(6 - GameDataManager.Instance.currentPatient.healthPoints);
            case Type.PersonalityLevel:
                return intRelation.Evaluate(GameDataManager.Instance.currentPatient.personalityPoints);
            case Type.IsAtLocationNOTIMPLEMENTED:
                var loc = MainUIHandler.Instance.mapScreen.currentLocation;
                return true;
            case Type.IsOnStoryPath:
                return (intRelation.value == GameDataManager.Instance.state.storyPath) == boolVal;
            case Type.HasTag:
                return GameDataManager.Instance.state.tags.Contains(intRelation.value) == boolVal;
            case Type.IsDemo:
                return boolVal == false;
            case Type.ActIs:
                return intRelation.value == GameDataManager.Instance.state.currentAct;
            case Type.LastPatientWasTreatedWell:
                return GameDataManager.Instance.state.lastPatientWasTreatedWell == boolVal;
            case Type.DevicesDeveloped:
                // Counts unlocked devices whose quantity flag is false.
                return intRelation.Evaluate(GameDataManager.Instance.DeviceInfo.Count(device => device.unlocked == true && !device.quantity));
            case Type.IsRequirementsFilled:
                return eventRef.AreRequirementsMet(requireUnseen: false) == boolVal;
            case Type.Act:
                return intRelation.Evaluate(GameDataManager.Instance.state.currentAct);
            case Type.Chance:
                // Random.Range with integer bounds excludes the maximum, so the roll is 0 to 100.
                // A value of 30 passes on 31 of the 101 outcomes, and each call makes a fresh
                // roll.
                return intRelation.value >= Random.Range(0, 101);
            case Type.MostlyGood:
                // A tie between evilness and goodness counts as not mostly good.
                return boolVal == (GameDataManager.Instance.state.evilness < GameDataManager.Instance.state.goodness);
            case Type.IsDone:
                PatientStats patientStats = GameDataManager.Instance.GetPatient(patient);
                // The patient counts as done when out of symptom points, not alive, declared sane,
                // or locked after at least one visit.
                return boolVal == (patientStats.symptomPoints == 0 ||
                                   patientStats.alive == false ||
                                   patientStats.declaredSane == true ||
                                   (patientStats.unlocked == false && patientStats.numberOfVisits > 0));
            case Type.DaysSinceMindScan:
                // Elapsed days are the current day minus the day of the completed mind scan, so a
                // scan on day 4 checked on day 9 gives 5.
                return intRelation.Evaluate(GameDataManager.Instance.GetCurrentDay() -
                                                 GameDataManager.Instance.GetPatient(patient)
                                                     .dayOfCompletedMindScan);

            case Type.CanPayMaintenance:
                return boolVal == (GameDataManager.Instance.GetCurrentMoney() >=
                                  GameDataManager.Instance.state.maintenanceCost);

            case Type.IsAvailableForVisit:
                return boolVal == (GameDataManager.Instance.GetPatient(patient).AvailableForVisit);

            case Type.DaysSinceEvent:
                // An unseen event fails outright. Otherwise the days since it was seen are
                // compared, so seen on day 3 and checked on day 7 gives 4.
                return GameDataManager.Instance.state.eventInfoHandler
                    .IsEventSeen(eventRef, out int seenDay) &&
                    intRelation.Evaluate(GameDataManager.Instance.GetCurrentDay() - seenDay);

            case Type.DaysSinceEventOrNotSeen:
                // Unseen events are handled the other way here: an event never seen passes, and
                // only a seen one has its elapsed days compared.
                return !GameDataManager.Instance.state.eventInfoHandler
                    .IsEventSeen(eventRef, out int seenDay2) ||
                    intRelation.Evaluate(GameDataManager.Instance.GetCurrentDay() - seenDay2);

            case Type.PatientsStressed:
                // Counts patients that are no longer alive.
                return intRelation.Evaluate(GameDataManager.Instance.PatientStats.Count(patient => patient.alive == false));
            default:
                // Any type without its own case makes the requirement fail.
                return false;
        }
    }
}
