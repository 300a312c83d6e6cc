/*
 * A light-device subtask that asks for the three type buttons to match a random on/off pattern.
 * The pattern differs from the current one and has at least one button on. SetUp records the
 * start, the target and which buttons must flip. OnControlsChanged completes the subtask when the
 * buttons match and fails it when a button that needs no change is toggled. The task text shows a
 * symbol chosen from the target pattern.
 */
using System;
using UnityEngine;

[Serializable]
public class LightDeviceTaskSetType : LightDeviceTaskWithSingleText
{
	public override void SetUp()
	{
		this.startValue = this.CurrentLightType();
		// Rerolls until the target differs from the start and is not all off; termination is
		// random but likely.
		while (true)
		{

			this.target = (MathUtils.CoinFlip(), MathUtils.CoinFlip(), MathUtils.CoinFlip());
			if (this.target != this.startValue)
			{
				if (this.target.Item1 || this.target.Item2 || this.target.Item3)
				{
					break;
				}
			}
		}		
		Debug.Log("target: " + this.target);
		// E.g. start (on, off, off) and target (off, on, off) give (true, true, false).
		this.typesToBechanged = (
			this.target.Item1 != this.startValue.Item1,
			this.target.Item2 != this.startValue.Item2,
			this.target.Item3 != this.startValue.Item3);
	}

	public void OnControlsChanged((bool, bool, bool) changed)
	{
		bool firstChanged = changed.Item1;
		bool secondChanged = changed.Item2;
		bool thirdChanged = changed.Item3;
		// The match check runs first, so the toggle that reaches the target always completes the
		// subtask.
		if (this.CurrentLightType() == this.target)
		{
			this.device.OnSubTaskCompleted();
			return;
		}
		// Toggling a required button twice does not fail; only touching a button outside the
		// needed set does, e.g. the second button when only the first must change.
		if ((firstChanged && !this.typesToBechanged.Item1) || (secondChanged && !this.typesToBechanged.Item2) || (thirdChanged && !this.typesToBechanged.Item3))
		{
			this.device.HandleFail();
		}
	}

	public override string GetTranslatedTaskText()
	{
		return this.taskText.text.Translation().ReplaceXParameter(this.GetSymbol().ToString());
	}

	/// <summary>
	/// Each of the seven non-empty patterns has its own symbol; the final return covers all-off,
	/// which SetUp never produces.
	/// </summary>
	private char GetSymbol()
	{
		if (this.target.Item1 && !this.target.Item2 && !this.target.Item3)
		{
			return '˥';
		}
		if (!this.target.Item1 && this.target.Item2 && !this.target.Item3)
		{
			return '˦';
		}
		if (!this.target.Item1 && !this.target.Item2 && this.target.Item3)
		{
			return '˧';
		}
		if (this.target.Item1 && this.target.Item2 && !this.target.Item3)
		{
			return '˨';
		}
		if (this.target.Item1 && !this.target.Item2 && this.target.Item3)
		{
			return '˩';
		}
		if (!this.target.Item1 && this.target.Item2 && this.target.Item3)
		{
			return '˪';
		}
		if (this.target.Item1 && this.target.Item2 && this.target.Item3)
		{
			return '˫';
		}
		return '˫';
	}

	private (bool, bool, bool) CurrentLightType()
	{
		return (this.device.typeButtons[0].IsOn, this.device.typeButtons[1].IsOn, this.device.typeButtons[2].IsOn);
	}

	private (bool, bool, bool) target;

	private (bool, bool, bool) startValue;

	private (bool, bool, bool) typesToBechanged;
}
