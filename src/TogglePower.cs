/*
 * Asks the player to flip the power switch a target number of times. SetUp picks the count, and
 * each change increments a counter and shows "(current / target)". The subtask completes when the
 * counter equals the target.
 */
using System;
using UnityEngine;

[Serializable]
public class TogglePower : LightDeviceTask
{
	public override void SetUp()
	{
		this.currentFlipAmount = 0;
		// Half of the tasks need only a single flip.
		if (MathUtils.CoinFlip())
		{
			this.targetFlipAmount = 1;
			return;
		}
		if (this.device.ShouldForceTurnOndDeviceSubtask())
		{
			if (this.device.NumberOfCorrectUses() == 0 && this.device.powerSwitch.value == 0f)
			{
				this.targetFlipAmount = 1;
				return;
			}
			// 3, 5, 7 or 9 flips, plus one if the switch is on, so the count always leaves the
			// switch on, e.g. on with a roll of 2 gives 6.
			this.targetFlipAmount = UnityEngine.Random.Range(1, 5) * 2 + 1 + Mathf.RoundToInt(this.device.powerSwitch.value);
			return;
		}
		// The upper bound grows by one per five correct uses and per five money.
		this.targetFlipAmount = UnityEngine.Random.Range(1, 10 + this.device.NumberOfCorrectUses() / 5 + GameDataManager.Instance.GetCurrentMoney() / 5);
	}

	public void OnControlsChanged()
	{
		this.currentFlipAmount++;
		this.device.taskTextDisplay.text = this.GetTranslatedTaskText() + "(" + this.currentFlipAmount + " / " + this.targetFlipAmount + ")";
		if (this.targetFlipAmount == this.currentFlipAmount)
		{
			this.device.OnSubTaskCompleted();
		}
	}

	public override string GetTranslatedTaskText()
	{
		if (this.targetFlipAmount == 1)
		{
			if (this.device.powerSwitch.value != 0f)
			{
				return this.toggleOff.Translation();
			}
			return this.toggleOn.Translation();
		}
		else
		{
			return this.toggleXTimes.Translation().ReplaceXParameter(this.targetFlipAmount.ToString()) + "\n";
		}
	}

	public TextData toggleOn;

	public TextData toggleOff;

	public TextData toggleXTimes;

	private int targetFlipAmount;

	private int currentFlipAmount;
}
