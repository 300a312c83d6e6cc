/*
 * Serializable per-device record of unlock and equip state, slot, optional quantity, and success
 * and fail counts; NumberOfUses is their sum.
 */
using System;
using UnityEngine;

[Serializable]
public class DeviceInfo : SavableStats {
    public DeviceData data;
    public bool       unlocked;
    public bool       equipped;
    public int        slot;
    public OptionalInt quantity;

    public int numberOfSuccesses;
    [HideInInspector]
    public int numberOfFails;

    public DeviceInfo() { }

    public DeviceInfo(DeviceData data) {
        this.data = data;
        quantity = new OptionalInt();
        // Quantity is marked as set only for Consumable devices.
        quantity.isSet = data.type == DeviceData.DeviceType.Consumable;
    }

    public int NumberOfUses { get { return numberOfSuccesses + numberOfFails; } }
}
