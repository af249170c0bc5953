/*
 * Each game scene is built in code under the name that UnityHost.LoadScene takes, so Register must
 * run before the first LoadScene, as Program does. A builder makes the scene's objects through Ui
 * and Prefabs, adds a controller component (MainMenuEvents, OptionsEvents and so on), fills that
 * controller's fields with the objects it needs, and wires buttons, sliders and toggles to the
 * controller's methods. Most scenes also get their own EventSystem and a MusicPlayer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's scenes, as the scene files hold them: their objects, components, fields and the
/// events wired in the inspector.
/// </summary>
public static partial class Scenes
{
    public static void Register()
    {
        UnityHost.RegisterScene("MainMenu", MainMenu);
        UnityHost.RegisterScene("Options", Options);
        UnityHost.RegisterScene("Credits", Credits);
        UnityHost.RegisterScene("Overworld", Overworld);
        UnityHost.RegisterScene("Planet", Planet);
        UnityHost.RegisterScene("LevelEnd", LevelEnd);
        // GameOver and Victory share one builder; the flag picks the continue callback and whether
        // a Ship object exists.
        UnityHost.RegisterScene("GameOver", () => GameOver(false));
        UnityHost.RegisterScene("Victory", () => GameOver(true));
    }

    /// <summary>A grid of chunksX by chunksZ chunks of 16 by 16 cells, centred on the origin.</summary>
    public static HexGrid Grid(string name, int chunksX, int chunksZ)
    {
        HexGrid grid = new GameObject(name).AddComponent<HexGrid>();
        grid.chunkPrefab = Prefabs.Chunk.GetComponent<HexGridChunk>();
        // The size is in chunks, not cells: with 16-cell chunks, 2 by 3 chunks make a grid of 32
        // by 48 cells.
        grid.chunkCountX = chunksX;
        grid.chunkCountZ = chunksZ;
        return grid;
    }

    static void EventSystem()
    {
        // Every builder adds one, since each scene replaces the last and would otherwise have
        // none.
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>The music, which keeps playing from scene to scene while it is the same.</summary>
    static void Music(string path)
    {
        GameObject music = new GameObject("MusicPlayer");
        music.AddComponent<MusicSingleton>();
        // The emitter is fetched, not added, so this relies on adding MusicSingleton having
        // already put a StudioEventEmitter on the object.
        music.GetComponent<FMODUnity.StudioEventEmitter>().Event = path;
    }

    static void MainMenu()
    {
        EventSystem();
        Music("event:/Music/Menu");
        Transform canvas = Ui.Canvas("Canvas").transform;
        MainMenuEvents menu = canvas.gameObject.AddComponent<MainMenuEvents>();

        // These panels start inactive, and Program.Find searches only active objects, so "click"
        // cannot reach their contents until the menu shows them.
        menu.motdPanel = Ui.Object(canvas, "MotdPanel", false);
        menu.debugPanel = Ui.Object(canvas, "DebugPanel", false);
        menu.loadingPanel = Ui.Object(canvas, "LoadingPanel", false);
        Ui.Text(menu.loadingPanel.transform, "LoadingText", "LOADING...");

        // The chained assignment stores the panel on the menu and keeps it in a local for
        // parenting the buttons.
        GameObject panel = menu.menuPanel = Ui.Object(canvas, "MenuPanel");
        // Ui.Button labels each button with its name in upper case, so "NewGame" shows NEWGAME.
        menu.continueButton = Ui.Button(panel.transform, "Continue", menu.OnContinue);
        menu.newGameButton = Ui.Button(panel.transform, "NewGame", menu.OnNewGame);
        Ui.Button(panel.transform, "Options", menu.OnOptions);
        Ui.Button(panel.transform, "Credits", menu.OnCredits);
        menu.exitButton = Ui.Button(panel.transform, "Exit", menu.OnExit);
        // The logo sits on the canvas itself, outside the menu panel.
        Ui.Button(canvas, "Logo", menu.OnLogoButton);

        GameObject confirm = Ui.Object(canvas, "ConfirmPanel", false);
        ConfirmOverlay overlay = menu.confirmPanel = confirm.AddComponent<ConfirmOverlay>();
        overlay.titleText = Ui.Text(confirm.transform, "Title");
        overlay.bodyText = Ui.Text(confirm.transform, "Text");
        overlay.confirmButton = Ui.Button(confirm.transform, "Confirm", overlay.OnConfirm);
        // The panel was built inactive, so the include-inactive flag is needed, or
        // GetComponentInChildren would skip the Label text and return null.
        overlay.confirmLabel = overlay.confirmButton.GetComponentInChildren<Text>(true);
        overlay.cancelLabel = Ui.Button(confirm.transform, "Cancel", overlay.OnCancel).GetComponentInChildren<Text>(true);
    }

    static void Options()
    {
        EventSystem();
        Music("event:/Music/Menu");
        OptionsEvents options = new GameObject("OptionsEvents").AddComponent<OptionsEvents>();
        // The snapshot has its own object and emitter, apart from the music player.
        options.optionsSnapshot = new GameObject("OptionsSnapshot").AddComponent<FMODUnity.StudioEventEmitter>();
        options.optionsSnapshot.Event = "snapshot:/Options";
        options.soundEffectTestEvent = "event:/UI/VolumeTest";
        options.controlMapperPrefab = Prefabs.ControlMapper;

        Transform canvas = Ui.Canvas("OptionsCanvas").transform;
        options.mainCanvas = canvas.gameObject;

        Transform nav = (options.navBarPanel = Ui.Object(canvas, "NavBar")).transform;
        // The group lets only one page toggle be on at a time.
        ToggleGroup pages = nav.gameObject.AddComponent<ToggleGroup>();
        options.pageToggles = new[] { Ui.Toggle(nav, "GraphicsPage", pages), Ui.Toggle(nav, "SoundPage", pages), Ui.Toggle(nav, "GameplayPage", pages) };
        // The bool is discarded, so a page's handler also runs when the group switches its toggle
        // off; changing page calls both the old page's and the new page's handler.
        options.pageToggles[0].onValueChanged.AddListener(on => options.OnGraphics());
        options.pageToggles[1].onValueChanged.AddListener(on => options.OnSound());
        options.pageToggles[2].onValueChanged.AddListener(on => options.OnGameplay());
        Ui.Button(nav, "PrevPage", options.OnPrevPage);
        Ui.Button(nav, "NextPage", options.OnNextPage);
        // Only the button's GameObject is kept, as the object to select after keybinding.
        options.selectAfterKeybinding = Ui.Button(nav, "Controls", options.OnControls).gameObject;
        Ui.Button(nav, "Back", options.OnBack);

        Transform graphics = (options.graphicsPanel = Ui.Object(canvas, "GraphicsPanel")).transform;
        options.display = Ui.Dropdown(graphics, "Display");
        options.resolution = Ui.Dropdown(graphics, "Resolution");
        // The resolution dropdown, not the display dropdown above it, is the graphics page's first
        // selection.
        options.graphicsSelectFirst = options.resolution.gameObject;
        options.quality = Ui.Dropdown(graphics, "Quality");
        options.screenMode = Ui.Dropdown(graphics, "ScreenMode");
        Ui.Button(graphics, "Apply", options.OnGraphicsApply);
        options.uiScaleSlider = Ui.Slider(graphics, "UIScale", options.OnUIScale);
        options.uiScaleText = Ui.Text(graphics, "UIScaleText");
        Ui.Button(graphics, "ResetUIScale", options.OnResetUIScale);

        Transform sound = (options.soundPanel = Ui.Object(canvas, "SoundPanel")).transform;
        options.masterSlider = Ui.Slider(sound, "Master", options.OnMasterVolume);
        options.musicSlider = Ui.Slider(sound, "Music", options.OnMusicVolume);
        options.soundSlider = Ui.Slider(sound, "Sound", options.OnSoundVolume);
        options.soundSelectFirst = options.masterSlider.gameObject;

        Transform gameplay = (options.gameplayPanel = Ui.Object(canvas, "GameplayPanel")).transform;
        // The null listener leaves this slider with no callback.
        options.edgePanSpeed = Ui.Slider(gameplay, "EdgePanSpeed", null);
        options.gameplaySelectFirst = options.edgePanSpeed.gameObject;

        options.switchPanel = Ui.Object(canvas, "SwitchPanel");
        // The switch panel is its own first selection.
        options.switchSelectFirst = options.switchPanel;
    }

    static void Credits()
    {
        EventSystem();
        Music("event:/Music/Menu");
        Transform canvas = Ui.Canvas("CreditsCanvas").transform;
        CreditsEvents credits = canvas.gameObject.AddComponent<CreditsEvents>();
        Ui.Text(canvas, "CreditsText", "CREDITS");
        Ui.Button(canvas, "Back", credits.OnBack);
    }

    /// <summary>The planet map: where its planet buttons go, what they are made from, and the debug unlock.</summary>
    static void Overworld()
    {
        EventSystem();
        Music("event:/Music/Menu");
        Transform canvas = Ui.Canvas("OverworldCanvas").transform;
        OverworldEvents overworld = canvas.gameObject.AddComponent<OverworldEvents>();
        overworld.planetList = Ui.Object(canvas, "Planets").transform;
        overworld.planetButtonPrefab = Prefabs.PlanetButton.GetComponent<Button>();
        Ui.Button(canvas, "DebugUnlock", overworld.OnDebugUnlock);
    }

    static void LevelEnd()
    {
        EventSystem();
        Transform canvas = Ui.Canvas("LevelEndCanvas").transform;
        LevelEndController end = canvas.gameObject.AddComponent<LevelEndController>();
        end.statusLabel = Ui.Text(canvas, "Status").gameObject;
        // Four lineup characters, named Crew0 to Crew3, come from Prefabs.LineupCharacter.
        end.characterLineup = new GameObject[4];
        for (int i = 0; i < end.characterLineup.Length; i++)
        {
            end.characterLineup[i] = Prefabs.LineupCharacter("Crew" + i);
        }
        // The test sets are empty arrays, not null.
        end.testSet1 = new GameObject[0];
        end.testSet2 = new GameObject[0];
        end.testSet3 = new GameObject[0];
        Ui.Button(canvas, "Continue", end.OnContinue);
    }

    static void GameOver(bool win)
    {
        EventSystem();
        Transform canvas = Ui.Canvas("GameOverCanvas").transform;
        GameOverController over = canvas.gameObject.AddComponent<GameOverController>();
        over.missionInfoText = Ui.Text(canvas, "MissionInfo");
        over.scroll = Ui.Object(canvas, "Scroll").GetComponent<RectTransform>();
        over.scrollRate = 30f;
        over.fadeImage = Ui.Object(canvas, "Fade").AddComponent<Image>();
        // Black with zero alpha, so the fade starts fully transparent.
        over.fadeImage.color = new Color(0f, 0f, 0f, 0f);
        over.continueButtonDelay = 2f;
        // On a loss there is no ship and the field is null.
        over.ship = win ? new GameObject("Ship") : null;
        // The cast gives the conditional a type, since two method groups alone have none.
        over.continueButton = Ui.Button(canvas, "Continue", win ? (UnityEngine.Events.UnityAction)over.OnWinContinue : over.OnLoseContinue);
    }
}
