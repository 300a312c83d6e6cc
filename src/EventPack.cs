/*
 * Groups story events behind one shared list of requirements and gives each event a minimum day;
 * EventHandler checks both gates before an event becomes a candidate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class EventPack : ScriptableObject
{
    public List<Requirement> requirements;

    public List<EventInfo> eventsInfo;

    /// <summary>
    /// Stops at the first failing requirement; an empty list counts as met.
    /// </summary>
    public bool AreRequirementsMet()
    {
        bool allOk = true;
        foreach (Requirement requirement in requirements)
        {
            bool met = requirement.Evaluate();
            if (!met)
            {
                allOk = false;
                break;
            }
        }

        return allOk;
    }

    [Serializable]
    public class EventInfo
    {
        public EventData eventData;
        public int minimalDay;

        public EventInfo(EventData eventData)
        {
            this.eventData = eventData;
        }

        public EventInfo()
        {
        }

        /// <summary>
        /// Example: minimalDay 3 passes from day 3 on, and the default 0 passes from day 0.
        /// </summary>
        public bool IsMinimalDayRequirementMet()
        {
            return minimalDay <= GameDataManager.Instance.GetCurrentDay();
        }
    }
}
