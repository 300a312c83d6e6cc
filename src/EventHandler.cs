/*
 * Chooses game events and runs them. Story candidates come from the serialized event packs, gated
 * by each pack's requirements and each entry's minimal day. Patient candidates are each patient's
 * special events, which are left out on a wall day. The array overload of FindBestEvent filters
 * the candidates and keeps the highest priority, and DoActivateEvent runs the chosen event as a
 * coroutine that ends when its completion callback fires. Seen state is read and written through
 * the game state's event info handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class EventHandler : MonoBehaviour
{
    [Header("Development stuff")]
    public OptionalEvent showThisOnStartUp;
    public OptionalEvent showThisOnE;

    [Header("Real stuff")] public bool showTutorial;

    public EventData reserachTutorial;
    public EventData experimentTutorial;
    public EventData symptomTutorial;

    public EventData dayBeforeWallDay;

    /// <summary>
    /// Source of story events; both the gathering FindBestEvent overload and
    /// GetActiveEventLocations look only inside packs whose own requirements are met.
    /// </summary>
    public EventPack[] eventPacks;

    public void MarkEventAsSeen(EventData eventData)
    {
        GameDataManager.Instance.state.eventInfoHandler.MarkEventAsSeen(eventData);
    }

    public bool IsEventSeen(EventData eventData)
    {
        return GameDataManager.Instance.state.eventInfoHandler.IsEventSeen(eventData);
    }

    /// <summary>
    /// Returns null when events is empty or no entry passes all three filters.
    /// </summary>
    public EventData FindBestEvent(
        EventData[] events,
        EventTiming.Timing timing = EventTiming.Timing.Any,
        Priority minimumPriority = Priority.None)
    {
        EventData current = null;
        foreach (EventData data in events)
        {
            if (data.priority < minimumPriority) continue;
            if (!data.CanEventBeShownOnCurrentTimeAndPlace(timing)) continue;
            if (!data.AreRequirementsMet()) continue;

            if (current == null)
            {
                current = data;
            }
            else
            {
                // The strict comparison keeps the earlier event on a priority tie, so array order
                // decides ties. With a High story event and a High patient event gathered by the
                // other overload, the story event wins because packs are added first.
                if (current.priority < data.priority)
                    current = data;
            }
        }

        return current;
    }

    public EventData FindBestEvent(
        EventTiming.Timing timing,
        Priority minimumPriority = Priority.None,
        bool includeStoryEvents = true,
        bool includePatientEvents = true)
    {
        List<EventData> result = new List<EventData>();

        if (includeStoryEvents)
        {
            foreach (EventPack pack in eventPacks)
            {
                if (pack.AreRequirementsMet())
                {
                    foreach (EventPack.EventInfo info in pack.eventsInfo)
                    {
                        if (info.IsMinimalDayRequirementMet())
                        {
                            result.Add(info.eventData);
                        }
                    }
                }
            }
        }

        if (includePatientEvents && !GameDataManager.Instance.isWallDay)
        {
            foreach (PatientStats patientStats in GameDataManager.Instance.PatientStats)
            {
                result.AddRange(patientStats.data.specialEvents);
            }
        }

        return FindBestEvent(result.ToArray(), timing, minimumPriority);
    }

    /// <summary>
    /// Unlike FindBestEvent, this returns every qualifying patient event, needs an exact timing
    /// match instead of CanEventBeShownOnCurrentTimeAndPlace, and defaults to High as the minimum;
    /// the list is empty on a wall day.
    /// </summary>
    public List<EventData> FindAllImportantPatientEvents(EventTiming.Timing timing,
        Priority minimumPriority = Priority.High)
    {
        List<EventData> result = new List<EventData>();
        if (!GameDataManager.Instance.isWallDay)
        {
            foreach (PatientStats patientStats in GameDataManager.Instance.PatientStats)
            {
                foreach (EventData eventData in patientStats.data.specialEvents)
                {
                    if (eventData.priority < minimumPriority) continue;
                    if (eventData.timing.timing != timing) continue;
                    if (!eventData.AreRequirementsMet()) continue;
                    result.Add(eventData);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Collects the location of each OnLocation story event that could fire now. A location is
    /// added once per such event, so it can repeat, and patient events are not considered.
    /// </summary>
    public List<LocationData> GetActiveEventLocations()
    {
        List<LocationData> locations = new List<LocationData>();
        foreach (EventPack pack in eventPacks)
        {
            if (pack.AreRequirementsMet())
            {
                foreach (EventPack.EventInfo info in pack.eventsInfo)
                {
                    EventData eventData = info.eventData;
                    if (eventData.timing.timing != EventTiming.Timing.OnLocation) continue;
                    if (eventData.timing.location == null) continue;

                    if (!info.IsMinimalDayRequirementMet()) continue;

                    if (!eventData.AreRequirementsMet()) continue;

                    locations.Add(eventData.timing.location);
                }
            }
        }

        return locations;
    }

    public IEnumerator DoActivateBestEvent(
        EventTiming.Timing timing,
        Action onEventCompleted = null,
        Priority minimumPriority = Priority.None,
        bool includeStoryEvents = true,
        bool includePatientEvents = true)
    {
        EventData data = FindBestEvent(timing, minimumPriority, includeStoryEvents, includePatientEvents);
        // Unity runs the nested enumerator to its end, so this coroutine finishes only when the
        // event completes, or at once when no event qualifies.
        yield return DoActivateEvent(data, onEventCompleted);
    }

    public IEnumerator DoActivateEvent(EventData data, Action onEventCompleted = null)
    {
        bool eventOver = false;
        // The flag setter is appended after the caller's callback, so the caller's code runs
        // first, and the combined delegate is the one passed on.
        onEventCompleted += () => eventOver = true;

        if (data)
        {
            data.Activate(onEventCompleted);
        }
        else
        {
            onEventCompleted?.Invoke();
        }
        // Activate must invoke the callback it was given; if it never does, this coroutine never
        // finishes.
        yield return new WaitUntil(() => eventOver);
    }

    private void Update()
    {
    }
}
