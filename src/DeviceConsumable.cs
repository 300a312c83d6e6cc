/*
 * Device that is used up as soon as it is shown. Each time it is enabled, a short coroutine counts
 * one more drug given for the patient and records success stats. It then takes one unit from the
 * stored quantity, puts the device selector's current device on cooldown and removes the device.
 * Removal only hides the info screen and controls; ending a treatment does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeviceConsumable : Device
{
    public override void OnDeviceRemoved()
    {
        infoScreen.SetActive(false);
        controls.gameObject.SetActive(false);
    }

    public override void OnTreatmentEnded()
    {

    }

    private void OnEnable()
    {
        StartCoroutine(DoConsumeFlow());
    }

    IEnumerator DoConsumeFlow()
    {
        // The 0.1 s wait delays the consume steps until shortly after the device becomes enabled.
        yield return new WaitForSeconds(0.1f);

        Patient.Get().numberOfDrugsGivenThisTreatment++;

        AddSuccesStats();

        GameDataManager.Instance.GetDevice(data).quantity.value--;

        // The cooldown is one less than the personality setting when that is set, else one less
        // than the health setting, else 2; for example a personality setting of 4 gives 3.
        if (data.setsPersonalityOnCooldown)
        {
            MainUIHandler.Instance.deviceSelector.SetCurrentDeviceOnCooldown(data.setsPersonalityOnCooldown - 1);
        }
        else if (data.setsHealthOnCooldown)
        {
            MainUIHandler.Instance.deviceSelector.SetCurrentDeviceOnCooldown(data.setsHealthOnCooldown - 1);
        }
        else
        {
            MainUIHandler.Instance.deviceSelector.SetCurrentDeviceOnCooldown(2f);
        }

        MainUIHandler.Instance.deviceSelector.RemoveDevice();
    }
}
