/*
 * Drives the main menu, options, credits, level-end, game-over and victory scenes through scripted
 * input steps. It then checks the active scene, on-screen text, the save file, stored preferences
 * and the logged calls. Each test loads its own scene, and those that need a save write one first
 * with Game.Instance.Save. The waits between clicks give each screen's delays and fades time to
 * finish before the next assertion.
 */
using System.IO;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 5, 6, 7 and 20: the main menu, the options screen, the credits and the screens after a
/// level and at the end.
/// </summary>
public class MenuTests : Host
{
    [Fact]
    public void MainMenuStartsANewGameAndLoadsTheOverworld()
    {
        UnityHost.LoadScene("MainMenu");
        Input("wait 2");
        // After the 2-second wait the menu has logged that it disabled Continue, and the button is
        // also non-interactable.
        Assert.Contains("disable Continue", log);
        Assert.False(Find<Button>("Continue").interactable);

        Input("click NewGame", "wait 2");
        Assert.Contains("StartNewGame", log);
        // Starting a new game writes SaveGame.dat into the save folder before the Overworld
        // becomes the active scene.
        Assert.True(File.Exists(Path.Combine(saveDir, "SaveGame.dat")));
        Assert.Equal("Overworld", UnityHost.ActiveScene);
    }

    [Fact]
    public void NewGameOverASaveAsksFirst()
    {
        // Writing a save first makes Continue interactable and makes New Game ask before erasing.
        // The file's text is kept so the overwrite can be detected later.
        Game.Instance.Save();
        string before = File.ReadAllText(Path.Combine(saveDir, "SaveGame.dat"));
        UnityHost.LoadScene("MainMenu");

        // The menu is hidden until its delay has run.
        Input("wait 0.05");
        Assert.Null(GameObject.Find("MenuPanel"));
        Input("wait 2");
        Assert.True(Find<Button>("Continue").interactable);

        // New Game over an existing save opens a confirmation titled ERASE PROGRESS?. Cancel
        // closes it and keeps MainMenu active.
        Input("click NewGame");
        Assert.Equal("ERASE PROGRESS?", Find<Text>("Title").text);
        Input("click Cancel", "wait 2");
        Assert.Null(GameObject.Find("ConfirmPanel"));
        Assert.Equal("MainMenu", UnityHost.ActiveScene);

        // Confirming replaces the save, so its text no longer matches the copy taken earlier, and
        // the game moves on to the Overworld.
        Input("click NewGame", "click Confirm", "wait 2");
        Assert.NotEqual(before, File.ReadAllText(Path.Combine(saveDir, "SaveGame.dat")));
        Assert.Equal("Overworld", UnityHost.ActiveScene);
    }

    [Fact]
    public void MenuButtonsLoadTheirScenes()
    {
        Game.Instance.Save();
        UnityHost.LoadScene("MainMenu");
        // Continue needs just over a second before the Overworld is active, while Credits, Back
        // and Options switch within 0.1 seconds.
        Input("wait 2", "click Continue", "wait 1.1");
        Assert.Equal("Overworld", UnityHost.ActiveScene);

        UnityHost.LoadScene("MainMenu");
        Input("wait 2", "click Credits", "wait 0.1");
        Assert.Equal("Credits", UnityHost.ActiveScene);
        Input("click Back", "wait 0.1");
        Assert.Equal("MainMenu", UnityHost.ActiveScene);

        Input("wait 2", "click Options", "wait 0.1");
        Assert.Equal("Options", UnityHost.ActiveScene);

        UnityHost.LoadScene("MainMenu");
        // Exit ends in a quit request rather than a scene change, which Application.quitRequested
        // records.
        Input("wait 2", "click Exit");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void OptionsScreenChangesAndSavesTheOptions()
    {
        UnityHost.LoadScene("Options");
        // The inputs walk three pages: UI scale on the first, master and music volume on the
        // second and edge-pan speed on the third. Back then returns to MainMenu.
        Input("wait 0.1", "set UIScale 2", "click NextPage", "set Master 0.25", "set Music 0.5", "click NextPage", "set EdgePanSpeed 0.9", "click Back", "wait 0.1");

        Assert.Equal("MainMenu", UnityHost.ActiveScene);
        // Master volume goes to the root bus and music to the music VCA, and a volume change plays
        // the test sound. The values persist in PlayerPrefs, and a scale set to 2 is read back as
        // Game.MAX_UISCALE.
        Assert.Equal(0.25f, FMODUnity.RuntimeManager.GetBus("bus:/").volume);
        Assert.Equal(0.5f, FMODUnity.RuntimeManager.GetVCA("vca:/music").volume);
        Assert.Contains("event:/UI/VolumeTest", FMODUnity.RuntimeManager.Played);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("Volume_Master"));
        Assert.Equal(Game.MAX_UISCALE, PlayerPrefs.GetFloat("UI_Scale"));
        Assert.Equal(0.9f, PlayerPrefs.GetFloat("EdgePan_Speed"));
    }

    [Fact]
    public void OptionsSlidersWaitForSetupAndStopWhenDisabled()
    {
        UnityHost.LoadScene("Options");
        OptionsEvents options = Object.FindObjectOfType<OptionsEvents>();
        // Called before the first frame has run setup, the handler leaves master volume at its 0.7
        // starting value.
        options.OnMasterVolume(0.1f);
        Assert.Equal(0.7f, Game.Instance.masterVolume);

        Input("wait 0.1");
        Assert.Equal(0.7f, options.soundSlider.value);
        // Once set up, the slider shows 0.7. Disabling the component makes the handler ignore
        // input again, and calling DoSetup directly restores it while the component stays
        // disabled.
        options.enabled = false;
        options.OnMasterVolume(0.1f);
        Assert.Equal(0.7f, Game.Instance.masterVolume);

        options.DoSetup();
        options.OnMasterVolume(0.1f);
        Assert.Equal(0.1f, Game.Instance.masterVolume);
        Assert.Equal("100%", Find<Text>("UIScaleText").text);
    }

    [Fact]
    public void OptionsPagesWrapBothWays()
    {
        UnityHost.LoadScene("Options");
        // Going back from the starting page lands on the gameplay page, and going forward from
        // there lands on graphics, so paging wraps in both directions with only the current page's
        // panel present.
        Input("wait 0.1", "click PrevPage");
        Assert.True(Find<Toggle>("GameplayPage").isOn);
        Assert.NotNull(GameObject.Find("GameplayPanel"));
        Assert.Null(GameObject.Find("GraphicsPanel"));
        Input("click NextPage");
        Assert.True(Find<Toggle>("GraphicsPage").isOn);
        Assert.False(Find<Toggle>("GameplayPage").isOn);
        Assert.NotNull(GameObject.Find("GraphicsPanel"));
    }

    [Fact]
    public void OptionsGraphicsAndControls()
    {
        UnityHost.LoadScene("Options");
        Input("wait 0.1");
        // Two resolutions are listed, and the dropdown starts on index 1, 1280 x 720.
        Assert.Equal(new[] { "1920 x 1080 @ 60Hz", "1280 x 720 @ 60Hz" }, Find<Dropdown>("Resolution").options.ConvertAll(o => o.text));
        Assert.Equal(1, Find<Dropdown>("Resolution").value);

        // The choices take effect through Apply, which here gives a 1920-wide full-screen display
        // at quality level 0.
        Input("set Resolution 0", "set ScreenMode 1", "set Quality 0", "click Apply");
        Assert.Equal(1920, Screen.width);
        Assert.True(Screen.fullScreen);
        Assert.Equal(0, QualitySettings.GetQualityLevel());

        bool rebound = false;
        // The handler is registered before Controls opens, so the key-binding change raised when
        // the mapper closes is caught.
        Game.OnKeyBindChange += () => rebound = true;
        Input("click Controls");
        // While the control mapper is open the options canvas is gone. Closing the mapper brings
        // the canvas back and raises Game.OnKeyBindChange.
        Assert.Null(GameObject.Find("OptionsCanvas"));
        Assert.True(Object.FindObjectOfType<ControlMapper>().isOpen);
        Input("click CloseControls");
        Assert.NotNull(GameObject.Find("OptionsCanvas"));
        Assert.True(rebound);
    }

    [Fact]
    public void LevelEndShowsTheCrewAndContinues()
    {
        // Adding a medic gives three crew, so Crew2 is the last slot shown and Crew3 does not
        // exist.
        Game.Instance.gameData.units.Add(AgentController.Mode.Medic);
        UnityHost.LoadScene("LevelEnd");
        Input("wait 0.1");
        // The status lists the crew count with the 50 ore and 5 crystal the campaign holds here.
        Assert.Equal("Crew: 3\nOre: 50\nCrystal: 5", Find<Text>("Status").text);
        Assert.NotNull(GameObject.Find("Crew2"));
        Assert.Null(GameObject.Find("Crew3"));
        Input("click Continue", "wait 0.1");
        Assert.Equal("Overworld", UnityHost.ActiveScene);
    }

    [Fact]
    public void GameOverResetsTheCampaign()
    {
        Game.Instance.gameData.resources["ore"] = 123;
        UnityHost.LoadScene("GameOver");
        Input("wait 0.1");
        Assert.Equal("ORE: 123\nCRYSTAL: 5\nPLANETS VISITED: 0", Find<Text>("MissionInfo").text);
        // Continue is absent at first and appears only after the screen's delay.
        Assert.Null(GameObject.Find("Continue"));
        Input("wait 2", "click Continue", "wait 0.1");
        Assert.Equal("MainMenu", UnityHost.ActiveScene);
        Assert.Equal(50, Game.Instance.gameData.resources["ore"]);
    }

    [Fact]
    public void VictoryFadesOutBeforeTheReset()
    {
        Game.Instance.gameData.resources["ore"] = 123;
        UnityHost.LoadScene("Victory");
        // About 2.5 seconds after Continue, the overlay's alpha is near 0.5 (checked to one
        // decimal place) and ore is still 123. The reset to 50 and the move to MainMenu come only
        // after the fade ends.
        Input("wait 2.1", "click Continue", "wait 2.5");
        Assert.Equal(0.5f, Find<Image>("Fade").color.a, 1);
        Assert.Equal(123, Game.Instance.gameData.resources["ore"]);
        Input("wait 3");
        Assert.Equal("MainMenu", UnityHost.ActiveScene);
        Assert.Equal(50, Game.Instance.gameData.resources["ore"]);
    }
}
