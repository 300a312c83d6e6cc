/*
 * Each time it is enabled, fills every profile slot with the latest saved state for that slot,
 * using the list index as the slot number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProfileScreen : MonoBehaviour
{
    public List<ProfileSlot> profileSlots; 
    private void OnEnable()
    {
        var states = new List<GameState>();
        for (int i = 0; i < profileSlots.Count; i++)
        {
            var state=PersistentDataManager.GetLatestState(i);
            states.Add(state);
            profileSlots[i].SetUp(state, i);
        }
    }

    void Update()
    {
        
    }
}
