/*
 * Builds a clickable list from the configured languages and sends a chosen language through a
 * confirmation screen before saving it and reloading the game. Each item's click rebinds the
 * confirm button to that item's language, so confirming applies the last language clicked. The
 * list closes when the mouse leaves both the list and its opening button, and when the component
 * is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LanguageDropdown : MonoBehaviour
{
    public List<LanguageInfo> languages;
    public GameObject languageItemPrefab;
    public GameObject container;

    public RectTransform changeLanguageButton;

    public ScreenShutHandler confirmLanguageChangeScreen;
    public UIButton confirmLanguageChangeButton;

    private void Start()
    {
        foreach (var languageInfo in languages)
        {
            var languageItem = Instantiate(languageItemPrefab, container.transform);
            // Each loop iteration has its own languageInfo, so every button captures its own
            // entry.
            languageItem.GetComponent<UIButton>().AddOnClickEvent(() => OnLanguageClicked(languageInfo));
            languageItem.GetComponentInChildren<Text>().text = languageInfo.displayName;
            // High-resolution languages show their own name in the high-resolution font at size
            // 11.
            if (LocalizedFontHandler.IsHighRessLanguageKey(languageInfo.languageCode))
            {
                languageItem.GetComponentInChildren<Text>().font = MainUIHandler.Instance.highRessTextFont;
                languageItem.GetComponentInChildren<Text>().fontSize = 11;
            }
        }
    }

    void LateUpdate()
    {
        if (container.activeInHierarchy && !DragOver.IsMouseWithinRect(container.transform as RectTransform) && !DragOver.IsMouseWithinRect(changeLanguageButton))
        {
            container.SetActive(false);
        }
    }

    public void OnLanguageClicked(LanguageInfo languageInfo)
    {
        confirmLanguageChangeScreen.Close();

        // Replacing the handler rather than adding one keeps only the latest choice bound.
        confirmLanguageChangeButton.SetNewOnClickEvent(()=>ConfirmLanguageChange(languageInfo));

        container.gameObject.SetActive(false);
    }

    void ConfirmLanguageChange(LanguageInfo languageInfo)
    {
        MainUIHandler.Instance.DeactivateInput();

        // The code is stored in the master save and saved before the game reloads the chosen
        // profile at the current day.
        PersistentDataManager.GetMasterSave().language = languageInfo.languageCode;
        PersistentDataManager.SaveMaster();
        GameDataManager.Instance.LoadGame(PersistentDataManager.GetMasterSave().chosenProfile, GameDataManager.Instance.GetCurrentDay());
    }

    public void CancelChangeLanguage()
    {
        confirmLanguageChangeScreen.Open();
    }

    public void Open()
    {
        container.gameObject.SetActive(true);
    }

    public void OnDisable()
    {
        container.SetActive(false);
    }

    [Serializable]
    public class LanguageInfo
    {
        public string displayName;
        public string languageCode;
    }
}
