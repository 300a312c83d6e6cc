/*
 * Runs a curve-matching minigame. Enabling the device plays an intro that slides in the foot and
 * fills the tube, then starts a loop: each task picks a target pair of curve values, feeds it to
 * the task material and animates blood in. Every frame, the two slider positions are mapped
 * through the valid-value arrays into the player's curve materials. Submit compares those mapped
 * values with the target, records success or failure, remembers the outcome and starts the next
 * task. Decouple reverses the intro visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeviceH_Blood : Device
{
	public void OnEnable()
	{
		this.slider1.value = 0f;
		this.slider2.value = 0f;
		this.bloodFlowInTube.gameObject.SetActive(true);
		this.bloodFlowInTube.Stop();
		this.bloodFlowOutTube.Stop();
		base.StartCoroutine(this.DoIntroFlow());
	}

	private IEnumerator DoIntroFlow()
	{
		this.infoScreen.gameObject.SetActive(true);
		this.bloodDrops.Map(delegate(Image b)
		{
			b.transform.SetLocalXPossition(80f);
		});
		this.taskBloodImage.transform.SetLocalXPossition(80f);
		// If Patient.Get() returns null or the skin color is null, the foot is tinted white.
		ColorData skinColor = Patient.Get()?.data.skinColor;
		this.foot.color = ((skinColor != null) ? ((Color)skinColor) : Color.white);
		// The tube fill waits until the foot tween finishes.
		yield return this.foot.TweenLocalPosition(new Vector3(264f, -140f, 0f), new Vector3(31f, -6f, 0f), 0.75f, 0.4f, true, this.footIn);
		yield return this.bloodTube.Tween(delegate(float p)
		{
			this.bloodTube.fillAmount = p;
		}, 0.2f);
		this.NextTask();
		yield break;
	}

	private void NextTask()
	{
		base.StartCoroutine(this.DoNextTaskFlow());
	}

	private IEnumerator DoNextTaskFlow()
	{
		// Controls were disabled by the submission flow; the next task re-enables them.
		this.controls.interactable = true;
		this.bloodFlowInTube.Resume();
		this.bloodAudio.Play(1f, 1f);
		yield return new WaitForSeconds(0.1f);
		this.GenerateTask();
		this.taskCurve.SetFloat("_Curve1", this.correctValue1);
		this.taskCurve.SetFloat("_Curve2", this.correctValue2);
		// Amplitude starts at 0 and is tweened to 1 below, so the target curve grows in after
		// being set.
		this.taskCurve.SetFloat("_Amplitude", 0f);
		foreach (Image image in this.bloodDrops)
		{
			// Integer Random.Range excludes the upper bound, so drops scale from 1 to 4.
			int dropScale = UnityEngine.Random.Range(1, 5);
			image.rectTransform.localScale = new Vector3(dropScale, dropScale, 1f);
			image.TweenLocalPosition(new Vector3(80f, 0f, 0f), new Vector3(UnityEngine.Random.Range(20, 50) * (MathUtils.CoinFlip() ? 1 : -1), UnityEngine.Random.Range(10, -15), 0f), 2f, 0f, true, this.bloodIn);
		}
		this.taskBloodImage.TweenLocalPosition(new Vector3(80f, 0f, 0f), Vector3.zero, 1.65f, 0f, true, this.bloodIn);
		this.Tween(delegate(float p)
		{
			this.taskCurve.SetFloat("_Amplitude", p);
		}, 1.65f, 1f, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		this.Tween(delegate(float p)
		{
			// Distortion falls from 41 at p = 0 to 1 at p = 1.
			this.taskCurve.SetFloat("_DistortionAmount", 40f * (1f - p) + 1f);
		}, 2.35f, 0f, this.bloodIn);
		yield return null;
	}

	private void GenerateTask()
	{
		// Difficulty follows the correct-use count: the first five tasks are fixed or narrowly
		// random, and after that the task is easy or fully random.
		int correctUses = this.NumberOfCorrectUses();
		if (correctUses == 0)
		{
			// Indices start at 2, so the first two curve-1 values are skipped.
			this.correctValue1 = this.validValuesForCurve1[UnityEngine.Random.Range(2, this.validValuesForCurve1.Length)];
			this.correctValue2 = 0;
		}
		else if (correctUses == 1)
		{
			this.correctValue1 = 0;
			this.correctValue2 = 0;
		}
		else if (correctUses == 2)
		{
			this.correctValue1 = 0;
			this.correctValue2 = 8;
		}
		else if (correctUses == 3)
		{
			// The exclusive upper bound gives indices 1 through Length - 3, skipping the first and
			// last two curve-2 values.
			int curve2Value = this.validValuesForCurve2[UnityEngine.Random.Range(1, this.validValuesForCurve2.Length - 2)];
			this.correctValue1 = 2;
			this.correctValue2 = curve2Value;
		}
		else if (correctUses == 4)
		{
			if (MathUtils.CoinFlip())
			{
				this.correctValue1 = 3;
				this.correctValue2 = 6;
			}
			else
			{
				this.correctValue1 = 4;
				this.correctValue2 = 8;
			}
		}
		else
		{
			int uses = this.NumberOfUses();
			// Easy tasks are given for even use counts up to 8, right after a failure, or when
			// uses exceed 1.5 times the correct uses, e.g. 12 uses with 7 correct is 12 > 10.5.
			if ((uses % 2 == 0 && uses <= 8) || this.lastUseWasFail || uses > correctUses * 1.5f)
			{
				// Every curve-1 value paired with curve 2 at 0, plus six fixed combined pairs.
				List<(int, int)> easyTasks = new List<(int, int)>();
				this.validValuesForCurve1.Map(delegate(int curve1Value)
				{
					easyTasks.Add((curve1Value, 0));
				});
				easyTasks.Add((0, 8));
				easyTasks.Add((2, 6));
				easyTasks.Add((2, 8));
				easyTasks.Add((5, 10));
				easyTasks.Add((4, 8));
				easyTasks.Add((3, 6));
				(int, int) easyTask = easyTasks.RandomElement();
				this.correctValue1 = easyTask.Item1;
				this.correctValue2 = easyTask.Item2;
			}
			else
			{
				List<(int, int)> excludedPairs = new List<(int, int)>
				{
					(5, 6),
					(5, 8),
					(4, 6),
					(3, 10)
				};
				// Late days, or high money with more than 15 correct uses, shrink the exclusion
				// list so (5, 8) and (3, 10) can appear.
				if (GameDataManager.Instance.GetCurrentDay() > 15 || (GameDataManager.Instance.GetCurrentMoney() > 25 && this.NumberOfCorrectUses() > 15))
				{
					excludedPairs = new List<(int, int)>
					{
						(5, 6),
						(4, 6)
					};
				}
				// Rerolls until the pair is not excluded; this ends only if the arrays hold at
				// least one allowed pair.
				do
				{
					this.correctValue1 = this.validValuesForCurve1.RandomElement();
					this.correctValue2 = this.validValuesForCurve2.RandomElement();
				}
				while (excludedPairs.Contains((this.correctValue1, this.correctValue2)));
			}
		}
		Debug.Log("correctValue1: " + this.correctValue1);
		Debug.Log("correctValue2: " + this.correctValue2);
	}

	public override void OnDeviceRemoved()
	{
		this.infoScreen.SetActive(false);
		base.gameObject.SetActive(false);
	}

	public override void OnTreatmentEnded()
	{
		// Stops the intro, task and submission coroutines running on this component.
		base.StopAllCoroutines();
	}

	private void Update()
	{
		// Slider values are rounded to array indices, so each slider's range must stay within its
		// array's bounds.
		int curve1Value = this.validValuesForCurve1[Mathf.RoundToInt(this.slider1.value)];
		int curve2Value = this.validValuesForCurve2[Mathf.RoundToInt(this.slider2.value)];
		this.curve1.SetFloat("_Curve1", curve1Value);
		this.curve2.SetFloat("_Curve2", curve2Value);
		this.curveCombined.SetFloat("_Curve1", curve1Value);
		this.curveCombined.SetFloat("_Curve2", curve2Value);
	}

	public void Submit()
	{
		base.StartCoroutine(this.DoSubmissionFlow());
	}

	private IEnumerator DoSubmissionFlow()
	{
		// Marks the flow as running; AddSuccesStats or AddFailStats clears the flag again.
		this.OnExecutionFlowStarted();
		this.controls.interactable = false;
		this.bloodFlowOutTube.Resume();
		this.bloodAudio.Play(1f, 1f);
		foreach (Image image in this.bloodDrops)
		{
			// Drops move right to x * 1.5 + 140, e.g. x = 30 ends at 185.
			image.TweenLocalPosition(image.transform.localPosition, new Vector3(image.transform.localPosition.x * 1.5f + 140f, image.transform.localPosition.y, 0f), 1f, 0f, true, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		}
		this.taskBloodImage.TweenLocalPosition(this.taskBloodImage.transform.localPosition, new Vector3(this.taskBloodImage.transform.localPosition.x + 140f, 0f, 0f), 1f, 0f, true, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		yield return new WaitForSeconds(0.5f);
		// Mapped values are compared, not raw slider positions; controls are non-interactable by
		// now, so the sliders cannot move during the wait.
		bool answerCorrect = this.validValuesForCurve1[Mathf.RoundToInt(this.slider1.value)] == this.correctValue1 && this.validValuesForCurve2[Mathf.RoundToInt(this.slider2.value)] == this.correctValue2;
		if (answerCorrect)
		{
			AudioHandler.Instance.completed.Play(1f, 1f);
			yield return new WaitForSeconds(0.5f);
			this.AddSuccesStats();
			yield return new WaitForSeconds(2f);
		}
		else
		{
			yield return new WaitForSeconds(0.5f);
			this.AddFailStats();
			yield return new WaitForSeconds(1f);
		}
		// Read by the next GenerateTask to choose an easy task after a failure.
		this.lastUseWasFail = !answerCorrect;
		// Each submission chains into the next task, so the loop runs until OnTreatmentEnded stops
		// the coroutines.
		this.NextTask();
		yield break;
	}

	public override void Decouple()
	{
		base.Decouple();
		// Resets both flow animations to frame 0; OnEnable reactivates the in-tube animation.
		this.bloodFlowInTube.gameObject.SetActive(false);
		this.bloodFlowInTube.SetCurrentFrame(0);
		this.bloodFlowInTube.Stop();
		this.bloodFlowOutTube.SetCurrentFrame(0);
		this.bloodFlowOutTube.Stop();
		this.foot.StopAllCoroutines();
		this.foot.TweenLocalPosition(this.foot.transform.localPosition, new Vector3(264f, -140f, 0f), 0.25f, 0f, true, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		// Captured once so the tube drains linearly from its current level, e.g. 0.8 becomes 0.4
		// halfway.
		float currentBloodTubeFill = this.bloodTube.fillAmount;
		this.bloodTube.Tween(delegate(float p)
		{
			this.bloodTube.fillAmount = currentBloodTubeFill * (1f - p);
		}, 0.25f);
	}

	public Image foot;

	public AnimationCurve footIn;

	public Image bloodTube;

	public CustomTimedSpriteAnimation bloodFlowInTube;

	public CustomTimedSpriteAnimation bloodFlowOutTube;

	public AudioInfo bloodAudio;

	/// <summary>
	/// Slider index to curve value; read by Update, GenerateTask and the answer check.
	/// </summary>
	public int[] validValuesForCurve1;

	public int[] validValuesForCurve2;

	public Slider slider1;

	public Slider slider2;

	public Material taskCurve;

	public Material curve1;

	public Material curve2;

	public Material curveCombined;

	public Image taskBloodImage;

	public AnimationCurve bloodIn;

	public AnimationCurve bloodOut;

	public Image[] bloodDrops;

	public int correctValue1;

	public int correctValue2;

	private bool lastUseWasFail;
}
