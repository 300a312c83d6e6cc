/*
 * Holds one serializable game-state change, set up as a type plus operands, and applies it to the
 * shared game singletons when Apply is called. Apply dispatches on type. Numeric resources go
 * through ApplyToField, which edits a field in place, or through ApplyIntValue, which turns the
 * change into a delta for an add method. Other types set flags, lists, patient records, UI or
 * audio directly, and each type reads only the operand fields it needs. The static
 * GetConsequenceText methods build the player-facing lines for an event's Add-type money, science
 * and time changes, filtered by that event's display setting.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Consequence
{
    /// <summary>
    /// Selects the branch Apply takes; a value with no case in Apply's switch changes nothing.
    /// </summary>
    public enum Type
    {
        Goodness,
        Evilness,
        Money,
        Science,
        Time,
        WinGame,
        LoseGame,
        Stress,
        Personality,
        LockPatient,
        UnlockPatient,
        SetBaseMood,
        PatientLocation,
        PlayerLocation,
        GoToSteamPage,
        SetStoryPath,
        AddTag,
        RemoveTag,
        SetAct,
        SetScreenShaking,
        SetCurrentPatient,
        ActivateQuestLocation,
        DeactivateQuestLocation,
        DeclareInsane,
        DeclareSane,
        ShakeScreen,
        PlayAudio,        
        PayMaintenance,
        PatientMustRestUntilTommow,
        PatientMustRestForDays,
        RemoveDeclaredStatus,
        PlayMusic,        
        SetCustomLocationBackground,
        PlayMusicNoFade,
        SetAlarm,
        Experiment,
        Ping,
        SetShutter,
        UnlockAchievement,
        SetTVShaderBroken,
    }

    /// <summary>
    /// How intValue combines with the current amount; read by ApplyToField, ApplyIntValue and
    /// GetConsequenceText.
    /// </summary>
    public enum ChangeType
    {
        Add,
        SetAbsolute,
        SetPercent,
    }

    public enum ConsequenceTiming
    {
        OnClick,
        BeforeText,
        AfterText,
    }

    public Type type;

    /// <summary>
    /// Operand for SetAlarm and SetTVShaderBroken.
    /// </summary>
    public bool boolValue;
    /// <summary>
    /// Amount, percent, tag, act, story path, day count, shaking value or ping kind, depending on
    /// type.
    /// </summary>
    public int intValue;
    public ChangeType changeType;
    /// <summary>
    /// Target for the lock, unlock, location, declaration, rest and current-patient types; a null
    /// value for UnlockPatient picks a random patient instead.
    /// </summary>
    public PatientData patient;
    /// <summary>
    /// Supplies the uniqueIdentifier or background used by the location types.
    /// </summary>
    public LocationData location;
    public Face.Expression expression;
    public AudioInfo audio;
    public Sprite sprite;

    /// <summary>
    /// Edits an int in place. SetPercent scales it and truncates toward zero: field 40 with
    /// intValue 50 gives 20, and intValue 150 gives 60. Nothing is clamped here; callers clamp
    /// where needed.
    /// </summary>
    private void ApplyToField(ref int field)
    {
        switch (changeType)
        {
            case ChangeType.Add:
                field += intValue;
                break;

            case ChangeType.SetAbsolute:
                field = intValue;
                break;

            case ChangeType.SetPercent:
                field = ((int)((float)field * intValue / 100f));
                break;

			default:
				break;
		}
    }

	/// <summary>
	/// Converts the change into a single delta for an add method, so the add method's own side
	/// effects still run. SetAbsolute adds the gap: current 30 and target 100 adds 70. SetPercent
	/// adds only the part beyond 100 percent: current 200 with intValue 150 adds 100 to reach 300,
	/// while intValue 50 adds -100 to reach 100.
	/// </summary>
	private void ApplyIntValue(System.Func<int> getter, Action<int> adder)
	{
		switch (changeType)
		{
			case ChangeType.Add:
				adder(intValue);
				break;

			case ChangeType.SetAbsolute:
				adder(intValue - getter());
				break;

			case ChangeType.SetPercent:
				adder((int)((float)getter() * (intValue - 100) / 100f));
				break;

			default:
				break;
		}
	}

	public void Apply()
    {
        switch (type)
        {
            case Type.Goodness:
                ApplyToField(ref GameDataManager.Instance.state.goodness);
                break;

            case Type.Evilness:
                ApplyToField(ref GameDataManager.Instance.state.evilness);
                break;

            case Type.Money:
				ApplyIntValue(GameDataManager.Instance.GetCurrentMoney, GameDataManager.Instance.AddMoney);
                break;

            case Type.Science:
				ApplyIntValue(GameDataManager.Instance.GetCurrentResearchPoints, GameDataManager.Instance.AddResearchPoints);

                // The cue plays for any positive intValue, even under SetAbsolute or SetPercent.
                // Mathf.Lerp clamps t, so the pitch falls from 1.5 at 0 to 0.75 at 50 and stays
                // there above it; intValue 25 gives 1.125.
                if (intValue > 0)
                {
					AudioHandler.Instance.scienceGain.Play(0.25f, Mathf.Lerp(1.5f, 0.75f, intValue / 50f));
				}
                break;

            case Type.Time:
				// Current time is rounded up, so SetAbsolute and SetPercent work from whole units.
				ApplyIntValue(() => Mathf.CeilToInt(GameDataManager.Instance.currentTime), GameDataManager.Instance.AddTime);
                break;

            case Type.WinGame:
                break;

            // Flags game over and pause, shows the day overview and changes which input regions
            // are enabled.
            case Type.LoseGame:
                GameDataManager.Instance.gameOver = true;
                GameDataManager.Instance.gamePaused = true;
                MainUIHandler.Instance.dayOverview.Show();
                MainUIHandler.Instance.SetInputRegions(left: false, mid: true, right: true);
                break;

            case Type.Stress:
                // Kept to compare against the clamped result when choosing the audio cue.
                int prev = GameDataManager.Instance.currentPatient.healthPoints;

                // Stress is 6 minus healthPoints, and the adder subtracts from healthPoints, so a
                // positive change raises stress. From healthPoints 4 (stress 2), Add 3 leaves 1;
                // SetAbsolute 5 subtracts 5 - 2 = 3 and also leaves 1.
                ApplyIntValue(() => 6 - GameDataManager.Instance.currentPatient.healthPoints, i => GameDataManager.Instance.currentPatient.healthPoints -= i);

                // Clamping after the change keeps healthPoints, and therefore stress, within 0..6
                // when a large delta overshoots.
                GameDataManager.Instance.currentPatient.healthPoints = Mathf.Clamp(GameDataManager.Instance.currentPatient.healthPoints, 0, 6);

                MainUIHandler.Instance.patientMonitor.ShowStressBarOnly();

                GameDataManager.Instance.currentPatient.stressRevealedInEvent = true;

                // The cues follow the real clamped change, so a change fully absorbed by the clamp
                // plays nothing.
                if ((prev - GameDataManager.Instance.currentPatient.healthPoints) > 0)
                {
                    AudioHandler.Instance.mistake.Play(1, 1);

                    MainUIHandler.Instance.ShakeScreen();
                }
                else if ((prev - GameDataManager.Instance.currentPatient.healthPoints) < 0)
                {
                    AudioHandler.Instance.destress.Play(1, 1);
                }
                break;

            case Type.Personality:
                ApplyToField(ref GameDataManager.Instance.currentPatient.personalityPoints);
                // Clamped to 0..6 after the change; the gain sound below checks intValue, not the
                // actual difference.
                GameDataManager.Instance.currentPatient.personalityPoints = Mathf.Clamp(GameDataManager.Instance.currentPatient.personalityPoints, 0, 6);
                
                if (intValue > 0)
                {
                    AudioHandler.Instance.gainPersonality.Play(1, 1);
                }
                break;

            case Type.LockPatient:
                PatientManager.Instance.SetPatientUnlocked(patient, false);
                break;

            case Type.UnlockPatient:
				// A null patient lets PatientManager choose one.
				if (patient == null)
				{
					PatientManager.Instance.UnlockRandomPatient();
				}
				else
				{
					PatientManager.Instance.SetPatientUnlocked(patient, true);
				}
				break;

            case Type.SetBaseMood:
                Patient.Get().baseMood = expression;
                Patient.Get().ResetFaceExpression();
                break;

            case Type.PatientLocation:
                // Moves the patient by storing the location's id; ShowMap is called only when no
                // location view is open.
                GameDataManager.Instance.GetPatient(patient).currentLocationID = location.uniqueIdentifier;
                if (!MainUIHandler.isOnLocation)
                {
                    MainUIHandler.Instance.mapScreen.ShowMap();
                }
                break;

            case Type.PlayerLocation:
                // Updates the map's current location and the TV background. When the map is in
                // view (no location open and the shutter open), the map is shown again and
                // CurrentMarkerClicked is invoked.
                MainUIHandler.Instance.mapScreen.SetCurrentLocationFromID(location.uniqueIdentifier);
                MainUIHandler.Instance.topRightTV.locationBackground.sprite = location.background;
                if (!MainUIHandler.isOnLocation && MainUIHandler.Instance.mapShutter.isOpen)
                {
                    MainUIHandler.Instance.mapScreen.ShowMap();
                    MainUIHandler.Instance.mapScreen.CurrentMarkerClicked();
                }
                else if (MainUIHandler.isOnLocation && MainUIHandler.Instance.topRightTV.locationBackground.gameObject.activeInHierarchy)
                {
                    MainUIHandler.Instance.topRightTV.locationBackground.sprite = location.background;
                }
                break;

            case Type.GoToSteamPage:
                // Opens a fixed store page in the system browser.
                Application.OpenURL("https://store.steampowered.com/app/1389550/Mind_Scanners/");
                break;

            case Type.SetStoryPath:
                GameDataManager.Instance.state.storyPath = intValue;
                break;

            case Type.AddTag:
                // Tags act as a set: a present tag is not added twice, and RemoveTag clears every
                // copy.
                if (!GameDataManager.Instance.state.tags.Contains(intValue))
                {
                    GameDataManager.Instance.state.tags.Add(intValue);
                }
                break;

            case Type.RemoveTag:
                GameDataManager.Instance.state.tags.RemoveAll(i => i == intValue);
                break;

            case Type.SetAct:
                GameDataManager.Instance.state.currentAct = intValue;
                break;

            case Type.SetScreenShaking:
                MainUIHandler.Instance.SetScreenPermanentlyShaking(intValue);
                break;

            case Type.SetCurrentPatient:
                GameDataManager.Instance.SetCurrentPatient(patient);
                break;

            case Type.ActivateQuestLocation:
                // Quest locations follow the same set rule as tags.
                if (!GameDataManager.Instance.state.questLocations.Contains(location.uniqueIdentifier))
                {
                    GameDataManager.Instance.state.questLocations.Add(location.uniqueIdentifier);
                }
                if (!MainUIHandler.isOnLocation)
                {
                    MainUIHandler.Instance.mapScreen.ShowMap();
                }
                break;

            case Type.DeactivateQuestLocation:
                GameDataManager.Instance.state.questLocations.RemoveAll(l => l == location.uniqueIdentifier)                    ;
                if (!MainUIHandler.isOnLocation)
                {
                    MainUIHandler.Instance.mapScreen.ShowMap();
                }
                break;

            case Type.DeclareInsane:
                // Records the scan day and makes the two declarations exclusive; DeclareSane
                // mirrors this.
                var stats = GameDataManager.Instance.GetPatient(patient);
                stats.dayOfCompletedMindScan = GameDataManager.Instance.GetCurrentDay();
                stats.declaredInsane = true;
				stats.declaredSane = false;
                if (!MainUIHandler.isOnLocation)
                {
                    MainUIHandler.Instance.mapScreen.ShowMap();
                }
                break;


            case Type.DeclareSane:
				var stats2 = GameDataManager.Instance.GetPatient(patient);
				stats2.dayOfCompletedMindScan = GameDataManager.Instance.GetCurrentDay();
				stats2.declaredInsane = false;
				stats2.declaredSane = true;
				if (!MainUIHandler.isOnLocation)
				{
					MainUIHandler.Instance.mapScreen.ShowMap();
				}
				break;

            case Type.ShakeScreen:
                MainUIHandler.Instance.ShakeScreen();
                break;

            case Type.PlayAudio:
                audio.Play(1, 1);
                break;

            case Type.PayMaintenance:
                // Deducts the stored maintenance cost through AddMoney as a negative delta.
                GameDataManager.Instance.AddMoney(-GameDataManager.Instance.state.maintenanceCost);
                break;

            case Type.PatientMustRestUntilTommow:
                // mustRestUntil holds a day number: tomorrow here, intValue days ahead in the next
                // case.
                GameDataManager.Instance.GetPatient(patient).mustRestUntil = GameDataManager.Instance.GetCurrentDay() + 1;
                break;

            case Type.PatientMustRestForDays:
                GameDataManager.Instance.GetPatient(patient).mustRestUntil = GameDataManager.Instance.GetCurrentDay() + intValue;
                break;

            case Type.RemoveDeclaredStatus:
                // Clears both flags but leaves dayOfCompletedMindScan unchanged.
                var dstats = GameDataManager.Instance.GetPatient(patient);
                dstats.declaredInsane = false;
                dstats.declaredSane = false;
                break;

            case Type.PlayMusic:
                MusicHandler.Instance.PlayTrack(audio.GetData());
                break;

            case Type.PlayMusicNoFade:
                MusicHandler.Instance.PlayTrack(audio.GetData(), fadeIn: false, fadeOut: false);
                break;

            case Type.SetCustomLocationBackground:
                // After game over, the sprite goes to the outro handler instead of the TV
                // background.
                if (GameDataManager.Instance.gameOver)
                {
                    MainUIHandler.Instance.outroHandler.RequestShowImage(sprite);
                }
                else
                {
                    MainUIHandler.Instance.topRightTV.locationBackground.sprite = sprite;
                }
                break;

            case Type.SetAlarm:
                MainUIHandler.Instance.alarmHandler.SetAlarm(boolValue);
                break;

            case Type.Experiment:
                MainUIHandler.Instance.StartExperiment();
                break;

            case Type.Ping:
                // intValue is read as an EventData.Ping, and only the two values below act. The
                // info bar is searched for in the scene each time and skipped when none exists.
                switch((EventData.Ping)intValue)
                {
                    case EventData.Ping.Symptoms:
                        SymptomInfoBar info = GameObject.FindObjectOfType<SymptomInfoBar>();
                        if (info != null)
                        {
                            info.DrawAttentionToSymptoms();
                        }
                        break;

                    case EventData.Ping.SpecialSymptoms:
                        SymptomInfoBar info2 = GameObject.FindObjectOfType<SymptomInfoBar>();
                        if(info2 != null)
                        {
                            info2.DrawAttentionToSpecialSymptoms();
                        }
                        break;
                }
                break;

            case Type.SetTVShaderBroken:
                MainUIHandler.Instance.topRightTV.SetTvBroken(boolValue);
                break;
        }
    }

    /// <summary>
    /// Builds the text added to an event. Only Add changes to money, science and time are listed,
    /// each on its own line, in list order. Money appears under AllDisplayed, DefaultDisplayed or
    /// JustKapokDisplayed, science under the first two, and time only under AllDisplayed. A null or
    /// empty list gives an empty string.
    /// </summary>
    internal static String GetConsequenceText(EventData data)
    {
        string result = "";

        if (data.consequences == null || data.consequences.Count == 0)
        {
            return result;
        }
        foreach (var consequence in data.consequences)
        {
            if(consequence.type == Type.Money && consequence.changeType == ChangeType.Add)
            {
                if(data.displayConsequencesInText == EventData.DisplayConsequencesInText.AllDisplayed || data.displayConsequencesInText == EventData.DisplayConsequencesInText.DefaultDisplayed || data.displayConsequencesInText == EventData.DisplayConsequencesInText.JustKapokDisplayed)
                {
                    result += GetConsequenceText(consequence);
                }
            }
            else if (consequence.type == Type.Science && consequence.changeType == ChangeType.Add)
            {
                if (data.displayConsequencesInText == EventData.DisplayConsequencesInText.AllDisplayed || data.displayConsequencesInText == EventData.DisplayConsequencesInText.DefaultDisplayed)
                {
                    result += GetConsequenceText(consequence);
                }
            }
            else if (consequence.type == Type.Time && consequence.changeType == ChangeType.Add)
            {
                if (data.displayConsequencesInText == EventData.DisplayConsequencesInText.AllDisplayed)
                {
                    result += GetConsequenceText(consequence);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Formats one line that starts with a newline. The plus or minus template is picked by the
    /// sign of intValue; X becomes the absolute amount and [U] the resource name. Money -5 with the
    /// $ symbol fills the minus template with 5 and $. Any type other than money or science is
    /// named as time.
    /// </summary>
    static string GetConsequenceText(Consequence consequence)
    {
        // When LocalizedFontHandler.IsHighRessLanguage is true, money uses ₭ instead of $.
        string resourceNameString = consequence.type == Type.Money ? (LocalizedFontHandler.IsHighRessLanguage ? "₭" : "$") : (consequence.type == Type.Science ? Texts.Original.science.Translation() : Texts.Original.time.Translation());

        return ("\n" + (consequence.intValue >= 0 ? Texts.Original.plus_X_Resource : Texts.Original.minus_X_Resource).Translation()).ReplaceXParameter(Mathf.Abs(consequence.intValue).ToString()).ReplaceParameter("[U]", resourceNameString);
    }
}
