using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// When this component is enabled it will enable the prefabed language variant of a certain gameobject and disable the rest
/// </summary>
public class LocalizedObjectSelectorAdvanced : MonoBehaviour
{
    public GameObject defaultObject;
    public List<localizedObject> variants;
    /// <summary>
    /// Runs once in Start, so a later language change is not reflected. The first variant matching
    /// the language is shown and the default is hidden. Other variants keep their current state.
    /// </summary>
    private void Start()
    {
        defaultObject?.SetActive(false);

        foreach (var lc in variants)
        {
            if(lc.languageID == LocalizedDictionary.currentLanguageID)
            {
                lc.gameObject.SetActive(true);
                return;
            }    
        }

        defaultObject?.SetActive(true);
    }
}

/// <summary>
/// A Language specific gameobject
/// </summary>
[System.Serializable]
public class localizedObject
{
    public string languageID;
    public GameObject gameObject;
}
