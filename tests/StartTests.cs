/*
 * End-to-end tests start the game, feed it scripted input through Game.Run and poll state with
 * Game.WaitFor until scenes, saves and UI reach the expected values. The first test follows one
 * launch from the language panel, through the logo scene and the intro's difficulty choice, to the
 * two patient cards on the day-one map. The second test restarts over the saves it has just
 * written.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    static bool InScene(string name) => SceneManager.GetActiveScene().name == name;

    [Fact]
    public void FirstLaunchChoosesLanguageAndPlaysTheIntroToTheMapOfDayOne()
    {
        Game.Start();
        Game.Run("wait 0.1");
        Assert.True(Object.FindObjectOfType<PreGameLanguageSelection>().selectionPanel.activeSelf);

        Game.Run("click English");
        Assert.True(InScene("CompanyLogos"));
        // The logo scene is asserted right after the click, but Treatment is polled because it
        // only becomes active later.
        Assert.True(Game.WaitFor(() => InScene("Treatment")));
        Assert.Equal(1, GameDataManager.Instance.GetCurrentDay());
        Assert.Equal(0, PersistentDataManager.GetMasterSave().chosenProfile);
        Assert.True(File.Exists(PersistentDataManager.GetSavePath(0, 1)));

        var intro = Object.FindObjectOfType<IntroHandler>();
        Game.Run("wait 1", "key Escape", "wait 1", "key Escape");
        Assert.True(Game.WaitFor(() => intro.difficulties.interactable));
        // Money is read before the click, so the check is a difference of 5 whatever the starting
        // amount.
        int money = GameDataManager.Instance.GetCurrentMoney();
        Game.Run("click easyButton");
        Assert.Equal(money + 5, GameDataManager.Instance.GetCurrentMoney());

        Assert.True(Game.WaitFor(() => intro.currentSkipType == IntroHandler.SkipType.Cut));
        Game.Run("key Escape", "wait 1", "key Escape");
        var map = MainUIHandler.Instance.mapScreen;
        // intro == null uses Unity's object equality, which turns true once the IntroHandler has
        // been destroyed.
        Assert.True(Game.WaitFor(() => intro == null && map.patientCards.Count == 2));
        Assert.Equal(new[] { "Anna", "Bruno" }, map.patientCards.Select(c => c.data.name));
    }

    [Fact]
    public void SecondStartSkipsTheLanguagePanelAndContinuesTheProfile()
    {
        Game.Start();
        Game.Run("wait 0.1", "click Deutsch");
        Assert.True(Game.WaitFor(() => InScene("Treatment")));

        // keepSaves: true keeps the save written above, so no language click is sent and the logo
        // scene is expected after 0.1 s.
        Game.Start(keepSaves: true);
        Game.Run("wait 0.1");
        Assert.True(InScene("CompanyLogos"));
        Assert.True(Game.WaitFor(() => InScene("Treatment")));
        Assert.Equal("de", LocalizedDictionary.currentLanguageID);
        Assert.Equal(1, GameDataManager.Instance.GetCurrentDay());
    }

    [Fact]
    public void EscapeSkipsTheLogoVideosAndStillLoadsTheGame()
    {
        Game.Start();
        Game.Run("wait 0.1", "click English", "key Escape");
        var logos = Object.FindObjectOfType<LogoIntroHandler>();
        Assert.True(logos.spriteLogos.activeSelf);
        Assert.False(logos.theSolraRix.gameObject.activeSelf);
        Assert.True(Game.WaitFor(() => InScene("Treatment")));
    }
}
