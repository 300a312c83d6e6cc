/*
 * Single-instance component whose Initialized flag always reports false.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    public static bool Initialized
    {
        get
        {
            return false;
        }
    }
}
