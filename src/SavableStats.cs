/*
 * Base data holding a string identifier, hidden from the Unity inspector.
 */
using UnityEngine;

public class SavableStats
{
    [HideInInspector]
    public string uniqueIdentifier;
}
