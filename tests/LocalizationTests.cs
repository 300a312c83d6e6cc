/*
 * Checks the lookup and merging of StructuredLocalizationData directly, and then checks a first
 * launch in three languages through the host. The language tests set a static language and
 * afterwards reset it to an empty English one. The launch theory follows the language choice
 * through the disclaimer, logo, difficulty buttons, intro and start menu, and compares the texts
 * and art shown.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void GermanRowTranslatesAndMissingRowKeepsOriginal()
    {
        var data = new StructuredLocalizationData();
        var row = new StructuredLocalizationData.Row("ok", "button", "OK");
        // The test places the German text in index 2 of translations, the slot that SetUpLanguage
        // reads for "de" below.
        row.translations[2] = "Okay";
        data.rows.Add(row);

        LocalizedDictionary.SetUpLanguage(data, "de");
        Assert.Equal("Okay", "OK".Translation());
        // A string that has no row is returned unchanged.
        Assert.Equal("Map", "Map".Translation());

        // Resets the static dictionary to an empty English set so that later tests see the
        // untranslated strings.
        LocalizedDictionary.SetUpLanguage(new StructuredLocalizationData(), "en");
        Assert.Equal("OK", "OK".Translation());
    }

    [Fact]
    public void MergingKeepsTheTranslationOfARowWhoseEnglishChangedByItsId()
    {
        var old = new StructuredLocalizationData();
        var row = new StructuredLocalizationData.Row("menu\r\nok", "button", "OK");
        row.translations[2] = "Okay";
        old.rows.Add(row);
        var current = new StructuredLocalizationData();
        current.rows.Add(new StructuredLocalizationData.Row("menu\r\nok", "button", "OK!"));

        var merged = StructuredLocalizationData.MergeSheets(current, old, new StructuredLocalizationData());
        // The old German text survives because the rows are matched by their id "menu\r\nok", even
        // though the English changed from "OK" to "OK!".
        Assert.Equal("Okay", merged.rows[1].translations[2]);
    }

    /// <summary>
    /// Joins the names of the active objects among those given, so exactly one active object yields
    /// just its name, and two would yield "a,b".
    /// </summary>
    static string Shown(params string[] names) =>
        string.Join(",", GameObject.AllLive().Where(g => names.Contains(g.name) && g.activeInHierarchy).Select(g => g.name));

    [Theory]
    [InlineData("Deutsch", "Alle Figuren", "logoTranslated", "Leicht", "Fortsetzen", "titleGerman", 8)]
    [InlineData("English", "All characters", "logoEnglish", "Easy", "Resume", "titleEnglish", 8)]
    [InlineData("中文", "All characters", "logoTranslated", "Easy", "Resume", "titleEnglish", 12)]
    public void FirstLaunchShowsTheScenesOwnTextsAndArtInTheChosenLanguage(string language, string disclaimer, string logo, string easy, string resume, string title, int daysSize)
    {
        Game.Start();
        Game.Run("wait 0.1", "click " + language);
        Assert.True(Game.WaitFor(() => SceneManager.GetActiveScene().name == "Treatment"));
        // The day button's font size depends on the chosen language: 8 for German and English, 12
        // for Chinese.
        Assert.Equal(daysSize, MainUIHandler.Instance.dayButton.GetComponent<Text>().fontSize);

        var intro = Object.FindObjectOfType<IntroHandler>();
        Game.Run("wait 1");
        Assert.StartsWith(disclaimer, intro.disclaimer.text);
        Game.Run("key Escape", "wait 1", "key Escape");
        Assert.True(Game.WaitFor(() => intro.logo2.gameObject.activeSelf));
        Game.Run("wait 0.1");
        Assert.Equal(logo, Shown("logoEnglish", "logoTranslated"));
        Assert.Equal(easy, intro.difficulties.GetComponentsInChildren<Text>()[0].text);
        Game.Click("normalButton");
        Assert.True(Game.WaitFor(() => intro.currentSkipType == IntroHandler.SkipType.Cut));
        Game.Run("key Escape", "wait 1", "key Escape");
        Assert.True(Game.WaitFor(() => intro == null));

        Game.Run("wait 3", "key Escape", "wait 1");
        Assert.Equal(resume, Object.FindObjectOfType<StartScreenHandler>().resumeButton.GetComponent<Text>().text);
        Assert.Equal(title, Shown("titleEnglish", "titleGerman"));
    }
}
