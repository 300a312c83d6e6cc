/*
 * Central per-scene game state holder: it owns the countdown clock for the current day, money,
 * research points, difficulty and the current patient, and persists the shared GameState through
 * PersistentDataManager. Awake sets language and locations, then either loads the saved state for
 * the stored day progress or starts fresh, and saves the result. FixedUpdate drains the day clock
 * while unpaused, scaled by patient perks, device experience and difficulty. Scene reloads go
 * through ReloadScene, whose static counter and the static day-overview flag survive the reload
 * and are read by the next scene's objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameDataManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for Instance; Awake assigns it after the saved state has been set up.
    /// </summary>
    static GameDataManager _instance;
    /// <summary>
    /// Lazy accessor: uses an existing scene object, or instantiates the Resources prefab named
    /// GameDataManager if none exists. The first patient in the list becomes current; with an empty
    /// list SetCurrentPatient returns false and currentPatient stays unset.
    /// </summary>
    public static GameDataManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // For objects found in scene
                _instance = FindObjectOfType<GameDataManager>();

                if (_instance == null) // failsafe for GameDataManager in hierarchy on scene load
                    _instance = Instantiate(Resources.Load("GameDataManager") as GameObject).GetComponent<GameDataManager>();

                // Fallback to first patient when it's not set
                _instance.SetCurrentPatient(0);
            }
            return _instance;
        }
        private set { _instance = value; }
    }

    public TextAsset localizationData;
    /// <summary>
    /// Set only through the SetCurrentPatient overloads; the clock and reward code dereference it
    /// without a null check.
    /// </summary>
    public PatientStats currentPatient { get; private set; }

    /// <summary>
    /// Static so it survives scene reloads; ReloadScene increments it, and IntroHandler treats zero
    /// as the first launch.
    /// </summary>
    public static int numberOfSceneLoads = 0;

    [Tooltip("The length of the day in seconds.")]
    public float lengthOfDay = 240f;
    /// <summary>
    /// Counts down from lengthOfDay to zero; zero means the day's time is used up.
    /// </summary>
    public float currentTime = 0f;

    /// <summary>
    /// Starts paused; SetTimePaused is the only way to change it.
    /// </summary>
    private bool timePaused = true;
    public bool gamePaused = false;
    public bool gameOver = false;

    public bool isWallDay = false;

    public List<PatientData> allPatients;

    /// <summary>
    /// Views into the saved state, so edits through them are persisted by the next SaveState call.
    /// </summary>
    public List<PatientStats> PatientStats { get { return state.patientStats; } }

    /// <summary>
    /// Builds a new filtered list on each access.
    /// </summary>
    public List<PatientStats> AvailablePatientStats { get { return state.patientStats.Where(p => p.AvailableForVisit).ToList(); } }

    public List<DeviceInfo> DeviceInfo { get { return state.devices; } }

    public List<LocationData> allLocations;
    /// <summary>
    /// Built in Awake from allLocations, keyed by each location's uniqueIdentifier.
    /// </summary>
    public Dictionary<string, LocationData> allLocationsDictionary;
    public List<DeviceData> allDevices;
    public SymptomPartListData allSymptomParts;
    public GameState state = new GameState();

    /// <summary>
    /// Indexed by the number of patients declared sane or insane minus one, not by the current day,
    /// in SetSymptomPointsAmountForCurrentlyScannedPatient.
    /// </summary>
    [System.NonSerialized]
    public int[] symptomPointsGrowth = new int[]
    {
        // up to day 1
        3,
        // day 2
        5,
        // day 3, demo end
        5,
        // day 4
        8,
        // day 5
        11,
        // day 6
        12,
        // day 7
        13,
        // day 8
        13,
        // day 9
        14,
        // day 10
        15,
        // day 11
        16,
        // day 12
        17,
        // day 13
        17,
        // day 14
        18,
        // day 15
        18,
        // day 16
        18,
        // day 17
        20,
        // day 18
        18,
        // day 19
        20,
        // day 20
        18,
        // day 21
        21,
        // day 22
        20,
        // day 23
        19,
        // day 24
        21,
        // day 25
        21,
        // day 26
        20,
        // day 27
        21,
        // day 28
        21,
        // day 29
        19,
        // day 30
        21,
        // day 31
        22,
        // day 32
        19,
        // day 33
        21,
        // day 34
        22,
        // day 35
        21,
        // day 36
        22,
        // day 37
        21,
        // day 38
        22,
        // day 39
        21,
        // day 40
        22,
        // day 41
        21,
        // day 42
        22,
        // day 43
        21,
        // day 44
        22,
        // day 45
        21,
        // day 46
        22,
        // day 47
        21,
        // day 48
        22,
        // day 49
        21,
        // day 50
        22,
        // day 51
        21,
        // day 52
        22,
        // day 53
        21,
        // day 54
        22,
        // day 55
        21,
        // day 56
        22,
        // day 57
        21,
        // day 58
        22,
        // day 59
        21,
        // day 60
        22,
        // day 61
        21,
        // day 62
        22,
        // day 63
        21,
        // day 64
        22,
        // day 65
        21,
        // day 66
        22
    };

    public void Awake()
    {
        FindAndSetLanguage();
        LocalizedFontHandler.OnGameLoaded();

        // Dictionary.Add throws if two locations share an identifier.
        allLocationsDictionary = new Dictionary<string, LocationData>();
        foreach (var location in allLocations)
        {
            allLocationsDictionary.Add(location.uniqueIdentifier, location);
        }

        // The clock is refilled before any saved state is loaded, so each load starts a full day.
        SetFullDayTime();
        int progress = PersistentDataManager.GetMasterSave().GetCurrentDayProgress();
        // A progress value of 1 means a fresh start, so only the event handler is initialised; any
        // other value loads the state saved for that progress.
        if (progress != 1)
        {
            PersistentDataManager.LoadState(progress);
        }
        else
        {
            state.eventInfoHandler.Onloaded();
        }

        PatientManager.Instance.OnDayLoaded();
        // Saves immediately so a fresh or loaded day has a state on disk before play begins.
        PersistentDataManager.SaveState(state);
        // Done last, so a lazy Instance lookup during the steps above finds this object through
        // FindObjectOfType and also resets the current patient.
        Instance = this;
    }

    /// <summary>
    /// Compare against the current maintenance cost; for example with cost 6 and two days, at least
    /// 12 money is needed.
    /// </summary>
    public bool CanPayMaintenance() { return GetCurrentMoney() >= state.maintenanceCost; }
    public bool CanPayMaintenanceForDays(int days) { return GetCurrentMoney() >= state.maintenanceCost * days; }

    public void Start()
    {
        var masterSave = PersistentDataManager.GetMasterSave();
        MainUIHandler.Instance.startScreenHandlerHandler.settingsScreen.SetAudioSlider(masterSave.audioVolumeSlider);
        MainUIHandler.Instance.startScreenHandlerHandler.settingsScreen.SetMusicSlider(masterSave.musicVolumeSlider);
    }

    /// <summary>
    /// Runs at the fixed timestep, so the clock drains by Time.fixedDeltaTime per step.
    /// </summary>
    public void FixedUpdate()
    {
        HandlePassingOfRealTime();
    }

    public void Update()
    {
        // Any left click outside the pause menu fast-forwards the running text and fax animations.
        if (Input.GetMouseButtonDown(0) && !gamePaused)
        {
            TextUtils.SkipCurrent();
            FaxHandler.SkipCurrent();
        }
    }

    /// <summary>
    /// Static so the flag set by LoadGame is still readable after the scene reload.
    /// </summary>
    public static bool showDayOverviewOnLoad { get; private set; }

    public void LoadGame(int profileSlot, int day, bool showDayOverviewOnLoad = false)
    {
        GameDataManager.showDayOverviewOnLoad = showDayOverviewOnLoad;

        StartCoroutine(DoLoadGameFlow(profileSlot, day));
    }

    /// <summary>
    /// Input is disabled and the screen fully faded before the master save is changed, so the
    /// player cannot act on the old scene during the switch.
    /// </summary>
    System.Collections.IEnumerator DoLoadGameFlow(int profileSlot, int day)
    {
        MainUIHandler.Instance.DeactivateInput();
        yield return MainUIHandler.Instance.FadeToBack();

        // Both the chosen profile and its day progress are stored, and Awake in the reloaded scene
        // reads the progress to pick what to load.
        PersistentDataManager.GetMasterSave().chosenProfile = profileSlot;
        PersistentDataManager.GetMasterSave().SetDayProgress(profileSlot, day);
        PersistentDataManager.SaveMaster();

        ReloadScene();
    }

    public static void ReloadScene()
    {
        // Counted before loading so the new scene sees the incremented value.
        numberOfSceneLoads++;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }



    void FindAndSetLanguage()
    {
        // Reverts preferred language to English if not set.
        string setting = PersistentDataManager.GetMasterSave().language;

        if (string.IsNullOrEmpty(setting) ||  // Makes sure setting isn't empty
            setting == ("es")) // Set to english because the game doesn't support Spanish
            setting = "en";
            
        // The corrected value is written back to the master save, not only used for this session.
        PersistentDataManager.GetMasterSave().language = setting;

        LocalizedDictionary.SetUpLanguage(setting);
    }

    public int GetCurrentDay()
    {
        return state.currentDay;
    }

    /// <summary>
    /// The clock is told only when time goes from paused to running, not on repeated unpause calls.
    /// </summary>
    public void SetTimePaused(bool paused)
    {
        if (timePaused && !paused)
        {
            MainUIHandler.Instance.clock.OnTimeUnpaused();
        }
        timePaused = paused;
    }

    /// <summary>
    /// By default only the explicit pause flag counts; passing true also counts the pendulum
    /// cooldown and the open book.
    /// </summary>
    public bool IsTimePaused(bool respectExternFactors = false)
    {
        if (respectExternFactors)
            return IsTimePausedByAnything();

        return timePaused;
    }

    public bool IsTimePausedByAnything()
    {
        return timePaused || DeviceT_Pendulum.timeStoppedInfo.isOnCooldown || ShouldPauseTimeBecauseOfBook();
    }

    /// <summary>
    /// Negates the amount, so AddTime(10) adds ten seconds and plays the gain sound.
    /// </summary>
    public void AddTime(int amount)
    {
        PassTime(-amount);
    }

    /// <summary>
    /// Positive amounts remove time and negative amounts add it; zero returns before any sound
    /// plays.
    /// </summary>
    public void PassTime(int amount)
    {
        if (amount == 0)
            return;

        if (amount > 0)
            AudioHandler.Instance.timeLoss.Play();
        else
            AudioHandler.Instance.timeGain.Play();

        // Subtracted because currentTime counts down.
        currentTime -= amount;
        // The upper bound lets added time exceed a full day by up to 1050 seconds; with a 240
        // second day the cap is 1290.
        currentTime = Mathf.Clamp(currentTime, 0, lengthOfDay + 50f + 1000f);
    }

    public void SetFullDayTime()
    {
        currentTime = lengthOfDay;
    }

    public void HandlePassingOfRealTime()
    {
        if (timePaused)
            return;

        // An exhausted day stays at zero, so the time-up sound below plays only on the step that
        // reaches zero.
        if (currentTime <= 0)
            return;

        // While the pendulum cooldown is still running the clock stays frozen; on the first step
        // after it ends, the global pitch is reset and, during a treatment, the music pitch is
        // tweened back to 1 over one second before the cooldown is cleared.
        if (DeviceT_Pendulum.timeStoppedInfo.isOnCooldown)
        {
            if (DeviceT_Pendulum.timeStoppedInfo.ShouldStillBeOnCooldown())
                return;

            if (DeviceSelector.isInTreatment)
            {
                var pitch = MusicHandler.Instance.source.pitch;
                AudioHandler.Instance.SetGlobalPitchNormal();
                this.Tween(p => MusicHandler.Instance.source.pitch = Mathf.Lerp(pitch, 1f, p), 1f, 0f, AnimationCurve.EaseInOut(0, 0, 1, 1));
            }
                

            DeviceT_Pendulum.timeStoppedInfo.RemoveCoolDown();
        }

        // Example: a fixed step of 0.02 seconds with an Impatient patient on normal difficulty and
        // a device with no successes drains 0.02 × 1.75 × 0.666 ≈ 0.0233 seconds.
        float timeToPass = Time.fixedDeltaTime;

        // The Patient perk slows the clock and the Impatient perk speeds it up; only the first
        // matching perk applies.
        if (currentPatient.data.personality.HasPerk(PersonalityPerkData.Type.Patient))
            timeToPass *= 0.75f;
        else if (currentPatient.data.personality.HasPerk(PersonalityPerkData.Type.Impatient))
            timeToPass *= 1.75f;

        // Checked after the perk scaling, so an open book stops the clock regardless of perks.
        if (ShouldPauseTimeBecauseOfBook())
        {
            timeToPass = 0f;
            return;
        }

        // Outside hard difficulty, a selected device that has never succeeded slows the clock to
        // two thirds.
        if(!IsHardDifficulty && MainUIHandler.Instance.deviceSelector.currentDevice)
        {
            var info = GetDevice(MainUIHandler.Instance.deviceSelector.currentDevice.data);
            if(info.numberOfSuccesses == 0)
            {
                if (info.data.type == DeviceData.DeviceType.Consumable)
                {
                    timeToPass *= 0.666f;
                }
                else
                {
                    timeToPass *= 0.666f;
                }
            }
        }
            

        // Same clamp as PassTime, so the real-time drain and manual changes share one range.
        currentTime -= timeToPass;
        currentTime = Mathf.Clamp(currentTime, 0, lengthOfDay + 50f + 1000f);

        // Exact comparison works because the clamp sets the value to exactly zero once it would go
        // negative.
        if (currentTime == 0f)
        {
            MusicHandler.Instance.PlayTrack(null);
            AudioHandler.Instance.timeIsUp.Play();
        }
    }

    /// <summary>
    /// The book only freezes time outside hard difficulty and while the current device is not
    /// running its execution flow.
    /// </summary>
    bool ShouldPauseTimeBecauseOfBook()
    {
        return !IsHardDifficulty && MainUIHandler.Instance.bookOfLunacy.gameObject.activeInHierarchy && !MainUIHandler.Instance.deviceSelector.IsCurrentDeviceDoingExecutionFlow();
    }

    /// <summary>
    /// Refills the clock, clears each patient's visit count for the day, and saves the new day.
    /// </summary>
    public void AdvanceCurrentDay()
    {
        state.currentDay++;
        SetFullDayTime();
        foreach (var patient in PatientStats)
        {
            patient.numberOfVisitsToday = 0;
        }
        PersistentDataManager.SaveState(state);
    }

    public int GetCurrentMoney()
    {
        return state.money;
    }

    /// <summary>
    /// Zero returns before any sound; otherwise the gain or loss sound plays.
    /// </summary>
    public void AddMoney(int amount)
    {
        if (amount == 0)
            return;

        if (amount > 0)
            AudioHandler.Instance.kapokGain.Play();
        else
            AudioHandler.Instance.kapokLoss.Play();

        state.money += amount;
        // Money can go at most one below zero.
        state.money = Mathf.Max(-1, state.money);
    }

    /// <summary>
    /// Returns true when no patient is available for a visit, including when there are no patients
    /// at all.
    /// </summary>
    public bool IsDemoOver()
    {
        foreach (var item in Instance.PatientStats)
        {
            if (item.AvailableForVisit)
                return false;
        }

        return true;
    }

    public int GetCurrentResearchPoints()
    {
        return state.researchPoints;
    }

    /// <summary>
    /// Research points never drop below zero.
    /// </summary>
    public void AddResearchPoints(int amount)
    {
        state.researchPoints += amount;
        state.researchPoints = Mathf.Max(0, state.researchPoints);
    }

    /// <summary>
    /// Example: on easy with 300 points and an Interesting patient the reward is (1 + 1 + 1) × 2 =
    /// 6; at 900 points it is 1 × 2 = 2.
    /// </summary>
    internal void AddScienceRewardForRemovingSymptom()
    {
        int bonus = 1;

        if (GetCurrentResearchPoints() < 800)
            bonus++;
        if (IsEasyDifficulty && GetCurrentResearchPoints() < 400)
            bonus++;

        if (currentPatient.data.personality.HasPerk(PersonalityPerkData.Type.Interesting))
            bonus *= 2;

        // An Uninspiring patient gives no reward at all, even with the other bonuses.
        if (!currentPatient.data.personality.HasPerk(PersonalityPerkData.Type.Uninspiring))
            Instance.AddResearchPoints(bonus);
    }

    /// <summary>
    /// Empty or null ids return null; an id not present in the dictionary throws
    /// KeyNotFoundException.
    /// </summary>
    public LocationData GetLocationById(string id)
    {
        if (string.IsNullOrEmpty(id))
            return null;
        return allLocationsDictionary[id];
    }

    public bool IsQuestLocationActive(LocationData data)
    {
        return MainUIHandler.Instance.eventHandler.GetActiveEventLocations().Contains(data);
    }

    /// <summary>
    /// Matches by reference to the data asset and returns null when no stats match.
    /// </summary>
    public PatientStats GetPatient(PatientData data)
    {
        return PatientStats.Find(p => p.data == data);
    }

    void SetCurrentPatient(PatientStats patient)
    {
        currentPatient = patient;
    }

    public void SetCurrentPatient(PatientData data)
    {
        SetCurrentPatient(PatientStats.Find(p => p.data == data));
    }

    /// <summary>
    /// Returns false and leaves the current patient unchanged when the index is past the end of the
    /// list.
    /// </summary>
    public bool SetCurrentPatient(int index)
    {
        if (PatientStats.Count > index)
        {
            SetCurrentPatient(PatientStats[index]);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// This function is after incrementing the number of declared patients, so the +1 gets accounted for.
    /// </summary>
    public void SetSymptomPointsAmountForCurrentlyScannedPatient()
    {
        // Counts all declared patients, including the one just declared, so the first declaration
        // reads index 0.
        int numberOfPatients = PatientStats.Count(p => p.DeclaredSaneOrInsane);

        // Through day 3 this table value is used unchanged; from day 4 the adjustments below are
        // added to it.
        int symptomPointsAmount = symptomPointsGrowth[numberOfPatients - 1];

        // Each later step works on the running total, so an earlier adjustment can push the amount
        // across a later threshold.
        if (GetCurrentDay() > 3)
        {
            // Adjust for difficulty
            symptomPointsAmount += DifficultyScalar * 2;

            // Punishments for losing everything cause it to stay too low continuously so we make it harsher after a certain point
            if (symptomPointsAmount >= 15 && !CanPayMaintenanceForDays(2))
                symptomPointsAmount -= 1;

            // Checked after the two-day check above, so a patient can lose two points when the
            // player cannot pay even one day.
            if (symptomPointsAmount > 10 && !CanPayMaintenance())
                symptomPointsAmount -= 1;

            // Reward step by step instead because it scales too much and too easily with difficulty
            if (state.HasTag(EventData.Tag.Speeder) && CanPayMaintenanceForDays(2))
                symptomPointsAmount += 2;

            // Adjust for money
            int lowMoneyThreshold = 35 - (int)currentTime / 30 - DifficultyScalar * 5;
            // Example: on day 10 in normal difficulty with 120 seconds left the threshold is 35 -
            // 4 - 0 = 31; later days lower it by 5 after day 25 and by another 5 after day 30.
            if (GetCurrentDay() > 25) lowMoneyThreshold -= 5;
            if (GetCurrentDay() > 30) lowMoneyThreshold -= 5;
            // Example: with threshold 31 and 41 money the extra is (41 - 31) / 2 = 5 points; on
            // day 5 or earlier integer halving makes it 2.
            if (GetCurrentMoney() > lowMoneyThreshold)
            {
                var extra = (GetCurrentMoney() - lowMoneyThreshold) / 2;
                if (GetCurrentDay() <= 5)
                    extra /= 2;

                symptomPointsAmount += extra;
            }


            // Flat bonuses for holding money, each tied to a later day range.
            if (GetCurrentDay() > 5 && GetCurrentMoney() > 40) symptomPointsAmount += 1;
            if (GetCurrentDay() > 10 && GetCurrentMoney() > 30) symptomPointsAmount += 1;
            if (GetCurrentDay() > 30 && GetCurrentMoney() > 20) symptomPointsAmount += 1;

            // On hard, a player who can pay three days of maintenance gets one point per ten days,
            // for example 2 on day 25.
            if(IsHardDifficulty && CanPayMaintenanceForDays(3))
            {
                symptomPointsAmount += GetCurrentDay() / 10;
            }

            // Adjust for being an idiot in the doctor posting
            int currentSymptomsPassed = 0;
            // Totals successes and failures over all devices.
            int currentSymptomsFailed = 0;
            foreach (var deviceInfo in Instance.DeviceInfo)
            {
                currentSymptomsPassed += deviceInfo.numberOfSuccesses;
                currentSymptomsFailed += deviceInfo.numberOfFails;
            }

            // With no recorded attempts this is 0 / 0, giving NaN, and neither branch below
            // applies.
            float symptomsSuccessRatio = (float)currentSymptomsPassed / (currentSymptomsPassed + currentSymptomsFailed);

            if (symptomsSuccessRatio < 0.666f && GetCurrentMoney() < 30)
            {
                symptomPointsAmount -= 1;
            }
            else if (symptomsSuccessRatio > 0.85f && CanPayMaintenanceForDays(2))
            {
                symptomPointsAmount += 1;
            }

            // Added to stop boredom
            if (!IsHardDifficulty && GetCurrentDay() < 35 && GetCurrentDay() - state.dayOfLastEasyPatient >= 10)
            {
                // Because && binds tighter than ||, this reads as: cannot pay one day, or cannot
                // pay two days with less than 100 seconds left.
                if (!CanPayMaintenance() || !CanPayMaintenanceForDays(2) && currentTime < 100f)
                {
                    // Halves the amount and records the day, so this easier patient comes at most
                    // once every ten days.
                    symptomPointsAmount /= 2;
                    state.dayOfLastEasyPatient = GetCurrentDay();
                }
            }

            // + Adjustment for crazy amounts of patient
            if (numberOfPatients > 40)
            {
                // Each declared patient past 40 adds one point, for example 45 patients add 5.
                symptomPointsAmount += (numberOfPatients - 40);
            }

            // Logs the net change from the table value.
            Debug.Log("Symptom points adjustment: " + (symptomPointsAmount - symptomPointsGrowth[numberOfPatients - 1]));
        }

        // Writes the result to the current patient, whatever the day.
        currentPatient.symptomPoints = symptomPointsAmount;
    }


    public DeviceInfo GetDevice(DeviceData data)
    {
        return DeviceInfo.Find(d => d.data == data);
    }

    // Difficulty

    public int DifficultyScalar
    {
        get { return state.difficulty; }
    }

    /// <summary>
    /// Difficulty is stored as -1 for easy, 0 for normal and 1 for hard, so DifficultyScalar can be
    /// used directly as a multiplier.
    /// </summary>
    public bool IsEasyDifficulty
    {
        get { return state.difficulty == -1; }
    }

    public bool IsNormalDifficulty
    {
        get { return state.difficulty == 0; }
    }

    public bool IsHardDifficulty
    {
        get { return state.difficulty == 1; }
    }

    /// <summary>
    /// Easy gives 5 money and lowers maintenance by 1, and hard does the opposite; each call
    /// applies the shift again, and ChooseDifficulty in IntroHandler calls it once per choice.
    /// </summary>
    public void OnDifficultySet()
    {
        state.money -= DifficultyScalar * 5;
        state.maintenanceCost += DifficultyScalar;
    }
}
