/*
 * Saves and loads game progress as JSON files in one folder under persistentDataPath. A cached
 * MasterSave, stored as plain JSON, holds the chosen profile, settings and the latest day of each
 * profile slot. Each day's GameState gets its own slot-and-day file, XOR-encoded. Saving swaps
 * patient and device asset references for identifiers and restores them after the write. Loading
 * relinks them against GameDataManager's catalogs and appends catalog devices the save lacks.
 * SaveState and a successful LoadState also rewrite the master file, and I/O failures quit the
 * application.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;

public static class PersistentDataManager {
    /// <summary>
    /// Settings plus one day counter per profile slot, three by default, selected by chosenProfile.
    /// </summary>
    [Serializable]
    public class MasterSave
    {
        [SerializeField]
        List<int> daySlots;
        public int chosenProfile;
        [HideInInspector]
        public int audioVolumeSlider;
        [HideInInspector]
        public int musicVolumeSlider;
        [HideInInspector]
        public string language;
        public int GetCurrentDayProgress()
        {
            // Throws ArgumentOutOfRangeException when chosenProfile is outside daySlots, e.g. 3
            // with the default three slots.
            return daySlots[chosenProfile];
        } 

        public int GetDayProgress(int saveSlot)
        {
            return daySlots[saveSlot];
        } 

        public void SetDayProgress(int slot, int day)
        {
            daySlots[slot] = day;
        }

        public MasterSave()
        {
            // Each slot starts at day 1.
            daySlots = new List<int>() { 1, 1, 1 };
            audioVolumeSlider = 10;
            musicVolumeSlider = 5;
        }
    }
    public static readonly string baseSavePath = Path.Combine(Application.persistentDataPath, "demo_saves_v30");
    /// <summary>
    /// Filled lazily by GetMasterSave; all master reads and writes go through this one cached
    /// instance.
    /// </summary>
    [SerializeField]
    static MasterSave masterSave;
    

    public static string GetMasterPath()
    {
        return Path.Combine(baseSavePath, "master.save");
    }
    
    
    public static string GetSavePath(int slot, int day)
    {
        // Slot 2, day 7 maps to s2d7.save inside the save folder.
        return Path.Combine(baseSavePath, "s" + slot + "d" + day + ".save");
    }
    
    public static void SaveState(GameState state)
    {
        Debug.Log("SAVE GAME");
        // The "g" format gives the short date and time in the current culture.
        state.timeStamp = System.DateTime.Now.ToString("g");
        int day = state.currentDay;

        // CreateDirectory does nothing if the folder exists, so the first save creates it.
        Directory.CreateDirectory(baseSavePath);
        int saveSlot = GetMasterSave().chosenProfile;
        // The master file records this day for the profile before the state file is written.
        SaveMasterProgress(saveSlot, state.currentDay);
        foreach (var patientStats in state.patientStats)
        {
            // Keeps the stored identifier when data is already null, then clears data so only the
            // identifier is written.
            patientStats.uniqueIdentifier = patientStats.data?.uniqueIdentifier ?? patientStats.uniqueIdentifier;
            patientStats.data = null;
        }
        foreach (var device in state.devices)
        {
            device.uniqueIdentifier = device.data?.uniqueIdentifier ?? device.uniqueIdentifier;
            device.data = null;
        }
        WriteObjectToFile(GetSavePath(saveSlot, day), state);

        // Relinks after writing so the live state is usable again. An identifier with no catalog
        // match leaves data null.
        foreach (var patient in state.patientStats)
        {
            patient.data = GameDataManager.Instance.allPatients.Find(p => p.uniqueIdentifier == patient.uniqueIdentifier);
        }
        foreach (var device in state.devices)
        {
            device.data = GameDataManager.Instance.allDevices.Find(d=> d.uniqueIdentifier == device.uniqueIdentifier);
        }
    }

    internal static void DeleteProfile(int profileSaveSlot)
    {
        int currentDay = GetMasterSave().GetDayProgress(profileSaveSlot);
        // Deletes days 0 through the profile's recorded day; File.Delete raises no error for a
        // file that does not exist.
        for (int i = 0; i <= currentDay; i++)
        {
            File.Delete(GetSavePath(profileSaveSlot, i));
        }
    }

    static void WriteObjectToFile(string path, object data, bool encrypt = true)
    {
        try
        {
            // Pretty-prints only the unencoded form. An empty result counts as failure, and any
            // exception logs and quits the application instead of returning.
            var serializedObject = JsonUtility.ToJson(data, !encrypt);
            if (string.IsNullOrEmpty(serializedObject)) throw new NullReferenceException();
            File.WriteAllText(path, encrypt ? EncryptDecrypt(serializedObject) : serializedObject);
        }
        catch (Exception e)
        {
            Debug.Log("ERROR: Could not write save data to file!");
            Application.Quit();
        }
    }
    
    public static GameState LoadState(int day)
    {
        Debug.Log("LOAD GAME!");
        int saveSlot = GetMasterSave().chosenProfile;
        // Walks back from the requested day to the newest readable file, never reading day 1.
        // Asking for day 5 with d5 missing and d4 present loads day 4. Finding nothing returns
        // GameDataManager's current state after its Onloaded.
        while (day > 1)
        {
            if (File.Exists(GetSavePath(saveSlot, day)))
            {
                var state = GetState(saveSlot, day);

                // Handle null data exception
                if (state == null)
                {
                    // A file that exists but reads as null (empty or unparseable) is skipped like
                    // a missing one.
                    day--;
                    continue;
                }
                else
                {
                    // Installed as the live state before relinking, so GameDataManager holds the
                    // loaded state from here on.
                    GameDataManager.Instance.state = state;
                }
                foreach (var patient in state.patientStats)
                {
                    patient.data = GameDataManager.Instance.allPatients.Find(p => p.uniqueIdentifier == patient.uniqueIdentifier);
                }
                foreach (var device in state.devices)
                {
                    device.data = GameDataManager.Instance.allDevices.Find(d => d.uniqueIdentifier == device.uniqueIdentifier);
                }
                // Adding new devices
                foreach (var deviceData in GameDataManager.Instance.allDevices)
                {
                    // Catalog devices missing from the save are added as new DeviceInfo entries,
                    // except Experiment and Mindscan types. This must follow relinking, since the
                    // presence check compares data references.
                    bool isValidDevice = deviceData.type != DeviceData.DeviceType.Experiment && deviceData.type != DeviceData.DeviceType.Mindscan;
                    bool alreadyHasDevice = state.devices.Exists(d=> d.data == deviceData);
                    if (isValidDevice && !alreadyHasDevice)
                    {
                        var devInfo = new DeviceInfo(deviceData);
                        state.devices.Add(devInfo);
                        Debug.Log("ADDED NEW DEVICE: " + deviceData.title);
                    }
                }

                // Call load event on data 
                state.eventInfoHandler.Onloaded();
                // Sets the profile's master day to the day actually loaded, so a fallback from 5
                // to 4 records 4.
                SaveMasterProgress(saveSlot, state.currentDay);

                return state;
            }
            else
            {
                day--;
            }
        }
        GameDataManager.Instance.state.eventInfoHandler.Onloaded();

        return GameDataManager.Instance.state;
    }

    public static GameState GetState(int saveSlot, int day)
    {
        return ReadObjectFromFile<GameState>(GetSavePath(saveSlot, day));
    }

    public static GameState GetStateOfCurrentProfile(int day)
    {
        return ReadObjectFromFile<GameState>(GetSavePath(GetMasterSave().chosenProfile, day));
    }

    public static GameState GetLatestState(int saveSlot)
    {
        // Reads the day the master save records for that slot, or returns null if that file is
        // missing.
        return GetState(saveSlot, GetMasterSave().GetDayProgress(saveSlot));
    }

    public static List<GameState> GetEntireHistory()
    {
        var history = new List<GameState>();
        // One entry per day from 1 to the current day; a day without a readable file adds null
        // rather than being skipped.
        for (int i = 1; i <= GameDataManager.Instance.GetCurrentDay(); i++)
        {
            history.Add(GetStateOfCurrentProfile(i));
        }
        return history;
    }

    public static void SaveMaster()
    {
        // Ensures masterSave is loaded or created before it is written.
        GetMasterSave();
        // Master file is not in encrypted for developemnt purpose ( allows us to set this manually)
        WriteObjectToFile(GetMasterPath(), masterSave,false);
    }

    static void SaveMasterProgress(int slot, int day)
    {
        GetMasterSave();
        masterSave.SetDayProgress(slot, day);
        SaveMaster();
    }
    
    public static MasterSave GetMasterSave()
    {
        // After the first call the cached instance is returned, so later edits to the file are not
        // re-read.
        if (masterSave != null)
            return masterSave;
        if (File.Exists(GetMasterPath()))
        {
            masterSave = ReadObjectFromFile<MasterSave>(GetMasterPath());
            if (masterSave == null) {
                Debug.LogError("ERROR: Could not parse master save. Trying to repair");
                HandleMasterSaveParsingError();
            }
        }else{
            // A missing file gives defaults in memory only; nothing is written until SaveMaster
            // runs.
            masterSave = new MasterSave();
        }
        return masterSave;
    }

    static void HandleMasterSaveParsingError()
    {
        // Replaces an unparseable master with defaults, sets all three slots to day 50 and writes
        // it back at once.
        masterSave = new MasterSave();
        masterSave.SetDayProgress(0, 50);
        masterSave.SetDayProgress(1, 50);
        masterSave.SetDayProgress(2, 50);
        SaveMaster();
    }

    static T ReadObjectFromFile<T>(string path) where T : class
    {
        //exist?
        try
        {
            // A missing file returns null without logging. Only exceptions outside the parse
            // attempts reach the outer catch, which quits.
            if (!File.Exists(path))
            {
                return default(T);
            }

            //read file and deserialize
            using (var reader = new StreamReader(path))
            {
                 string json = reader.ReadToEnd();
                // Decodes first. If parsing the decoded text throws, the raw text is parsed
                // instead, which is how the plain master file is read back. Null is returned if
                // both fail.
                string data = EncryptDecrypt(json);

                // XOR keeps the length, so this is empty only when the file is.
                if (string.IsNullOrEmpty(data))
                    return default(T);

                T retVal;
                try
                {
                    retVal = JsonUtility.FromJson<T>(data);
                }catch(Exception e){
                    try
                    {
                        retVal = JsonUtility.FromJson<T>(json);
                    }
                    catch (Exception)
                    {
                        return default(T);
                    }
                }
                return retVal;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("ERROR: Could not read from file!");
            Application.Quit();
            return default(T);
        }
    }

    /// <summary>
    /// XORs each character with a repeating key, chosen by index modulo key length. The length is
    /// kept, and applying it twice restores the input, so one method both encodes and decodes.
    /// </summary>
    static string EncryptDecrypt(string input)
    {
        var secretKey = new char[]{ 'K', 'E', 'Y', 'X'};
        var endData = new char[input.Length];

        for (int i = 0; i < input.Length; i++)
        {
            endData[i] = (char)(input[i] ^ secretKey[i % (secretKey.Length)]);
        }
        return new string(endData);
    }
}
