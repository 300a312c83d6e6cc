/*
 * Once at Start, shows original if the current language ID equals the original language ID,
 * otherwise shows alternative.
 */
using UnityEngine;

public class LocalizedObjectSelector : MonoBehaviour {
    public GameObject original;
    public GameObject alternative;

    void Start()
    {
        var useOriginal = LocalizedDictionary.currentLanguageID == LocalizedDictionary.originalLanguageID;

        original.SetActive(useOriginal);
        alternative.SetActive(!useOriginal);
    }
}
