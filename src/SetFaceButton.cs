/*
 * Asks the player to press one of three face buttons chosen at random; the right one completes the
 * subtask and any other fails it.
 */
using System;
using UnityEngine;

[Serializable]
public class SetFaceButton : LightDeviceTask
{
	public override void SetUp()
	{
		this.targetIndex = UnityEngine.Random.Range(0, 3);
	}

	public void OnControlsChanged(int buttonIndex)
	{
		if (buttonIndex == this.targetIndex)
		{
			this.device.OnSubTaskCompleted();
			return;
		}
		this.device.HandleFail();
	}

	public override string GetTranslatedTaskText()
	{
		// The list holds six texts: indices 0 to 2 when the target button is off and 3 to 5 when
		// it is on, e.g. target 1 while on uses 4.
		return this.taskTexts[this.targetIndex + (this.device.faceButtons[this.targetIndex].IsOn ? 3 : 0)].Translation();
	}

	public TextDataList taskTexts;

	private int targetIndex;
}
