/*
 * Holds one run's saved progress, such as act, day, money, moral scores, tags, devices and patient
 * records, as Unity-serializable fields. EventInfoHandler records the day each uniquely identified
 * event was last seen, in a serialized list mirrored by a dictionary for lookups. The dictionary
 * is not serialized and starts null, so Onloaded must run after loading and before any call except
 * IsAnyEventsSeen.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class GameState
{
    public int currentAct = -1;
    public string timeStamp;
    public int storyPath;

    public bool HasTag(EventData.Tag tag)
    {
        // Tags are kept as int enum values, so lookups cast the tag first.
        return tags.Contains((int)tag);
    }
    public List<int> tags = new List<int>();
    public List<string> questLocations = new List<string>();
    public int goodness;
    public int evilness;

    public bool lastPatientWasTreatedWell = true;

    public int money;
    public int researchPoints;

    public int dayOfLastEasyPatient;

    public int maintenanceCost = 5;
    public int treatmentReward = 10;
    public int declareSaneReward = 3;

    public int difficulty;

    public int currentDay = 1;
    public EventInfoHandler eventInfoHandler = new EventInfoHandler();

    public List<DeviceInfo> devices;
    public List<PatientStats> patientStats;

    [Serializable]
    public class EventInfoHandler
    {
        [Serializable]
        public class EventInfo
        {
            public string eventID;
            public int day;
        }

        [SerializeField]
        private List<EventInfo> seenEvents = new List<EventInfo>();

        /// <summary>
        /// Rebuilt from seenEvents by Onloaded and updated alongside the list afterwards.
        /// </summary>
        private Dictionary<string, int> eventDayLookup;

        public void Onloaded()
        {
            eventDayLookup = new Dictionary<string, int>();

            foreach (var s in seenEvents)
            {
                // Duplicate event IDs in the loaded list make Add throw.
                eventDayLookup.Add(s.eventID, s.day);
            }
        }

        public void MarkEventAsSeen(EventData eventData)
        {
            // Events lacking an identifier are never recorded.
            if (string.IsNullOrEmpty(eventData.uniqueIdentifier))
                return;

            // A repeat sighting overwrites the stored day in both the list and the lookup.
            if (IsEventSeen(eventData))
            {
                //already seen event -> mark the current day
                seenEvents.Find(e => e.eventID == eventData.uniqueIdentifier).day = GameDataManager.Instance.GetCurrentDay();
                eventDayLookup[eventData.uniqueIdentifier] = GameDataManager.Instance.GetCurrentDay();
            }
            else
            { 
                //event first seen
                var eventInfo = new EventInfo
                {
                    eventID = eventData.uniqueIdentifier,
                    day = GameDataManager.Instance.GetCurrentDay()
                };
                seenEvents.Add(eventInfo);
                eventDayLookup.Add(eventInfo.eventID, eventInfo.day);
            }
        }

        public bool IsEventSeen(EventData eventData)
        {
            if (string.IsNullOrEmpty(eventData.uniqueIdentifier))
                return false;

            return eventDayLookup.ContainsKey(eventData.uniqueIdentifier);
        }

        public int DaysSinceEventSeen(EventData eventData)
        {
            // Throws for unseen events; seen on day 3 with current day 7 gives 4.
            return GameDataManager.Instance.GetCurrentDay() - eventDayLookup[eventData.uniqueIdentifier];
        }

        public int DayOfEvent(EventData eventData)
        {
            return eventDayLookup[eventData.uniqueIdentifier];
        }

        public bool IsEventSeen(EventData eventData, out int day)
        {
            // Null becomes empty because a null key would make TryGetValue throw.
            return eventDayLookup.TryGetValue(eventData.uniqueIdentifier ?? "", out day);
        }

        public bool IsAnyEventsSeen()
        {
            return seenEvents.Count != 0;
        }
    }

    /// <summary>
    /// Hidden from the Inspector yet still serialized as a public field.
    /// </summary>
    [HideInInspector]
    public string currentLocationID;

}
