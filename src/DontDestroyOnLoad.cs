/*
 * Keeps this game object alive across scene loads, starting at Awake.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
