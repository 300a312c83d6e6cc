/*
 * Holds one patient's saved state (health, personality, examination verdicts, visits, location and
 * symptoms) and derives availability flags from it and from GameDataManager.
 * SetPossibleSymptomParts picks the symptom kinds once, as indices into allSymptomParts, favouring
 * parts that unlocked treatment devices can remove. PossibleSymptomParts resolves and caches those
 * indices. RerollSymptomDistribution spreads symptomPoints over those kinds into
 * currentSymptomParts, and RemoveSymptoms trims the list and the count together. Patients sort by
 * dayOfCompletedMindScan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class PatientStats : SavableStats, IComparable
{
    [Range(0, 6)]
    public int healthPoints = 6;
    [Range(0, 6)]
    public int personalityPoints = 1;
    public PatientData data;

    public bool unlocked;
    public bool canBeUnlockedRandomly;

    [Header("examination")]
    public bool declaredSane;

    public bool declaredInsane;
    public int mustRestUntil;

    [HideInInspector]
    public int dayOfCompletedMindScan = 1;

    [HideInInspector]
    public bool stressRevealedInEvent;

    [Header("treatment")]
    public int symptomPoints;
    /// <summary>
    /// Saved choice of symptom kinds; while it is empty, PossibleSymptomParts regenerates it.
    /// </summary>
    public List<int> possibleSymptomPartIndices;
    [NonSerialized]
    public List<SymptomPartData> _possibleSymptomParts;

    [HideInInspector]
    public int numberOfVisits;

    [HideInInspector]
    public int dayOfAppearanceOnMap;

    [NonSerialized]
    public int numberOfVisitsToday;

    [HideInInspector]
    public int experimentationLevel;

    [HideInInspector]
    public string currentLocationID;

    public SpecialSymptomTypesInfo specialSymptomTypesInfo;

    public bool SuccessfullyExamined => DeclaredSaneOrInsane;
    public bool DeclaredSaneOrInsane => declaredSane || declaredInsane;


    /// <summary>
    /// Needs currentSymptomParts to have been filled by RerollSymptomDistribution; lowers
    /// symptomPoints by the same amount so the list and the count stay matched.
    /// </summary>
    public void RemoveSymptoms(int fromIndex, int amount)
    {
        currentSymptomParts.RemoveRange(fromIndex, amount);
        symptomPoints -= amount;
    }

    /// <summary>
    /// Assigning false zeroes the points and assigning true does nothing; alive and hasPersonality
    /// follow the same pattern.
    /// </summary>
    public bool hasSymptoms
    {
        get => symptomPoints > 0;
        set { if (value == false) { symptomPoints = 0; } }
    }

    public List<SymptomPartData> currentSymptomParts { get; private set; }

    public List<SymptomPartData> PossibleSymptomParts
    {
        get
        {
            if (possibleSymptomPartIndices == null || possibleSymptomPartIndices.Count == 0)
            {
                SetPossibleSymptomParts();
            }
            if (_possibleSymptomParts == null)
            {
                _possibleSymptomParts = new List<SymptomPartData>();
                foreach (var item in possibleSymptomPartIndices)
                {
                    _possibleSymptomParts.Add(GameDataManager.Instance.allSymptomParts[item]);
                }
            }
            return _possibleSymptomParts;
        }
        private set => _possibleSymptomParts = value;
    }

    public bool alive
    {
        get => healthPoints > 0;
        set { if (value == false) { healthPoints = 0; } }
    }

    public bool hasPersonality
    {
        get => personalityPoints > 0;
        set { if (value == false) { personalityPoints = 0; } }
    }



    /// <summary>
    /// With mustRestUntil 5, day 4 is resting and day 5 is not.
    /// </summary>
    public bool IsResting => mustRestUntil > GameDataManager.Instance.GetCurrentDay();

    public LocationData currentLocation {
        get
        {
            // A null or empty ID means no location.
            if (string.IsNullOrEmpty(currentLocationID) == false)
            {
                return GameDataManager.Instance.GetLocationById(currentLocationID);
            }
            return null;
        }
    }

    public bool AvailableForVisit => unlocked && !declaredSane && alive && hasSymptoms && GameDataManager.Instance.isWallDay == false;

    /// <summary>
    /// Builds an ordered candidate list (device parts first, then one part from an unbuilt device,
    /// then the rest of 0 to 7 in shuffled order) and keeps its first two or three entries. Runs
    /// only while no indices are stored.
    /// </summary>
    private void SetPossibleSymptomParts()
    {
        if (possibleSymptomPartIndices == null || possibleSymptomPartIndices.Count == 0)
        {
            possibleSymptomPartIndices ??= new List<int>();
            List<int> allParts = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7 };
            allParts.ShuffleInPlace();
            List<int> parts = new List<int>();
            var insaneCount = GameDataManager.Instance.PatientStats.Count(p => p.declaredInsane);
            var forceKnownPartsWhenPossible = true;
            // Three symptoms when maintenance can be paid and insaneCount % 4 is not 2, or when
            // money is above 30. Otherwise two.
            var maximumPossibleSymptoms = ((insaneCount % 4 != 2 && GameDataManager.Instance.CanPayMaintenance()) || GameDataManager.Instance.GetCurrentMoney() > 30) ? 3 : 2;
            var forceKnownParts = maximumPossibleSymptoms;

            // Unlocked treatment devices, excluding power level 1; the first worksWith part of
            // each is what gets prioritized.
            var deviceListCopy = GameDataManager.Instance.state.devices.Where(d => d.unlocked && d.data.powerLevel != 1 && d.data.type == DeviceData.DeviceType.Treatment).ToList();

            if (GameDataManager.Instance.CanPayMaintenance())
            {
                // Fewer known parts as days pass for a given device count: with 4 devices, day 12
                // lowers 3 to 2 and day 18 lowers it to 1.
                if (deviceListCopy.Count < 7 && GameDataManager.Instance.GetCurrentDay() >= (deviceListCopy.Count - 2) * 6)
                {
                    forceKnownParts--;
                    if (GameDataManager.Instance.GetCurrentDay() >= (deviceListCopy.Count - 1) * 6)
                    {
                        forceKnownParts--;
                    }
                }
            }


            // Even a forceKnownParts of 0 lets one device part in, since the loop below checks the
            // count only after adding.
            if (deviceListCopy.Count < 6 && GameDataManager.Instance.GetCurrentMoney() > 50 - GameDataManager.Instance.DifficultyScalar * 10)
            {
                forceKnownParts = 0;
            }

            if (forceKnownPartsWhenPossible)
            {
                Debug.Log("Force known symptoms: " + forceKnownParts);

                // Shuffled when insaneCount % 10 is 0, 3, 6 or 9. Otherwise sorted so the
                // least-used devices come first.
                if(insaneCount % 10 % 3 != 0)
                {
                    deviceListCopy.Sort((x, y) => x.NumberOfUses.CompareTo(y.NumberOfUses));

                    // The two swaps turn (a, b, c) into (b, c, a), moving the least-used device to
                    // third place.
                    if(deviceListCopy.Count >= 3 && insaneCount % 2 == 0)
                    {
                        //swap 2nd to 3rd oldest in case the oldest is fitting for last symptom
                        (deviceListCopy[0], deviceListCopy[1]) = (deviceListCopy[1], deviceListCopy[0]);
                        (deviceListCopy[1], deviceListCopy[2]) = (deviceListCopy[2], deviceListCopy[1]);
                    }
                }
                else
                {
                    deviceListCopy.ShuffleInPlace();
                }
                
                foreach (var device in deviceListCopy)
                {
                    // Two devices that share a first part add the same index twice.
                    parts.Add(GameDataManager.Instance.allSymptomParts.list.IndexOf(device.data.worksWith[0]));
                    Debug.Log("Added prioritized symptom point: " + device.data.worksWith[0] + " removable by device " + device.data.title);

                    if (parts.Count >= forceKnownParts)
                    {
                        break;
                    }
                }
            }

            // This part comes after the forced ones, so with three forced parts and a maximum of
            // three it is never taken.
            if (insaneCount > 5)
            {
                var notYetBuiltDevices = GameDataManager.Instance.state.devices.Where(d => !d.unlocked && d.data.powerLevel != 1 && d.data.type == DeviceData.DeviceType.Treatment).ToList();

                if (notYetBuiltDevices.Count > 2)
                {
                    parts.Add(GameDataManager.Instance.allSymptomParts.list.IndexOf(notYetBuiltDevices.RandomElement().data.worksWith[0]));
                }
            }

            //add more symptom parts in the next step/s e.g. if not enough random symptom parts are know to fit patient's current symptoms
            foreach (var item in allParts)
            {
                if (!parts.Contains(item))
                {
                    parts.Add(item);
                }
            }

            // Takes the front of the candidate list; the shuffle afterwards hides this priority
            // order.
            while (possibleSymptomPartIndices.Count < maximumPossibleSymptoms)
            {
                if (parts.Count > 0)
                {
                    possibleSymptomPartIndices.Add(parts[0]);
                    parts.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }

            possibleSymptomPartIndices.ShuffleInPlace();

            // If no patient in the state has any of the three types, this one gets icecubes and
            // the rest is skipped.
            if (GameDataManager.Instance.GetCurrentDay() > 18)
            {

                if (GameDataManager.Instance.state.patientStats.Where(p => p.specialSymptomTypesInfo.hasBoms || p.specialSymptomTypesInfo.hasElectriggers || p.specialSymptomTypesInfo.hasIcecubes).Count() == 0)
                {
                    specialSymptomTypesInfo.hasIcecubes = true;
                    return;
                }

                // Example: insaneCount 10 passes the first check (10 % 3 ≠ 0) but fails
                // insaneCount % 5 ≠ 0, so only the money-based type below can apply.
                if (insaneCount % 3 != 0 || GameDataManager.Instance.GetCurrentDay() > 30)
                {
                    if (insaneCount % 5 != 0)
                    {
                        // Copies all three preferred flags, so a preferred false clears a flag set
                        // earlier.
                        if(!specialSymptomTypesInfo.hasAutoStress || GameDataManager.Instance.GetCurrentDay() > 35)
                        {
                            specialSymptomTypesInfo.hasBoms = data.preferredSpecialTypes.hasBoms;
                            specialSymptomTypesInfo.hasElectriggers = data.preferredSpecialTypes.hasElectriggers;
                            specialSymptomTypesInfo.hasIcecubes = data.preferredSpecialTypes.hasIcecubes;
                        }
                    }
                    //randomly set probability types
                    if (GameDataManager.Instance.IsEasyDifficulty == false && GameDataManager.Instance.GetCurrentMoney() >= 75 - GameDataManager.Instance.GetCurrentDay())
                    {
                        // Money modulo 3 picks the type, so 52 money gives 1, electriggers; this
                        // adds to whatever was copied above.
                        var indexOfSpecialTreatmentInformation = GameDataManager.Instance.GetCurrentMoney() % 3;
                        SetSpecialFromIndex(indexOfSpecialTreatmentInformation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only turns a flag on; indices outside 0 to 2 do nothing.
    /// </summary>
    private void SetSpecialFromIndex(int index)
    {
        switch (index)
        {
            case 0: specialSymptomTypesInfo.hasBoms = true; break;
            case 1: specialSymptomTypesInfo.hasElectriggers = true; break;
            case 2: specialSymptomTypesInfo.hasIcecubes = true; break;
            default:
                break;
        }
    }

    /// <summary>
    /// Deals the possible parts round-robin until the list holds symptomPoints entries, then
    /// shuffles: 5 points over parts A and B give A, B, A, B, A. Zero or fewer points leave the
    /// list empty.
    /// </summary>
    public void RerollSymptomDistribution()
    {
        currentSymptomParts = new List<SymptomPartData>();
        while (currentSymptomParts.Count < symptomPoints)
        {
            foreach (var item in PossibleSymptomParts)
            {
                currentSymptomParts.Add(item);
                if (currentSymptomParts.Count == symptomPoints)
                {
                    break;
                }
            }
        }
        currentSymptomParts.ShuffleInPlace();
    }

    /// <summary>
    /// Uniform pick; the possible parts are resolved on first use.
    /// </summary>
    public SymptomPartData GetRandomPart()
    {
        return PossibleSymptomParts[UnityEngine.Random.Range(0, PossibleSymptomParts.Count)];
    }

    /// <summary>
    /// True for both 0 and 1 recorded visits.
    /// </summary>
    public bool IsFirstVisit() => numberOfVisits <= 1;
    public bool HasNeverSeenPlayer() => numberOfVisits == 0;
    public bool HasNotSeenPlayerToday() => numberOfVisitsToday == 0;

    internal void LogPatientVisited()
    {
        numberOfVisits++;
        numberOfVisitsToday++;
    }

    /// <summary>
    /// Orders by mind-scan day; anything that is not a PatientStats compares as equal.
    /// </summary>
    public int CompareTo(object other)
    {
        if (other is PatientStats p)
        {
            return dayOfCompletedMindScan.CompareTo(p.dayOfCompletedMindScan);
        }
        return 0;
    }
}
