/*
 * Runs a hidden-combination puzzle on six controls (two knobs, a slider, a button toggle and two
 * flip toggles) and a set of cable sockets. NewTask draws random groups of linked control indexes.
 * Each frame Update scores every group as a product of control values, keeps each group's best
 * score in discoveries, and fills the progress bar from their sum. The needle meters show a
 * weighted error that costs the patient a point when pegged. A full bar runs DoLevelCompletedFlow,
 * which pays research points, raises the patient's experimentationLevel and calls NewTask again,
 * while running out of time or a dead patient hands over to the result screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ExperimentationDevice : Device
{
    /// <summary>
    /// Payout at level 0; GetRewardAmount doubles it for each level.
    /// </summary>
    private const int REWARD_FOR_COMPLETING_LEVEL_1 = 5;

    [SerializeField] [Range(0.5f, 1.5f)] public float errorMultiplier = 1f;
    [SerializeField] [Range(1f, 3f)] public float correctnessMultiplier = 1f;

	/// <summary>
	/// Redrawn as 6, 7 or 8 by SetLinks; divides the summed discoveries to give the progress
	/// fraction.
	/// </summary>
	private int numberOfCombinationsToWin = 7;
	/// <summary>
	/// Extra groups are added on top of numberOfCombinationsToWin, so they raise the reachable sum
	/// without raising the divisor.
	/// </summary>
	[SerializeField] [Range(0, 5)] public int numberOfBonusCombinations = 1;
	// bonusses make it easier to win, reducing tension

	private float[][] errorWeights = new float[][] { new float[numberOfControls], new float[numberOfControls], new float[numberOfControls] };

	public EventData onDisruptorExperimentSucces;
	public EventData onDisruptorExperimentFailed;
	public EventData onDisruptorExperimentStopped;

	/// <summary>
	/// Read live from the current patient, so the increment in DoLevelCompletedFlow changes both
	/// the next reward and the next correctnessMultiplier.
	/// </summary>
	public int level
	{
		get
		{
			return GameDataManager.Instance.currentPatient.experimentationLevel;
		}
	}

	public List<NeedleMeter> needles;
	public Image progressBar;
    public Text progressText;
    public Slider slider;
	public UIKnob middleKnob;
    public UIToggle buttonToggle;
    public UIKnob leftKnob;
	public UIToggle leftFlip;
    public UIToggle rigthFlip;
	/// <summary>
	/// Indexed in step with needles and errorWeights rows; a socket whose value is false counts as
	/// having no cable.
	/// </summary>
	public Bool[] cableSockets;

    const int numberOfControls = 6;

    float timeOfLastChange;

    void OnEnable()
    {
		OnDeviceAdded();
		GameDataManager.Instance.SetTimePaused(false);

		InitMachine();

		// NewTask runs 0.1 s later; until then discoveries is null and Update returns early.
		this.Invoke(NewTask, 0.1f);

		infoScreen.SetActive(true);
    }

	void InitMachine()
	{
		SetErrorWeights();
	}

    /// <summary>
    /// Best score each linked group has reached since the last NewTask; values never fall, so a
    /// group stays counted after its controls move away.
    /// </summary>
    float[] discoveries;
    List<List<int>> linkedGroups;

    public void OnControlsChanged()
    {
    }

	void NewTask()
	{
		SetLinks();
		discoveries = new float[linkedGroups.Count];

		ResetControls();

		controls.interactable = true;
        // Lerp clamps its fraction: level 0 gives 3, level 1 about 2.33, level 2 about 1.67, and
        // level 3 and above give 1.
        correctnessMultiplier = Mathf.Lerp(3f, 1f, level / 3f);
		Debug.Log("NEW LEVEL WITH correctnessMultiplier: " + correctnessMultiplier + " AND numberOfBonusCombinations: " + numberOfBonusCombinations);
    }

	void SetLinks()
	{
		// Builds total groups by repeatedly splitting the indexes 0 to 5 into disjoint random
		// groups, one full split per outer pass, and stops partway through a pass once total is
		// reached.
		linkedGroups = new List<List<int>>();

		numberOfCombinationsToWin = UnityEngine.Random.Range(6, 9);
        var total = numberOfCombinationsToWin + numberOfBonusCombinations;

		while (linkedGroups.Count < total)
		{
			var remainingIndexes = new List<int>() {0, 1, 2, 3, 4, 5};

			while (remainingIndexes.Count != 0){
				// With six indexes left this picks 2 to 5, with three left only 2, and with one or
				// two left min equals max and Unity returns that value, so a lone leftover index
				// becomes a group of one; e.g. 6 picks 4, then the remaining 2 form the next
				// group.
				var linkCount = UnityEngine.Random.Range(Mathf.Min(remainingIndexes.Count, 2), remainingIndexes.Count);
				var group = new List<int>();
				for (int i = 0; i < linkCount; i++)
				{
					var element = remainingIndexes.RandomElement();
					group.Add(element);
					remainingIndexes.Remove(element);
				}
				// Leaving the inner loop here also ends the outer loop, because its condition now
				// fails.
				if(linkedGroups.Count >= total)
					break;
				linkedGroups.Add(group);
			}
	    }
	}

    void Start()
    {
        MainUIHandler.Instance.SendToBack(infoScreen.transform);
    }

    void SetErrorWeights()
    {
		// Three trues are shuffled into each row, so each needle gets exactly three negative and
		// three positive weights of size 0.8 to 1.2, and controls can cancel each other out.
		var equalList = new List<bool>{true, true, true, false, false, false};
		for (int i = 0; i < errorWeights.Length; i++)
        {
			equalList.ShuffleInPlace();
            for (int j = 0; j < numberOfControls; j++)
            {
                float randomValue = UnityEngine.Random.Range(0.8f, 1.2f) * (equalList[j] ? -1 : 1);
                errorWeights[i][j] = randomValue;
            }
        }
        
    }

	float GetCombinedError(int measureIndex)
    {
        float value = 0;
        // An unplugged socket gives zero error, so its needle cannot trigger OnError.
        if (cableSockets[measureIndex])
        {
            float[] controll = errorWeights[measureIndex];

            for (int i = 0; i < controll.Length; i++)
            {
                // Example: weight 1.0, control at 1 and multiplier 1 add 0.5; Update scales this
                // by 4, so two such uncancelled controls reach the limit of 4.
                value += (controll[i] * GetControllerValue(i) * 0.5f) * errorMultiplier;
            }
        }
        return value;
    }

    float GetCombinedCorrectness()
    {
		for (int i = 0; i < linkedGroups.Count; i++)
		{
            float linkCorrectness = 1;
            
			for (int j = 0; j < linkedGroups[i].Count; j++)
			{
				var controlIndex = linkedGroups[i][j];
				// In groups of three or more, the second member has to be near zero rather than
				// high for the group to score.
				if(j == 1 && linkedGroups[i].Count > 2)
                {
                    linkCorrectness *= 1 - GetControllerValue(controlIndex);
                }
                else
                {
                    linkCorrectness *= GetControllerValue(controlIndex);
                }

                // Even-numbered groups score only while exactly one socket is unplugged and its
                // index equals the group index modulo the socket count; e.g. with three sockets,
                // group 4 needs socket 1 alone unplugged.
                if(i % 2 == 0 && i % cableSockets.Length != IndexOfCablelessSlot())
                {
                    linkCorrectness = 0;
                }
			}
			discoveries[i] = Mathf.Max(discoveries[i], linkCorrectness);
		}
		
		float sum = 0;
        string text = "[";
		for (int i = 0; i < discoveries.Length; i++)
		{
			sum += discoveries[i];
			text += discoveries[i].ToString("n1") + (i < discoveries.Length - 1 ? " | " : "");
		}
        text += "]";
		
		return sum;
    }

	/// <summary>
	/// Returns the unplugged socket's index when exactly one socket is unplugged, and -1 when none
	/// or several are; -1 never matches a modulo result, so even groups then score 0.
	/// </summary>
	int IndexOfCablelessSlot()
    {
		int stringsWithoutConnector = 0;
		int index = -1;
        for (int i = 0; i < cableSockets.Length; i++)
        {
            if(cableSockets[i].value == false)
			{
				stringsWithoutConnector++;
                index = i;
			}
        }

        if(stringsWithoutConnector != 1)
            return -1;
        else
            return index;
    }

    /// <summary>
    /// Maps control indexes 0 to 5, as stored in linkedGroups and in errorWeights rows, to their UI
    /// controls; any other index reads as 0.
    /// </summary>
    float GetControllerValue(int controllerIndex)
    {
        switch (controllerIndex)
        {
            case 0:
                return middleKnob.value;
            case 1:
                return slider.value;
            case 2:
                return buttonToggle.value;
            case 3:
                return leftKnob.value;
            case 4:
                return leftFlip.value;
            case 5:
                return rigthFlip.value;
        }
        return 0;
    }

    void Update()
    {
		// Scoring and error checks pause while the win flow runs.
		if(winFlowInProgress)
			return;

		if(discoveries == null || linkedGroups == null)
			return;

        bool shouldEndLevel = false;
        if(GameDataManager.Instance.currentTime == 0)
        {
            GameDataManager.Instance.SetTimePaused(true);
            shouldEndLevel = true;
        }
        if(!GameDataManager.Instance.currentPatient.alive)
        {
            shouldEndLevel = true;
        }
        
        if(shouldEndLevel)
        {
            // Checking open keeps the post-experimentation flow from being started again on every
            // later frame.
            if(MainUIHandler.Instance.resultScreen.open == false)
                MainUIHandler.Instance.resultScreen.ShowPostExperimentationFlow(1f);

            return;
        }


		// Image clamps fillAmount to 0..1, so any surplus is dropped and the equality check below
		// can succeed; e.g. at level 0 with 7 needed, a sum of 7/3 ≈ 2.33 fills the bar.
		progressBar.fillAmount = correctnessMultiplier * GetCombinedCorrectness() / numberOfCombinationsToWin;
        var rewardAmount = GetRewardAmount();
        // Shows at most rewardAmount - 1 until the bar is full; with reward 5 at half fill,
        // ceil(0.5 × 4) = 2 gives "2/5".
        var displayAmount = Mathf.CeilToInt(progressBar.fillAmount * (rewardAmount - 1));
		if(progressBar.fillAmount == 1)
			displayAmount = rewardAmount;
        progressText.text = displayAmount + "/" + rewardAmount;
        

        for (int i = 0; i < needles.Count; i++)
        {
            float errorForIndex = GetCombinedError(i)*4;

            if(!cableSockets[i])
            {
                needles[i].Deactivate();
            }
            else
            {
                needles[i].Activate(errorForIndex);
            }

            needles[i].SetValue(errorForIndex);
			// Both the shown needle value and its target must be pegged near ±4 before the error
			// counts.
			if(Mathf.Abs(needles[i].currentValue) >= 3.9f && Mathf.Abs(needles[i].targetValue) >= 4)
			{
				OnError();
				continue;
			}
        }

		if(winFlowInProgress == false && progressBar.fillAmount == 1)
        {
			StartCoroutine(DoLevelCompletedFlow(rewardAmount));
        }
    }

	bool winFlowInProgress = false;
    IEnumerator DoLevelCompletedFlow(int rewardAmount)
	{
		// Set first so Update stops scoring and cannot start a second flow.
		winFlowInProgress = true;
		controls.interactable = false;
		AudioHandler.Instance.levelUp.Play();
		yield return new WaitForSeconds(0.8f);

		for (int i = 0; i < 4; i++)
		{
            progressBar.material = MainUIHandler.Instance.highlightedMaterial;
            yield return new WaitForSeconds(0.1f);
            progressBar.material = null;
            yield return new WaitForSeconds(0.1f);
		}

        progressText.text = "";
        progressBar.material = MainUIHandler.Instance.highlightedMaterial;
        yield return new WaitForSeconds(0.1f);
        yield return TextUtils.WriteOutLetters(progressText, "+ " + rewardAmount + " SCIENCE");
        yield return new WaitForSeconds(1.6f);

        GameDataManager.Instance.AddResearchPoints(rewardAmount);
        progressBar.material = null;
        // Raised before NewTask so the next task is set up for the new level.
        GameDataManager.Instance.currentPatient.experimentationLevel++;

        progressBar.fillAmount = 0;
        progressText.text = "";
        AudioHandler.Instance.completed.Play();
        yield return new WaitForSeconds(1.6f);
        controls.interactable = true;
		winFlowInProgress = false;

		NewTask();
	}

    int GetRewardAmount()
    {
        int baseValue = REWARD_FOR_COMPLETING_LEVEL_1;

        // Gives 5 × 2^level: 5, 10, 20, 40, 80 and so on; above 50 the rounding turns 80 into 130
        // / 100 × 100 = 100 and 160 into 200.
        int rewardAmount = baseValue * (int)Mathf.Pow(2, level);

        if(rewardAmount > 50)
            rewardAmount = (rewardAmount + 50) / 100 * 100;	// hacky way to round to nearest N

        // Interesting doubles the rounded amount; Uninspiring fixes it at 5 whatever the level.
        if (GameDataManager.Instance.currentPatient.data.personality.HasPerk(PersonalityPerkData.Type.Interesting))
        {
            rewardAmount *= 2;
        }
        else if(GameDataManager.Instance.currentPatient.data.personality.HasPerk(PersonalityPerkData.Type.Uninspiring))
        {
            rewardAmount = 5;
            Debug.Log("Reward lowered because he is uninspiring");
        }

        return rewardAmount;
    }

    void OnError()
    {
		controls.interactable = false;
		MainUIHandler.Instance.ShakeScreen();

        // A 30% chance costs a personality point, otherwise a health point is lost; both stay
        // within 0 to 6.
        if(UnityEngine.Random.value < 0.3f)
        {
            GameDataManager.Instance.currentPatient.personalityPoints--;
            GameDataManager.Instance.currentPatient.personalityPoints = Mathf.Clamp(GameDataManager.Instance.currentPatient.personalityPoints, 0, 6);
        }
        else
        {
            GameDataManager.Instance.currentPatient.healthPoints--;
            GameDataManager.Instance.currentPatient.healthPoints = Mathf.Clamp(GameDataManager.Instance.currentPatient.healthPoints, 0, 6);
        }
        AudioHandler.Instance.mistake.Play();

		ResetControls();
        // Controls stay locked for 1.5 s after the reset.
        this.Invoke(() => controls.interactable = true, 1.5f);
    }

	void ResetControls()
    {
        slider.value = 0;
		middleKnob.TweenToZero();
		buttonToggle.value = 0;
		leftKnob.TweenToZero();
		leftFlip.value = 0;
		rigthFlip.value = 0;
        foreach (var n in needles)
        {
            n.Reset();
        }
    }

    public override void OnTreatmentEnded()
	{
		// Cleared because StopAllCoroutines below ends any running DoLevelCompletedFlow before it
		// resets this flag, which would otherwise keep Update blocked; a reward that flow had not
		// yet paid is not paid.
		winFlowInProgress = false;

		progressBar.material = null;
        progressBar.fillAmount = 0;
        progressText.text = "";
        NewTask();
		StopAllCoroutines();

    	var pat = GameDataManager.Instance.currentPatient;
    	// Only the patient matching theMutant fires an outcome event: failed if dead or out of
    	// personality points, success after at least one completed level, stopped otherwise, each
    	// with LeavePatient as its callback.
    	if(pat != null && pat.data == PatientManager.Instance.theMutant)
        {
            if(pat.alive == false || pat.personalityPoints == 0)
            {
                MainUIHandler.Instance.deviceSelector.ShowSparks();
                onDisruptorExperimentFailed.Activate(MainUIHandler.Instance.LeavePatient);
            }
            else if(GameDataManager.Instance.currentPatient.experimentationLevel > 0)
            {
                onDisruptorExperimentSucces.Activate(MainUIHandler.Instance.LeavePatient);
            }
            else
            {
                MainUIHandler.Instance.deviceSelector.ShowSparks();
                onDisruptorExperimentStopped.Activate(MainUIHandler.Instance.LeavePatient);
            }
        }
    }

    void OnDisable()
    {
        OnDeviceRemoved();
    }

    public override void OnDeviceRemoved()
    {
        // Hides the info screen and deactivates the device object; OnDisable calls this as well.
        infoScreen.SetActive(false);
        gameObject.SetActive(false);
    }
}
