/*
 * Mounts a light head and, once mounting finishes, runs DoRun, which reads the light device's
 * rhythm knob, frequency slider, type buttons, face buttons and power switch to blink the face
 * lights in the selected colour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LightDeviceMount : MultipartMount
{
	public Image[] faceLights;
	public DeviceG_Light lightDevice;
	public ColorData[] colors;

	public override void MountToPatient(float duration = 1, System.Action onComplete = null)
	{
		// Run is added to the completion callback, so blinking starts only after mounting
		// finishes.
		onComplete += Run;
		base.MountToPatient(duration, onComplete);
		faceLights.Map(l => l.enabled = false);
	}

	public override void DismountFromPatient()
	{
		base.DismountFromPatient();
		faceLights.Map(l => l.enabled = false);
	}

	void Run()
	{
		Debug.Log("RUN");
		StartCoroutine(DoRun());
	}


	System.Collections.IEnumerator DoRun()
	{
		while(true)
		{
			// Step 0 means a steady light, refreshed every frame.
			if(lightDevice.rythmKnob.currentStep == 0)
			{
				SetFaceLightsColor();
				SetFaceLightsOn();
				yield return null;
			}
			else
			{
				for (int i = 0; i < lightDevice.rythmKnob.currentStep; i++) 
				{
					// A higher frequency blinks faster: slider value 6 gives 0.5 / √16 = 0.125 s
					// on and off, then a 0.375 s pause after the burst.
					var blinkWait = new WaitForSeconds(0.5f / Mathf.Sqrt(lightDevice.frequencySlider.value + 10));
					SetFaceLightsColor();
					SetFaceLightsOn();
					yield return blinkWait;
					SetFaceLightsOn(false);
					yield return blinkWait;
				}
				yield return new WaitForSeconds(1.5f / Mathf.Sqrt(lightDevice.frequencySlider.value + 10));
			}
		}
	}

	void SetFaceLightsColor()
	{
		var currentColor = GetCorrectColor();
		faceLights.Map(l => l.color = currentColor);
	}

	void SetFaceLightsOn(bool allowOn = true)
	{
		for (int i = 0; i < lightDevice.faceButtons.Count; i++)
		{
			// A light turns on only if its matching face button is on and the power switch rounds
			// to 1.
			faceLights[i].enabled = allowOn && lightDevice.faceButtons[i].IsOn && Mathf.RoundToInt(lightDevice.powerSwitch.value) == 1;
		}		
	}

	ColorData GetCorrectColor()
	{
		int index = 0;
		for (int i = 0; i < lightDevice.typeButtons.Length; i++)
		{
			// The type buttons form a binary index: buttons 0 and 2 on give 1 + 4 = 5, so colors
			// needs an entry for every combination, 2^n for n buttons.
			index += lightDevice.typeButtons[i].IsOn ? Mathf.RoundToInt(Mathf.Pow(2, i)) : 0;
		}

		return colors[index];
	} 
}
