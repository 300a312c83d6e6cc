/*
 * Tests the pause menu, the profile slots, the settings, the language choice and the save files
 * through the host. Several facts imitate a relaunch with StartAgain, which keeps the save folder,
 * and detect a reload when a new GameDataManager instance appears. The files are also read
 * straight from disk, or overwritten, to check what is stored and how loading copes with a changed
 * or unreadable day.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    static StartScreenHandler Menu => Object.FindObjectOfType<StartScreenHandler>();

    static PersistentDataManager.MasterSave Master => PersistentDataManager.GetMasterSave();

    static void WaitForReload(GameDataManager old)
    {
        // Compares references so the old instance is never mistaken for the reloaded one; the null
        // check covers the frames in between.
        Assert.True(Game.WaitFor(() => GameDataManager.Instance != null && !ReferenceEquals(GameDataManager.Instance, old)));
    }

    static void StartAgain()
    {
        // keepSaves keeps the files written earlier in the test, whereas Game.Start with its
        // default deletes the save folder.
        Game.Start(keepSaves: true);
        Assert.True(Game.WaitFor(() => SceneManager.GetActiveScene().name == "Treatment"));
    }

    /// <summary>
    /// Plays the intro of a game that has already reloaded into the Treatment scene, using the same
    /// steps as ToMapOfDayOne on the normal difficulty.
    /// </summary>
    static void PlayIntro()
    {
        var intro = Object.FindObjectOfType<IntroHandler>();
        Game.Run("wait 1", "key Escape", "wait 1", "key Escape");
        Assert.True(Game.WaitFor(() => intro.difficulties.interactable));
        Game.Run("click normalButton");
        Assert.True(Game.WaitFor(() => intro.currentSkipType == IntroHandler.SkipType.Cut));
        Game.Run("key Escape", "wait 1", "key Escape");
        Assert.True(Game.WaitFor(() => intro == null));
    }

    [Fact]
    public void EscapePausesIntoTheMenuWhoseScreensSwitchAndExitQuitsOnlyOnceConfirmed()
    {
        Game.ToMapOfDayOne();
        var data = GameDataManager.Instance;
        var menu = Menu;
        bool quit = false;
        // The handler sets a flag so the test can check whether quitting happened; the finally
        // block removes it even when an assert fails.
        System.Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        try
        {
            Game.Run("key Escape", "wait 1");
            Assert.True(data.gamePaused);
            Assert.True(menu.rootGameObject.activeSelf);

            Game.Run("click settingsButton", "wait 1");
            Assert.True(menu.settingsScreen.gameObject.activeSelf);
            Game.Run("click profilesButton", "wait 1");
            Assert.False(menu.settingsScreen.gameObject.activeSelf);
            Assert.NotNull(Object.FindObjectOfType<ProfileScreen>());

            Game.Run("key Escape", "wait 1");
            Assert.False(data.gamePaused);
            Assert.False(menu.rootGameObject.activeSelf);

            Game.Run("key Escape", "wait 1", "click exitButton", "wait 1", "click cancelExitButton", "wait 1");
            Assert.False(quit);
            Assert.True(menu.confirmExitShutter.isOpen);
            Game.Run("click exitButton", "wait 1", "click confirmExitButton");
            Assert.True(quit);
        }
        finally
        {
            Application.quitting -= onQuit;
        }
    }

    [Fact]
    public void ProfilesStartLoadAndEraseGamesInTheirOwnSlots()
    {
        Game.ToMapOfDayOne();
        Game.Run("call GameDataManager.AdvanceCurrentDay");

        var old = GameDataManager.Instance;
        // The profile buttons are numbered from 1 and the profiles from 0, so newGameButton2
        // chooses profile 1.
        Game.Run("key Escape", "wait 1", "click profilesButton", "wait 1", "click newGameButton2");
        WaitForReload(old);
        Assert.Equal(1, Master.chosenProfile);
        Assert.Equal(1, GameDataManager.Instance.GetCurrentDay());
        PlayIntro();
        Game.Run("call GameDataManager.AdvanceCurrentDay");

        old = GameDataManager.Instance;
        // loadButton1 returns to profile 0, which was advanced to day 2 earlier.
        Game.Run("key Escape", "wait 1", "click profilesButton", "wait 1", "click loadButton1");
        WaitForReload(old);
        Assert.Equal(0, Master.chosenProfile);
        Assert.Equal(2, GameDataManager.Instance.GetCurrentDay());

        Game.Run("key Escape", "wait 1", "click profilesButton", "wait 1", "click eraseButton2", "wait 1", "click confirmEraseProfileButton", "wait 1");
        // GetSavePath takes a profile and a day, so the day-2 file of profile 1 is the one erased.
        Assert.False(File.Exists(PersistentDataManager.GetSavePath(1, 2)));
        var erased = Object.FindObjectOfType<ProfileScreen>().profileSlots[1];
        Assert.True(erased.newGameButton.interactable);
        Assert.False(erased.dayDisplay.gameObject.activeInHierarchy);
        // Erasing another slot leaves the chosen profile as it was.
        Assert.Equal(0, Master.chosenProfile);

        // Erasing the profile in play starts it again from day 1.
        old = GameDataManager.Instance;
        Game.Run("click eraseButton1", "wait 1", "click confirmEraseProfileButton");
        WaitForReload(old);
        Assert.False(File.Exists(PersistentDataManager.GetSavePath(0, 2)));
        Assert.Equal(1, GameDataManager.Instance.GetCurrentDay());
    }

    [Fact]
    public void VolumesSetInSettingsReachTheMixersAndComeBackFromTheMasterSaveAfterExitEndsTheGame()
    {
        Game.ToMapOfDayOne();
        Game.Run("key Escape", "wait 1", "click settingsButton", "wait 1",
            "call audioSlider.set_value 3", "call musicSlider.set_value 7");
        AssertMixers();

        Game.Run("click exitButton", "wait 1");
        // The test expects Program.Run to return false for this click, the point the test name
        // calls exit ending the game.
        Assert.False(Program.Run("click confirmExitButton"));
        // Reads the master save straight from disk to show that the music step 7 was written
        // before the restart.
        Assert.Equal(7, JsonUtility.FromJson<PersistentDataManager.MasterSave>(File.ReadAllText(PersistentDataManager.GetMasterPath())).musicVolumeSlider);
        StartAgain();
        Game.Run("wait 0.1");
        Assert.Equal(3, Menu.settingsScreen.audioSlider.value);
        Assert.Equal(7, Menu.settingsScreen.musicSlider.value);
        AssertMixers();
    }

    static void AssertMixers()
    {
        float volume;
        AudioHandler.Instance.soundFXMixer.audioMixer.GetFloat("AudioVolume", out volume);
        // Compares the mixer values with exact float equality against SliderStepToVolume for the
        // steps 3 and 7.
        Assert.Equal(SettingsScreen.SliderStepToVolume(3), volume);
        MusicHandler.Instance.mixer.audioMixer.GetFloat("MusicVolume", out volume);
        Assert.Equal(SettingsScreen.SliderStepToVolume(7), volume);
    }

    [Fact]
    public void ChoosingALanguageInTheSettingsReloadsTheSameDayInIt()
    {
        Game.ToMapOfDayOne();
        Game.Run("key Escape", "wait 1", "click settingsButton", "wait 1");
        Game.Run("wait 0.1", "click changeLanguageButton", "click Deutsch");

        var old = GameDataManager.Instance;
        Game.Run("wait 1", "click confirmLanguageChangeButton");
        WaitForReload(old);
        Assert.Equal("de", LocalizedDictionary.currentLanguageID);
        Assert.Equal("de", Master.language);
        Assert.Equal(1, GameDataManager.Instance.GetCurrentDay());
    }

    [Fact]
    public void EachDayIsSavedEncodedPerProfileAndTheNextStartContinuesIt()
    {
        Game.ToMapOfDayOne();
        int money = GameDataManager.Instance.GetCurrentMoney() + 7;
        Game.Run("call GameDataManager.AddMoney 7", "call GameDataManager.AdvanceCurrentDay");
        // The text "money" doesn't appear in the day-2 file, while the master file still holds the
        // field name chosenProfile in readable form.
        Assert.DoesNotContain("money", File.ReadAllText(PersistentDataManager.GetSavePath(0, 2)));
        Assert.Contains("chosenProfile", File.ReadAllText(PersistentDataManager.GetMasterPath()));

        StartAgain();
        var state = GameDataManager.Instance.state;
        Assert.Equal(2, state.currentDay);
        // The restart continues on day 2 with the 7 added, and every patient has its data
        // resolved.
        Assert.Equal(money, state.money);
        Assert.True(state.eventInfoHandler.IsAnyEventsSeen());
        Assert.All(state.patientStats, p => Assert.NotNull(p.data));
    }

    [Fact]
    public void ADaySavedWithADeviceNoLongerInTheGameLoadsAndSavesTheNextDay()
    {
        Game.ToMapOfDayOne();
        Game.Run("call GameDataManager.AdvanceCurrentDay");
        string saved = JsonUtility.ToJson(PersistentDataManager.GetStateOfCurrentProfile(2));
        // Replaces a device id in the saved JSON with one the game doesn't know, then writes it
        // back as the day-2 file of profile 0.
        File.WriteAllText(PersistentDataManager.GetSavePath(0, 2), saved.Replace("device-blood", "device-gone"));

        StartAgain();
        Assert.All(GameDataManager.Instance.state.patientStats, p => Assert.NotNull(p.data));
        Game.Run("call GameDataManager.AdvanceCurrentDay");
        Assert.Equal(3, PersistentDataManager.GetStateOfCurrentProfile(3).currentDay);
    }

    [Fact]
    public void AnUnreadableDayFileIsPassedOverForTheDayBefore()
    {
        Game.ToMapOfDayOne();
        Game.Run("call GameDataManager.AdvanceCurrentDay", "call GameDataManager.AdvanceCurrentDay");
        // The day-3 file is overwritten with text that isn't a save, so the restart is expected to
        // load day 2 and to set the master progress to 2.
        File.WriteAllText(PersistentDataManager.GetSavePath(0, 3), "not a save");

        StartAgain();
        Assert.Equal(2, GameDataManager.Instance.GetCurrentDay());
        Assert.Equal(2, Master.GetCurrentDayProgress());
    }
}
