/*
 * Base types for the light device's subtasks: each one prepares its goal in SetUp and supplies the
 * translated instruction text; the second type adds a single text asset for that instruction.
 */
using System;
using UnityEngine;

[System.Serializable]
public abstract class LightDeviceTask
{
    public DeviceG_Light device;

    public abstract void SetUp();
    public abstract string GetTranslatedTaskText();
}


[System.Serializable]
public abstract class LightDeviceTaskWithSingleText : LightDeviceTask
{
    public TextData taskText;
}
