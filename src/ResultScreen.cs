/*
 * Runs the result sequences shown after an examination, a treatment, an experiment and at the end
 * of a day. Each sequence pauses time, closes the shutters and types a message on the text
 * monitor. It then offers a bottom-right button whose callback leaves the scene and calls Hide.
 * Setting open to true limits input to the third input region; Hide sets it back to false and
 * clears the monitor. After a successful examination the player declares the patient sane or
 * insane. The end-of-day flow leads, through its Sleep button, to the night flow, which charges
 * maintenance, runs the bedtime and dream events, advances the day and starts a new one.
 */
using System;
using System.Collections;
using UnityEngine;

public class ResultScreen : MonoBehaviour
{
	[SerializeField] TextMonitor textMonitor;
	[SerializeField] EventData radioPhoneExplainesStress;
	[SerializeField] EventData radioPhoneExplainesDeviceManager;
	[SerializeField] EventData chooseMathingDeviceTutorial;
	[SerializeField] EventData radioPhoneExplainesSpecials;

	bool _open;
	/// <summary>
	/// Only opening changes the input regions; setting open to false leaves them as they are.
	/// </summary>
	public bool open {get {return _open;} private set{
			_open = value;
			if(_open){
				MainUIHandler.Instance.SetInputRegions(false, false, true);
			}
	}}

	public void ShowPostExaminationResult(bool successfullyExamined, float startDelay = 0f)
	{
		open = true;
		StartCoroutine(DoPostExaminationResultFlow(successfullyExamined, startDelay));
	}

	public void ShowPostTreatmentResult(float startDelay)
	{
		open = true;
		StartCoroutine(DoPostTreatmentFlow(startDelay));
	}

	public void ShowPostExperimentationFlow(float startDelay)
	{
		open = true;
		StartCoroutine(DoPostExperimentationFlow(startDelay));
	}

	public bool endDayFlowRunning {get; private set;}

	public void ShowEndDayResult(float startDelay = 0)
	{
		// Needs to be open immediately, because otherwise we can leave examination before DoEndDayFlow is over
		open = true;
		// open is set on every call, but the coroutine exits at once if an end-of-day flow is
		// already running.
		StartCoroutine(DoEndDayFlowIfNotAlreadyRunning(startDelay));
	}

	IEnumerator DoPostExaminationResultFlow(bool successfullyExamined, float startDelay)
	{
		MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
		GameDataManager.Instance.SetTimePaused(true);

		yield return new WaitForSeconds(startDelay);

		Patient.Get().ResetFaceExpression();
		textMonitor.Clear(Priority.UltraHigh);
		yield return new WaitForSeconds(0.5f);

		MainUIHandler.Instance.SetControlsShutter(false);
		MainUIHandler.Instance.deviceCardsShutter.Close();
		MainUIHandler.Instance.screenShutter.Close();

		string textToDisplay = "";

		yield return MainUIHandler.Instance.midRightSlimPanel.ShowText(Texts.Original.result.Translation());

		// A successful scan shows the symptom description and the insane and sane buttons. A
		// failed scan shows a message whose text and OK action depend on whether time has run out.
		if(successfullyExamined){

			textToDisplay = GameDataManager.Instance.currentPatient.data.symptom.description.Translation();
			yield return DisplayMessage(textToDisplay);

			MainUIHandler.Instance.bottomRightButtonPanel.ShowSmallButtons(
				Texts.Original.insane.Translation(),
				Texts.Original.sane.Translation(),
				() => DeclareInSane(),
				() => DeclareSane(),
				MainUIHandler.Instance.pulsatingMaterialDeepSlow);				// animates only with slow pacing
		}
		else{
			if(GameDataManager.Instance.currentTime <= 0){
				textToDisplay = Texts.Original.timesUp.Translation() +
					"\n\n"+ Texts.Original.moreMindscanRequired.Translation();
			}
			else{
				textToDisplay = Texts.Original.moreMindscanRequired.Translation();
			}
			yield return DisplayMessage(textToDisplay);

			System.Action onOk = null;

			// When time is up, the examination is left with false and the patient is also left.
			// Otherwise the examination is left with true and the patient stays.
			if(GameDataManager.Instance.currentTime <= 0){
				onOk += () => MainUIHandler.Instance.LeaveExamination(false);
				onOk += MainUIHandler.Instance.LeavePatient;
			}
			else{
				onOk += () => MainUIHandler.Instance.LeaveExamination(true);
			}

			// Hide is appended last, so it runs after the leave actions.
			onOk += Hide;

			MainUIHandler.Instance.ShowBottomRightBigButton(true, Texts.OK, onOk);
		}
	}

	void DeclareSane()
	{
		StartCoroutine(DoDeclareSaneFlow(true));
	}

	void DeclareInSane()
	{
		StartCoroutine(DoDeclareSaneFlow(false));
	}

	/// <summary>
	/// The two declaration flags are set to opposite values, and the current day is stored as the
	/// day the scan was completed.
	/// </summary>
	IEnumerator DoDeclareSaneFlow(bool sane)
	{
		MusicHandler.Instance.PlayTrack(MusicHandler.Instance.menu);
		GameDataManager.Instance.currentPatient.declaredSane = sane;
		GameDataManager.Instance.currentPatient.declaredInsane = !sane;
		GameDataManager.Instance.currentPatient.dayOfCompletedMindScan = GameDataManager.Instance.GetCurrentDay();

		MainUIHandler.Instance.midRightSlimPanel.ShowNothing();
		yield return new WaitForSeconds(0.1f);

		MainUIHandler.Instance.bottomRightTV.Clear(Priority.UltraHigh);
		yield return new WaitForSeconds(0.1f);
		MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
		yield return new WaitForSeconds(0.1f);

		// onOk starts with Hide, and each branch below appends its actions after it.
		System.Action onOk = Hide;

		if(!sane)
		{
			GameDataManager.Instance.SetSymptomPointsAmountForCurrentlyScannedPatient();
			GameDataManager.Instance.currentPatient.RerollSymptomDistribution();

			yield return DoDeclareWithBookFlow();

			if(MainUIHandler.Instance.ResearchAvailable()){
			    onOk += () => MainUIHandler.Instance.deviceCardsShutter.Open();
			}

			var monitor = MainUIHandler.Instance.patientMonitor;

			// When the stress tutorial's requirements are met, each part of the insanity panel,
			// the stress bar and the personality bar is set up in turn. An OK click is needed
			// between the steps.
			if(radioPhoneExplainesStress.AreRequirementsMet()){

				yield return DoTextToActionToButtonFlow(
					Texts.Original.initializingInsanityPanel.Translation().ToUpper(),
					onTextDone: () => MainUIHandler.Instance.midRightSlimPanel.ShowSymptomInfoIfDeclaredInsane(),
					showButtonAfterClick: true
				);

				yield return DoTextToActionToButtonFlow(
					Texts.Original.initializingStressBar.Translation().ToUpper(),
					onTextDone: monitor.healthBar.SetFokus,
					showButtonAfterClick: true
				);

				yield return DoTextToActionToButtonFlow(
					Texts.Original.initializingPersonalityBar.Translation().ToUpper(),
					onTextDone: monitor.personalityBar.SetFokus,
					showButtonAfterClick: true
				);

				yield return DoTextToActionToButtonFlow(
					Texts.Original.patientStatsInitialized.Translation() +"\n"+ Texts.Original.readyForTreatment.Translation()
				);

				textMonitor.Clear(Priority.UltraHigh);

				yield return MainUIHandler.Instance.eventHandler.DoActivateEvent(GameDataManager.Instance.currentPatient.data.declaredInsane);

				// The event callback sets mayContinue, and WaitUntil holds the flow until that
				// happens.
				bool mayContinue = false;
				yield return MainUIHandler.Instance.ShowEvent(radioPhoneExplainesStress, () => mayContinue = true);
				yield return new WaitUntil(() => mayContinue);

				yield return MainUIHandler.Instance.ShowEvent(radioPhoneExplainesDeviceManager);
				MainUIHandler.Instance.SetInputRegions(false, false, false);

				// Tops the time up to at least 100: a currentTime of 37.6 truncates to 37, so
				// AddTime receives 63.
				if(GameDataManager.Instance.currentTime < 100){
					GameDataManager.Instance.AddTime(100 - (int)GameDataManager.Instance.currentTime);
				}

				MainUIHandler.Instance.deviceCardsShutter.Open();

				MainUIHandler.Instance.leftLowerOverlay.SetActive(false);
				// Polls every frame until the research screen becomes active. The lower-left
				// overlay stays hidden until then and is shown again at that point.
				while(true){
				    if(MainUIHandler.Instance.researchScreen.isActiveAndEnabled){
				        MainUIHandler.Instance.leftLowerOverlay.SetActive(true);
						MainUIHandler.Instance.SetInputRegions(false, false, false);
				        break;
				    }
				    yield return null;
				}
				// Invoked directly here rather than from a button: Hide, plus opening the device
				// cards shutter when research is available.
				onOk();
				// Turns all input regions off again every frame until the research screen's slide
				// has finished. Its completion callbacks restore input before they clear
				// currentTween.
				while(MainUIHandler.Instance.researchScreen.currentTween != null){
					MainUIHandler.Instance.SetInputRegions(false, false, false);

				    yield return null;
				}

				yield return MainUIHandler.Instance.ShowEvent(chooseMathingDeviceTutorial);

				// After the device-matching tutorial, the examination is left with false and input
				// is fully re-enabled.
				MainUIHandler.Instance.LeaveExamination(false);
				Patient.Get().ResetFaceExpression();
				MainUIHandler.Instance.SetInputRegions(true);
				MainUIHandler.Instance.topRightTV.ShowCurrentPatient();
				MainUIHandler.Instance.ShowRadiophonePanel(false);
			}
			else{
				// Without the tutorial, the symptom info and bars appear at once. The specials
				// event runs only when the patient has icecubes and that event's requirements are
				// met.
				MainUIHandler.Instance.midRightSlimPanel.ShowSymptomInfoIfDeclaredInsane();
				monitor.ShowBars(true);

				if (GameDataManager.Instance.currentPatient.specialSymptomTypesInfo.hasIcecubes)
				{
					if (radioPhoneExplainesSpecials.AreRequirementsMet())
					{
						yield return new WaitForSeconds(0.15f);
						yield return MainUIHandler.Instance.eventHandler.DoActivateEvent(radioPhoneExplainesSpecials);
					}
				}

				yield return new WaitForSeconds(0.15f);
				yield return MainUIHandler.Instance.eventHandler.DoActivateEvent(GameDataManager.Instance.currentPatient.data.declaredInsane);

				MainUIHandler.Instance.LeaveExamination(true);
				onOk();
			}
		}

		if(sane){
			yield return DoDeclareWithBookFlow();

			string textToDisplay = Texts.Original.patientDeclaredSane.Translation() + "\n\n" +
				Texts.Original.plus_X_Resource.Translation(3).ReplaceParameter("[U]", LocalizedFontHandler.IsHighRessLanguage ?  "₭" : "$");

			yield return DisplayMessage(textToDisplay, TextAnchor.MiddleCenter);
			// Since onOk still starts with Hide, OK runs Hide, then LeaveExamination(true), then
			// adds 3 money.
			onOk += () => MainUIHandler.Instance.LeaveExamination(true);
			onOk += () => GameDataManager.Instance.AddMoney(3);
			MainUIHandler.Instance.ShowBottomRightBigButton(true, Texts.OK, onOk);
		}
	}

	/// <summary>
	/// Opens the book at the current patient's page and disables the day button until the book is
	/// closed. Afterwards, input is set back to the third region only, matching the state that open
	/// sets.
	/// </summary>
	IEnumerator DoDeclareWithBookFlow()
	{
		MainUIHandler.Instance.SetInputRegions();
		MainUIHandler.Instance.bookOfLunacy.Show();
		MainUIHandler.Instance.bookOfLunacy.GoToPatientPage(GameDataManager.Instance.currentPatient.data, true);
		MainUIHandler.Instance.dayButton.interactable = false;
		MainUIHandler.Instance.dayButton.Update();

		// Wait for OK to be pressed
		yield return StartCoroutine(MainUIHandler.Instance.bookOfLunacy.DoWaitForBookClose());

		MainUIHandler.Instance.dayButton.interactable = true;
		MainUIHandler.Instance.SetInputRegions(false, false, true);
	}

	/// <summary>
	/// Types the text centred after two blank lines, waits the pacing time, runs onTextDone, waits
	/// again and then waits for OK. With the default 0.25, the two pauses add up to 0.5 seconds.
	/// </summary>
	IEnumerator DoTextToActionToButtonFlow(string text, System.Action onTextDone = null, bool showButtonAfterClick = false, float pacing = 0.25f)
	{
		yield return DisplayMessage("\n\n"+ text, TextAnchor.MiddleCenter);
		yield return new WaitForSeconds(pacing);
		onTextDone?.Invoke();
		yield return new WaitForSeconds(pacing);
		yield return MainUIHandler.Instance.WaitForButtonClicked(Texts.OK, showButtonAfterClick);
	}

	IEnumerator DoPostTreatmentFlow(float startDelay)
	{
		AudioHandler.Instance.SetGlobalPitchNormal();
		MusicHandler.Instance.PlayTrack();
		MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
		GameDataManager.Instance.SetTimePaused(true);

		yield return new WaitForSeconds(startDelay);

		// Continues once no device is selected or the selected device has finished its execution
		// flow.
		yield return new WaitWhile(()=>MainUIHandler.Instance.deviceSelector.currentDevice != null &&
		                               MainUIHandler.Instance.deviceSelector.currentDevice.isDoingExecutionFlow);

		textMonitor.Clear(Priority.UltraHigh);
		yield return new WaitForSeconds(0.5f);

		MainUIHandler.Instance.SetControlsShutter(false);
		MainUIHandler.Instance.deviceCardsShutter.Close();
		MainUIHandler.Instance.screenShutter.Close();

		bool patientAlive = Patient.Get().stats.alive;
		bool patientHasSymptoms = Patient.Get().stats.hasSymptoms;
		string patientName = Patient.Get().stats.data.patientName.Translation();
		string textToDisplay = "";
		System.Action onOK = MainUIHandler.Instance.LeaveTreatment;
		bool centered = false;

		// Outcomes are checked in this order: stressed out, cured, overdosed, out of time, and
		// otherwise stopped by the player.
		if(!patientAlive)
		{
			textToDisplay = Texts.Original.x_GotStressed.Translation(patientName) +
				"\n\n" + Texts.Original.treatmentMustEnd.Translation();

			GameDataManager.Instance.state.lastPatientWasTreatedWell = false;
		}
		else if(!patientHasSymptoms){

			if(patientAlive){
				// A cured patient with a personality adds goodness; one without adds evilness. The
				// last-patient flag is set to match.
				if(GameDataManager.Instance.currentPatient.hasPersonality){
					GameDataManager.Instance.state.goodness++;
					GameDataManager.Instance.state.lastPatientWasTreatedWell = true;
				}
				else{
					GameDataManager.Instance.state.evilness++;
					GameDataManager.Instance.state.lastPatientWasTreatedWell = false;
				}
			}

			AudioHandler.Instance.completed.Play();
			int treatmentReward = GameDataManager.Instance.state.treatmentReward;
			textToDisplay = "\n"+ Texts.Original.treatmentComplete.Translation() + "\n\n" +
				Texts.Original.plus_X_Resource.Translation(treatmentReward).ReplaceParameter("[U]", LocalizedFontHandler.IsHighRessLanguage ?  "₭" : "$");
			centered = true;
			// The reward is read when the message is built and is added on OK, after
			// LeaveTreatment.
			onOK += () => GameDataManager.Instance.AddMoney(treatmentReward);
		}
		else if(Patient.Get().OverDosed)
		{

			// The patient must rest until the next day: on day 4 this stores 5.
			GameDataManager.Instance.currentPatient.mustRestUntil = GameDataManager.Instance.GetCurrentDay() +1;
			textToDisplay = Texts.Original.x_IsOverdosed.Translation(patientName) +
				"\n\n" + Texts.Original.treatmentMustEnd.Translation();
		}
		else if(GameDataManager.Instance.currentTime <= 0){
			textToDisplay = Texts.Original.timesUp.Translation() + "\n\n" +
				Texts.Original.workdayEnded.Translation() + "\n\n" +
				Texts.Original.moreTreatmentRequired.Translation();
		}
		else{
			GameDataManager.Instance.SetTimePaused(true);
			textToDisplay = Texts.Original.treatmentStopped.Translation() + "\n\n" +
				Texts.Original.moreTreatmentRequired.Translation();
		}

		if(centered)
		{
			yield return DisplayMessage(textToDisplay, TextAnchor.MiddleCenter);
		}
		else
		{
			yield return DisplayMessage(textToDisplay);
		}

		MainUIHandler.Instance.ShowBottomRightBigButton(true, Texts.OK, onOK);
	}

	/// <summary>
	/// Follows the same pattern as the treatment flow, with three outcomes and no reward or stats
	/// changes.
	/// </summary>
	IEnumerator DoPostExperimentationFlow(float startDelay)
	{
		MusicHandler.Instance.PlayTrack();
		MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
		GameDataManager.Instance.SetTimePaused(true);

		yield return new WaitForSeconds(startDelay);

		textMonitor.Clear(Priority.UltraHigh);
		yield return new WaitForSeconds(0.5f);

		MainUIHandler.Instance.SetControlsShutter(false);
		MainUIHandler.Instance.deviceCardsShutter.Close();
		MainUIHandler.Instance.screenShutter.Close();

		bool patientAlive = Patient.Get().stats.alive;
		string patientName = Patient.Get().stats.data.patientName.Translation();
		string textToDisplay = "";
		System.Action onOK = MainUIHandler.Instance.LeaveExperimentation;

		if(!patientAlive)
		{
			textToDisplay = Texts.Original.x_GotStressed.Translation(patientName) +
				"\n\n" + Texts.Original.experimentMustEnd.Translation();
		}
		else if(GameDataManager.Instance.currentTime <= 0){
			textToDisplay = Texts.Original.timesUp.Translation() + "\n\n" +
				Texts.Original.workdayEnded.Translation();
		}
		else{
			GameDataManager.Instance.SetTimePaused(true);
			textToDisplay = Texts.Original.experimentStopped.Translation();
		}

		yield return DisplayMessage(textToDisplay);

		MainUIHandler.Instance.ShowBottomRightBigButton(true, Texts.OK, onOK);
	}

	IEnumerator DoEndDayFlowIfNotAlreadyRunning(float startDelay)
	{
		// The flag is cleared only at the end of DoDayEndedFlow, so a second call exits here at
		// any point during the evening and night sequence.
		if(endDayFlowRunning){ yield break; }
		print("END DAY");
		endDayFlowRunning = true;

		GameDataManager.Instance.SetTimePaused(true);
		MainUIHandler.Instance.SetAllShutters(false, false);
		if(MainUIHandler.Instance.patientMonitor.isActiveAndEnabled){
			MainUIHandler.Instance.patientMonitor.ShowBars(false);
		}
		// Hides the bars on any PatientMonitor found in the scene, as well as on the handler's own
		// monitor.
		FindObjectOfType<PatientMonitor>()?.ShowBars(false);
		MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
		MainUIHandler.Instance.topRightTV.ShowNothing();

		yield return new WaitForSeconds(startDelay);

		textMonitor.Clear(Priority.UltraHigh);
		MainUIHandler.Instance.midRightSlimPanel.ShowNothing();

		// The evening event runs before the end-of-day text. If the radiophone panel is not
		// visible afterwards, it is shown empty.
		yield return MainUIHandler.Instance.eventHandler.DoActivateBestEvent(EventTiming.Timing.Evening);

		if(!MainUIHandler.Instance.radiophonePanel.IsVisible()){
			yield return MainUIHandler.Instance.radiophonePanel.ShowEmpty();
		}

		MusicHandler.Instance.PlayTrack(MusicHandler.Instance.endDay);
		yield return new WaitForSeconds(0.5f);

		// The maintenance cost is shown negated: a cost of 5 appears as −5, which is the amount
		// DoDayEndedFlow later adds.
		string textToDisplay = "\n"+ Texts.Original.endOfDayX.Translation(GameDataManager.Instance.GetCurrentDay()) + "\n\n" +
			Texts.Original.maintenance_X_kapok.Translation(-GameDataManager.Instance.state.maintenanceCost);

		yield return DisplayMessage(textToDisplay, TextAnchor.MiddleCenter);

		// Sleep runs Hide, clears the button panel and then starts the night flow.
		System.Action onDayEnded = Hide;
		onDayEnded += () => MainUIHandler.Instance.bottomRightButtonPanel.ShowNothing();
		onDayEnded += OnDayEnded;

		MainUIHandler.Instance.SetInputRegions(false, false, true);
		MainUIHandler.Instance.ShowBottomRightBigButton(true, Texts.Original.sleep.Translation(), onDayEnded);
	}

	void OnDayEnded()
	{
		StartCoroutine(DoDayEndedFlow());
	}

	/// <summary>
	/// Charges maintenance and tells the patient manager the day has ended. Then it runs the
	/// bedtime events, fades out, runs the dream event and advances the day. The guard flag is
	/// released just before the new day starts.
	/// </summary>
	IEnumerator DoDayEndedFlow()
	{
		MainUIHandler.Instance.DeactivateInput();
		int maintenanceCost = -GameDataManager.Instance.state.maintenanceCost;
		GameDataManager.Instance.AddMoney(maintenanceCost);

		PatientManager.Instance.OnDayEnded();

		yield return MainUIHandler.Instance.eventHandler.DoActivateBestEvent(EventTiming.Timing.Bedtime);

		yield return new WaitForSeconds(1);

		// wait until events finish spawning
		yield return new WaitWhile(() => GameDataManager.Instance.gamePaused);

		// The fade comes after the bedtime events have finished spawning, so they are not covered
		// by it.
		yield return MainUIHandler.Instance.FadeToBack();

		yield return MainUIHandler.Instance.eventHandler.DoActivateBestEvent(EventTiming.Timing.Dream);

		GameDataManager.Instance.AdvanceCurrentDay();

		yield return new WaitForSeconds(1);
		endDayFlowRunning = false;

		MainUIHandler.Instance.StartNewDay();
	}

	YieldInstruction DisplayMessage(string message, TextAnchor textAlignment = TextAnchor.UpperLeft)
	{
		// Centred text gets one extra leading newline unless the language is high-resolution. The
		// typing call is returned, so callers can yield on it before going on.
		if(textAlignment == TextAnchor.MiddleCenter){
			message = LocalizedFontHandler.IsHighRessLanguage ? message : "\n"+ message;
		}
		return textMonitor.WriteOutOneLetterAtATime(message, textAlignment: textAlignment);
	}

	/// <summary>
	/// Closing does not restore any input regions; callers that need input must set it themselves.
	/// </summary>
	public void Hide()
	{
		open = false;
		textMonitor.Clear(Priority.UltraHigh);
	}
}
