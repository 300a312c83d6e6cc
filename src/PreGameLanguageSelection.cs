/*
 * Startup scene that asks for a language only when the master save has none, then always moves on
 * to the CompanyLogos scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PreGameLanguageSelection : MonoBehaviour
{
    public GameObject selectionPanel;
    void Start()
    {
        Application.targetFrameRate = 60;
        if (string.IsNullOrEmpty(PersistentDataManager.GetMasterSave().language))
        {
            selectionPanel.SetActive(true);
        }
        else
        {
            SceneManager.LoadScene("CompanyLogos");
        }
    }

    /// <summary>
    /// Stores the chosen code in the master save before leaving; Escape skips the choice without
    /// storing a code.
    /// </summary>
    public void SelectLanguage(string languageCode)
    {
        PersistentDataManager.GetMasterSave().language = languageCode;
        SceneManager.LoadScene("CompanyLogos");
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("CompanyLogos");
        }
    }
}
