/*
 * Decides which patients are unlocked and where available patients sit on the map. OnDayEnded
 * checks its requirement list first. It then relocks patients left unvisited for eight days and
 * replaces each with a random one, tops up the available pool by day, money, difficulty and how
 * many patients are declared, and finally reassigns every available patient's location.
 * SetPatientUnlocked, when unlocking, records the appearance day, places the patient on the map
 * and sets starting health and personality from the day, money and unlocked count. OnDayLoaded
 * gives unlocked patients without a location a place.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class PatientManager : MonoBehaviour
{
    static PatientManager _instance;
    public static PatientManager Instance
    {
        get
        {
            // The lookup only happens if Awake has not yet stored the instance.
            if (!_instance)
            {
                _instance = FindObjectOfType<PatientManager>();
            }

            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    public List<Requirement> requireToBeginAutoUnlocks;

    public PatientData theMutant;

    private void Awake()
    {
        _instance = this;
    }

    void Start()
    {
    }

    public void UnlockRandomPatient()
    {
        // Candidates must be locked, never visited, undeclared, randomly unlockable and allowed by
        // their data. When none qualify, nothing is unlocked.
        List<PatientStats> lockedPatients = GameDataManager.Instance.PatientStats.FindAll(p => !p.unlocked && p.numberOfVisits == 0 && !p.DeclaredSaneOrInsane && p.canBeUnlockedRandomly && p.data.CanBeUnlocked());
        
        PatientStats patientToUnlock = lockedPatients.RandomElementOrNull();
        if(patientToUnlock != null)
        {
            SetPatientUnlocked(patientToUnlock.data,true);
        }
    }

    public void SetPatientUnlocked(PatientData patient, bool unlocked)
    {
        SetPatientUnlocked(GameDataManager.Instance.GetPatient(patient), unlocked);
    }

    public void SetPatientUnlocked(PatientStats patient, bool unlocked)
    {
        Debug.Log("Patient set unlocked: " + unlocked + ", " + patient.data.patientName);
        patient.unlocked = unlocked;
        if (unlocked)
        {
            patient.dayOfAppearanceOnMap = GameDataManager.Instance.GetCurrentDay();
            MainUIHandler.Instance.mapScreen.AssignLocationToPatient(patient.data);
            // This count already includes the patient just marked unlocked.
            int numberOfAvailablePatients = GameDataManager.Instance.PatientStats.Count(p => p.unlocked);

            // && binds tighter than ||: after day 11 when the count mod 4 is 1, or after day 22
            // when it is odd. Example: day 15 with 5 unlocked copies the preferred flag, which may
            // be false.
            if(GameDataManager.Instance.GetCurrentDay() > 11 && numberOfAvailablePatients % 4 == 1 || GameDataManager.Instance.GetCurrentDay() > 22 && numberOfAvailablePatients % 2 == 1)
            {
                patient.specialSymptomTypesInfo.hasAutoStress = patient.data.preferredSpecialTypes.hasAutoStress;
            }

            // Health is only recomputed off easy difficulty, from day 10, for patients without
            // auto-stress now but preferring some special type; otherwise the stored value is kept
            // and just clamped.
            if(!GameDataManager.Instance.IsEasyDifficulty && GameDataManager.Instance.GetCurrentDay() >= 10 && !patient.specialSymptomTypesInfo.hasAutoStress &&
                (patient.data.preferredSpecialTypes.hasAutoStress || patient.data.preferredSpecialTypes.hasBoms || patient.data.preferredSpecialTypes.hasElectriggers))
            {
                if(GameDataManager.Instance.GetCurrentDay() == 13)
                {
                    patient.healthPoints = 3;
                }
                else
                {
                    // Example: day 31, money 40 and 4 unlocked gives 6 − 1 − 1 − 1 = 3.
                    patient.healthPoints = 6 - (numberOfAvailablePatients % 3 == 1 ? 1 : 0);
                    if (GameDataManager.Instance.GetCurrentDay() >= 15 && GameDataManager.Instance.GetCurrentMoney() >= 15)
                    {
                        patient.healthPoints--;
                    }
                    if (GameDataManager.Instance.GetCurrentDay() >= 30 && GameDataManager.Instance.GetCurrentMoney() >= 30)
                    {
                        patient.healthPoints--;
                    }
                }
            }

            if (GameDataManager.Instance.GetCurrentDay() >= 13)
            {
                // The base ranges from 3 to 6: 5 unlocked gives 3 + 1 + 2 = 6, and 6 unlocked
                // gives 3.
                patient.personalityPoints = 3 + numberOfAvailablePatients % 2 + numberOfAvailablePatients % 3;
                if (!GameDataManager.Instance.IsEasyDifficulty)
                {
                    if (GameDataManager.Instance.GetCurrentDay() > 15 && GameDataManager.Instance.GetCurrentMoney() > 40)
                    {
                        patient.personalityPoints--;
                    }
                    if (GameDataManager.Instance.GetCurrentDay() > 20 && GameDataManager.Instance.GetCurrentMoney() > 60)
                    {
                        patient.personalityPoints--;
                    }
                }
            }

            // The lower bound of 1 means a freshly unlocked patient never starts at zero health or
            // personality.
            patient.healthPoints = Mathf.Clamp(patient.healthPoints, 1, 6);
            patient.personalityPoints = Mathf.Clamp(patient.personalityPoints, 1, 6);
        }
    }

    public void OnDayEnded()
    {
        // TrueForAll on an empty list is true. Any failing requirement skips unlocking and moving
        // entirely.
        bool canUnlock = requireToBeginAutoUnlocks.TrueForAll(r => r.Evaluate());
        if (!canUnlock)
        {
            return;
        }

        foreach (PatientStats p in GameDataManager.Instance.PatientStats)
        {
            // A replacement unlocked here gets today as its appearance day, so later iterations of
            // this loop will not relock it.
            if ((GameDataManager.Instance.GetCurrentDay() - p.dayOfAppearanceOnMap >= 8) && p.AvailableForVisit && p.numberOfVisits == 0 && !p.DeclaredSaneOrInsane && p.data != theMutant)
            {
                SetPatientUnlocked(p, false);
                UnlockRandomPatient();
            }
        }

        int declaredPatients = GameDataManager.Instance.PatientStats.Count(p => p.DeclaredSaneOrInsane);
        int availablePatients = NumberOfAvailablePatients();

        // Late in the game, or when declared patients exceed the day by more than 8 (for example
        // 19 declared on day 10), only an empty pool is refilled.
        if(declaredPatients >= 40 || declaredPatients-8 > GameDataManager.Instance.GetCurrentDay())
        { 
            if(availablePatients == 0)
            {
                UnlockRandomPatient();
            }
        }
        else if(availablePatients == 0)
        {
            // An empty pool gets two new patients at once.
            UnlockRandomPatient();
            UnlockRandomPatient();
        }
        else if (!GameDataManager.Instance.PatientStats.Exists(p => p.data == theMutant && p.AvailableForVisit))
        {
            if (GameDataManager.Instance.GetCurrentDay() <= 5)
            {
                if (availablePatients <= 2)
                {
                    UnlockRandomPatient();
                }
            }
            else
            {
                if (availablePatients < 2)
                {
                    UnlockRandomPatient();
                }
                else if(availablePatients == 2 && (GameDataManager.Instance.GetCurrentMoney() < 45 || GameDataManager.Instance.IsEasyDifficulty))
                {
                    UnlockRandomPatient();
                }
                else if(availablePatients == 3 && GameDataManager.Instance.GetCurrentMoney() < 30 && GameDataManager.Instance.GetCurrentDay() % 2 == 0)
                {
                    UnlockRandomPatient();
                }
            }
        }

        MovePatients();
    }

    void MovePatients()
    {
        // The query is lazy and runs again for each loop below.
        var patients = GameDataManager.Instance.PatientStats.Where(p => p.AvailableForVisit);

        // Every location is cleared before any is assigned, so placement starts from a clean map;
        // the second pass only fills those still empty.
        foreach(PatientStats p in patients)
        {
            p.currentLocationID = "";
        }

        foreach (PatientStats p in patients)
        {
            if (p.currentLocationID == "")
            {
                MainUIHandler.Instance.mapScreen.AssignLocationToPatient(p.data);
            }
        }
    }

    int NumberOfAvailablePatients()
    {
        return GameDataManager.Instance.PatientStats.Count(p => p.AvailableForVisit);
    }

    public void OnDayLoaded()
    {
        foreach(var p in GameDataManager.Instance.state.patientStats)
        {
            // Checks for null as well as empty, covering records with no location after loading.
            if(p.unlocked && string.IsNullOrEmpty(p.currentLocationID))
            {
                MainUIHandler.Instance.mapScreen.AssignLocationToPatient(p.data);
            }
        }
    }
}
