/*
 * Game is a lazily created singleton that holds the campaign save, the player's options and the
 * shared data tables, and the classes after it are the action-bar commands. The first read of
 * Instance builds the object and runs Init. Init sets the debug flags, loads options from
 * TentaclePrefs and pushes the volumes to FMOD, loads or resets the save, picks the current planet
 * and gets the Rewired player. Save and Load go through SavedGame at a file under
 * Application.persistentDataPath. Each action class implements IActionBarAction and mostly
 * forwards to PlayerController.Instance or to the selected units.
 */
using Rewired;
using System.IO;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

//////////////////////////////////////////////////////////////////////////
public class Game
{
    //////////////////////////////////////////////////////////////////////////
    const float     DEF_MASTER = 0.7f;
    const float     DEF_MUSIC = 0.7f;
    const float     DEF_SOUND = 0.7f;
    /// <summary>
    /// These defaults serve twice: as the fallback when a TentaclePrefs key is absent in
    /// LoadOptions, and as the values ResetOptions restores.
    /// </summary>
    const float     DEF_EDGEPANSPEED = 0.5f;

    /// <summary>
    /// Both LoadOptions and SaveOptions clamp uiScale to this range, so a stored 2.0 loads as 1.25
    /// and a stored 0.2 loads as 0.5.
    /// </summary>
    public const float  MIN_UISCALE = 0.5f;
    public const float  MAX_UISCALE = 1.25f;
    const float         DEF_UISCALE = 1f;

    //////////////////////////////////////////////////////////////////////////
    const string    SAVE_FILE_NAME = "SaveGame.dat";

    /// <summary>
    /// These are the TentaclePrefs keys for the options; renaming one orphans the stored value, and
    /// the option falls back to its default.
    /// </summary>
    const string    KEY_MASTER = "Volume_Master";
    const string    KEY_MUSIC = "Volume_Music";
    const string    KEY_SOUND = "Volume_Sound";
    const string    KEY_EDGEPANSPEED = "EdgePan_Speed";
    const string    KEY_UISCALE = "UI_Scale";

    /// <summary>
    /// The data tables are created along with the singleton and are reached through the static
    /// properties below, so they exist before Init runs.
    /// </summary>
    ActionData      actionData = new ActionData();
    SoundSets       soundSets = new SoundSets();
    BiomeData       biomeData = new BiomeData();
    SpawnData       spawnData = new SpawnData();
    UpgradeData     upgradeData = new UpgradeData();

    ///////////////////////////////////Init///////////////////////////////////////
    int     playerId = 0; // The Rewired player id of this character
    Player  player;       // The Rewired Player

    /// <summary>
    /// This is turned on in the editor or by the -enableDebug argument in Init; nothing in this
    /// class turns it off again.
    /// </summary>
    bool    debugCheatsEnabled = false;

    //////////////////////////////////////////////////////////////////////////
    static Game     instance;

    //////////////////////////////////////////////////////////////////////////
    public static Game  Instance
    {
        // The instance is assigned before Init runs, so any Game.Instance read that happens during
        // Init returns this same object rather than creating another, even though some of its
        // fields may not be set yet.
        get
        {
            if (instance == null)
            {
                Debug.Log("   Creating new instance...");
                instance = new Game();
                instance.Init();
            }

            return instance;
        }
    }

    public int  initCount { get; set; }

    public static void EnsureInitialized()
    {
        // Reading Instance is what forces creation; initCount only counts how many callers asked.
        Instance.initCount++;
    }

    public SavedGame.SaveGameData   gameData;
    public bool                     hasSaveData = false;
    public bool                     GodMode = false;
    public bool                     DebugNoDamage = false;
    public bool                     DebugNoSpawn = false;
    public bool                     DebugHideUI = false;

    public float    masterVolume;
    public float    musicVolume;
    public float    soundVolume;
    public float    uiScale;

    public float    edgePanSpeed;

    public SavedGame.Planet         currentPlanet;

    //////////////////////////////////////////////////////////////////////////
    public delegate void KeyBindChangeAction();

    /// <summary>
    /// The event is static, so its subscribers outlive scenes unless they unsubscribe; with no
    /// subscribers, KeyBindChanged does nothing.
    /// </summary>
    public static event KeyBindChangeAction     OnKeyBindChange;

    public static void KeyBindChanged()
    {
        OnKeyBindChange?.Invoke();
    }

    //////////////////////////////////////////////////////////////////////////
    public static Player    Player
    {
        // This stays null until Init reaches the ReInput call, which comes after the save is
        // loaded.
        get { return Instance.player; }
    }

    //////////////////////////////////////////////////////////////////////////
    public bool gamepad_active = false;

    public static bool IsGamepadActive
    {
        get { return Game.Instance.gamepad_active; }
    }

    /// <summary>
    /// This currently returns exactly the same value as IsGamepadActive.
    /// </summary>
    public static bool ShowGamepadUI
    {
        get
        {
            return IsGamepadActive;
        }
    }

    public static bool DebugCheatsEnabled
    {
        get { return Game.Instance.debugCheatsEnabled; }
    }

    public static UpgradeData UpgradeData
    {
        get { return Instance.upgradeData; }
    }

    public static ActionData    ActionData
    {
        get { return Instance.actionData; }
    }

    public static SoundSets     SoundSets
    {
        get { return Instance.soundSets; }
    }

    public static BiomeData     BiomeData
    {
        get { return Instance.biomeData; }
    }

    public static SpawnData     SpawnData
    {
        get { return Instance.spawnData; }
    }


    public BiomeData.Biome      currentPlanetBiomeData
    {
        get
        {
            // The biome enum value is lowercased to form the table key, so a value named Desert
            // looks up "desert". BiomeData.Biomes needs an entry under that lowercase name.
            string  name = currentPlanet.biome.ToString().ToLower();

            return BiomeData.Biomes[name];
        }
    }

    public bool WallDistanceEnabled = true;

    //////////////////////////////////////////////////////////////////////////
    private Game()
    {
    }

    //////////////////////////////////////////////////////////////////////////
    void Init()
    {
        bool    isEditor = false;

        if (Application.isEditor)
        {
            Debug.Log("Debug Commands Enabled In Editor");
            debugCheatsEnabled = true;
            isEditor = true;
        }

        // GetCommandLineArgs puts the program path at index 0; every argument is logged, and any
        // "-enableDebug" among them turns the cheats on.
        string[]    args = System.Environment.GetCommandLineArgs();

        for (int i = 0; i < args.Length; ++i)
        {
            Debug.LogFormat("[{0}] {1}", i, args[i]);

            if (args[i] == "-enableDebug")
            {
                Debug.Log("   DEBUG COMMANDS ENABLED");

                debugCheatsEnabled = true;
            }
        }

        Debug.Log("Persistent Data Path: " + Application.persistentDataPath);

        // Options have to be loaded before ApplyVolumeOptions reads the fields. Load must run
        // before the next line, because gameData is only set by Load or by the Reset it falls back
        // to.
        LoadOptions();
        ApplyVolumeOptions();

        Load();

        // lastPlanet is used directly as a list index, so it must be within range of the loaded
        // planets.
        currentPlanet = gameData.planets[gameData.lastPlanet];

		player = ReInput.players.GetPlayer(playerId);

        if (isEditor)
        {
            // Name generation runs only in the editor.
            OverworldGenerator.MakeSomeNames();
        }
	}

    //////////////////////////////////////////////////////////////////////////
    string  GetSaveFilePath()
    {
        return Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);
    }

    //////////////////////////////////////////////////////////////////////////
    public void Reset(bool deleteSave = true)
    {
        // A fresh campaign starts with 50 ore, 5 crystal, two Defender units, a generated planet
        // list and maxOpenTier 1; currentPlanet is not changed here.
        SavedGame   save = new SavedGame();

        gameData = save.Data;

        gameData.resources["ore"] = 50;
        gameData.resources["crystal"] = 5;

        gameData.units.Add(AgentController.Mode.Defender);
        gameData.units.Add(AgentController.Mode.Defender);

        // The new campaign exists only in memory until Save runs, so until then it has no save
        // on disk; an old file is deleted below unless it is kept.
        hasSaveData = false;

        gameData.planets = OverworldGenerator.Generate();

        gameData.maxOpenTier = 1;

        try
        {
            string  path = GetSaveFilePath();

            // Reset removes the save from disk unless told to keep it. Failures are only logged,
            // and the new in-memory game is kept.
            if (deleteSave && TentacleFile.Exists(path))
            {
                Debug.Log("Deleting save game: " + path);

                TentacleFile.Delete(path);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("ERROR RESETTING GAME: " + e.Message);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    public void ResetOptions()
    {
        // This sets only the fields; to take effect and persist, the caller must also run
        // ApplyVolumeOptions and SaveOptions.
        masterVolume = DEF_MASTER;
        musicVolume = DEF_MUSIC;
        soundVolume = DEF_SOUND;
        edgePanSpeed = DEF_EDGEPANSPEED;
        uiScale = DEF_UISCALE;
    }

    //////////////////////////////////////////////////////////////////////////
    public void LoadOptions()
    {
        // Stored values are clamped on read, so a volume saved as 1.4 loads as 1, and a missing
        // key yields the 0.7 default.
        masterVolume = Mathf.Clamp(TentaclePrefs.GetFloat(KEY_MASTER, DEF_MASTER), 0f, 1f);
        musicVolume = Mathf.Clamp(TentaclePrefs.GetFloat(KEY_MUSIC, DEF_MUSIC), 0f, 1f);
        soundVolume = Mathf.Clamp(TentaclePrefs.GetFloat(KEY_SOUND, DEF_SOUND), 0f, 1f);

        edgePanSpeed = Mathf.Clamp(TentaclePrefs.GetFloat(KEY_EDGEPANSPEED, DEF_EDGEPANSPEED), 0f, 1f);
        uiScale = Mathf.Clamp(TentaclePrefs.GetFloat(KEY_UISCALE, DEF_UISCALE), MIN_UISCALE, MAX_UISCALE);

        Debug.Log(string.Format("Loaded Options... master: {0}, music: {1}, sound: {2}", masterVolume, musicVolume, soundVolume));
    }

    //////////////////////////////////////////////////////////////////////////
    public void SaveOptions()
    {
        Debug.Log(string.Format("Saving Options... master: {0}, music: {1}, sound: {2}, edge: {3}, scale: {4}", masterVolume, musicVolume, soundVolume, edgePanSpeed, uiScale));
       
        // Values are clamped as they are written, but the fields themselves keep whatever was
        // assigned, so an out-of-range field survives in memory until the next LoadOptions.
        TentaclePrefs.SetFloat(KEY_MASTER, Mathf.Clamp(masterVolume, 0f, 1f));
        TentaclePrefs.SetFloat(KEY_MUSIC, Mathf.Clamp(musicVolume, 0f, 1f));
        TentaclePrefs.SetFloat(KEY_SOUND, Mathf.Clamp(soundVolume, 0f, 1f));

        TentaclePrefs.SetFloat(KEY_EDGEPANSPEED, Mathf.Clamp(edgePanSpeed, 0f, 1f));
        TentaclePrefs.SetFloat(KEY_UISCALE, Mathf.Clamp(uiScale, MIN_UISCALE, MAX_UISCALE));

        // The clamped values are written to storage only by this call.
        TentaclePrefs.Save();
    }

    //////////////////////////////////////////////////////////////////////////
    public void ApplyVolumeOptions()
    {
        // Master volume goes to the root bus, and music and sound go through their VCAs. The 0 to
        // 1 option values are passed straight through as FMOD volume levels.
        FMODUnity.RuntimeManager.GetBus("bus:/").setVolume(masterVolume);

        FMOD.Studio.VCA    vcaMusic = FMODUnity.RuntimeManager.GetVCA("vca:/music");
        vcaMusic.setVolume(musicVolume);

        FMOD.Studio.VCA    vcaSFX = FMODUnity.RuntimeManager.GetVCA("vca:/sfx");
        vcaSFX.setVolume(soundVolume);
    }

    //////////////////////////////////////////////////////////////////////////
    public void Save()
    {
        // This is cleared before writing, so a failed write leaves hasSaveData false even if an
        // older file is still on disk; the error is only logged.
        hasSaveData = false;

        try
        {
            string      path = GetSaveFilePath();

            SavedGame   save = new SavedGame();

            save.Data = gameData;

            save.Save(path);

            // hasSaveData is set only after save.Save returns without throwing.
            hasSaveData = true;
        }
        catch (System.Exception e)
        {
            Debug.Log("ERROR SAVING GAME: " + e.Message);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    public void Load()
    {
        // If the read throws, hasSaveData stays false. readFailed then tells the fallback below to
        // keep the unreadable file rather than delete it.
        hasSaveData = false;
        bool    readFailed = false;

        try
        {
            string  path = GetSaveFilePath();

            if (TentacleFile.Exists(path))
            {
                SavedGame   save = new SavedGame();

                save.Load(path);

                // The loaded data replaces gameData entirely; none of the in-memory state is
                // merged into it.
                gameData = save.Data;

                hasSaveData = true;
            }
            else
            {
                Debug.Log("No save file present.");
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("ERROR LOADING GAME: " + e.Message);
            readFailed = true;
        }

        // A save that loads but has no planets is treated the same as no save. Reset then deletes
        // the file on disk and starts a new campaign; a save that could not be read is kept.
        if (!hasSaveData || (gameData.planets == null))
        {
            // Worked cases: with no file, readFailed is false, so Reset(true) runs and there is
            // nothing to delete; when the read throws, Reset(false) runs and the file stays on
            // disk; with a readable save that has no planets, Reset(true) deletes it.
            Reset(!readFailed);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    public bool HasUpgrade(string id)
    {
        // An unknown id only triggers a warning; the method still returns whether
        // gameData.upgrades contains it.
        if (!UpgradeExists(id))
            Debug.LogWarningFormat("Upgrade Does Not Exist [{0}]", id);

        return gameData.upgrades.Contains(id);
    }

    //////////////////////////////////////////////////////////////////////////
    public bool UpgradeExists(string id)
    {
        return upgradeData.Upgrades.ContainsKey(id);
    }

    //////////////////////////////////////////////////////////////////////////
    public void Visit(SavedGame.Planet planet)
    {
        // Visiting updates the counters and lastPlanet, unlocks neighbouring planets, stops the
        // music and loads the Planet scene; this method does not save.
        currentPlanet = planet;
        currentPlanet.visited++;
        gameData.lastPlanet = currentPlanet.index;
        gameData.planetsVisited++;

        for (int i = 0; i < gameData.planets.Count; ++i)
        {
            SavedGame.Planet    p = gameData.planets[i];

            if (p != planet)
            {
                // Same-tier neighbours are planets whose list position is within 1 of
                // planet.index; with index 4, positions 3 and 5 unlock if they share the tier.
                // This relies on each planet's index matching its list position.
                if ((p.tier == planet.tier) && (Mathf.Abs(i - planet.index) < 2))
                {
                    p.locked = false;
                }
                else
                {
                    // A planet one tier up unlocks if its links list holds this planet's index, so
                    // a tier-2 planet with links {4} opens when planet 4 on tier 1 is visited.
                    // Nothing here re-locks a planet.
                    if ((p.tier == (planet.tier + 1)) && (p.links != null) && (p.links.Contains(planet.index)))
                    {
                        p.locked = false;
                    }
                }
            }
        }

        // The music is stopped before the scene switch so it does not carry over into the Planet
        // scene.
        MusicSingleton.Stop();

        SceneManager.LoadScene("Planet");
    }

    //////////////////////////////////////////////////////////////////////////
    public void DebugUnlockAllPlanets()
    {
        // This changes only gameData in memory; the unlocks persist only if Save runs later.
        for (int i = 0; i < gameData.planets.Count; ++i)
        {
            SavedGame.Planet    p = gameData.planets[i];

            p.locked = false;
        }
    }
}

//////////////////////////////////////////////////////////////////////////
//////////////////////////////////////////////////////////////////////////

public class   ActionBuild : IActionBarAction
{
    public ActionData.Action    action;

    public ActionBuild(ActionData.Action src)
    {
        action = src;
    }

    public override void  Do()
    {
        Debug.Log(string.Format("ActionBuild: {0}", action.build));

        // The build is not paid for here; this only hands the action to PlayerController's
        // placement mode.
        PlayerController.Instance.BeginPlacing(action);
    }

    public override string  GetDescription()
    {
        // The description is the action text, a newline, then the formatted cost list.
        return string.Format("{0}\n{1}", action.desc, ActionCostString(action));
    }

    public override bool IsActive()
    {
        return false;
    }

    public override bool IsEnabled()
    {
        return true;
    }

    private string ActionCostString(ActionData.Action action)
    {
        // A cost of {ore: 10, crystal: 2} becomes "ORE: 10, CRYSTAL: 2", in the cost collection's
        // enumeration order; an empty cost gives an empty line.
        string s = "";
        foreach (var kvp in action.cost)
        {
            if (s.Length > 0)
            {
                s += ", ";
            }
            s += string.Format("{0}: {1}", kvp.Key.ToUpper(), kvp.Value);
        }

        return s;
    }   
}

//////////////////////////////////////////////////////////////////////////
public class   ActionCancelConstruction : IActionBarAction
{
    public ActionData.Action    action;

    public ActionCancelConstruction(ActionData.Action src)
    {
        action = src;
    }

    public override void  Do()
    {
        Debug.Log("ActionCancelConstruction");

        PlayerController.Instance.CancelConstruction();
    }

    public override string  GetDescription()
    {
        return string.Format("{0}\n{1}", action.desc, ActionCostString(action));
    }

    public override bool IsActive()
    {
        return false;
    }

    public override bool IsEnabled()
    {
        return true;
    }

    private string ActionCostString(ActionData.Action action)
    {
        string          s = "";
        // The listed amounts come from the selected unit's Constructable build_action, not from
        // this action's own cost, so the text shows what that building's build action cost.
        Unit            unit = PlayerController.Instance.SelectedUnit;
        // The null checks rely on Unity object truthiness, so a destroyed unit counts as no
        // selection.
        Constructable   cons = unit ? unit.GetComponent<Constructable>() : null;

        if (cons)
        {
            foreach (var kvp in cons.build_action.cost)
            {
                if (s.Length > 0)
                {
                    s += ", ";
                }
                s += string.Format("{0}: {1}", kvp.Key.ToUpper(), kvp.Value);
            }
        }
        else
        {
            // With no selected unit, or one without a Constructable, the text says no refund.
            s = "<No Refund>";
        }

        return s;
    }
}

//////////////////////////////////////////////////////////////////////////
public class   ActionEvacuate : IActionBarAction
{
    public ActionData.Action    action;

    public ActionEvacuate(ActionData.Action src)
    {
        action = src;
    }

    public override void  Do()
    {
        // Each press flips the current evacuation state.
        bool    evac = !PlayerController.Instance.Evacuating;

        Debug.LogFormat("ActionEvacuate {0}", evac);

        PlayerController.Instance.Evacuate(evac);
    }

    public override string  GetDescription()
    {
        // While the ship is locked down, the normal description is replaced by this message, and
        // IsEnabled also returns false.
        if (PlayerController.Instance.ship.IsLockedDown)
        { 
            return "ERROR... ERROR...\n\nSomething is interfering with ship systems...";
        }

        return action.desc;
    }

    public override bool IsActive()
    {
        return PlayerController.Instance.Evacuating;
    }

    public override bool IsEnabled()
    {
        return !PlayerController.Instance.ship.IsLockedDown;
    }
}

//////////////////////////////////////////////////////////////////////////
public class   ActionHunkerDown : IActionBarAction
{
    public ActionData.Action    action;

    public ActionHunkerDown(ActionData.Action src)
    {
        action = src;
    }

    public override void  Do()
    {
        // The new state is the opposite of what IsActive reports, which is read from the first
        // eligible agent only, so if that defender is hunkered, every eligible selected defender
        // is set to stand up.
        bool    down = !IsActive();

        foreach (Unit unit in PlayerController.Instance.Selected)
        {
            AgentController agent = unit.GetComponent<AgentController>();

            // An agent is eligible only if it is a Defender and not mid mode swap; other selected
            // units are skipped.
            if (agent && !agent.ModeSwapping && (agent.CurrentMode == AgentController.Mode.Defender))
            {
                agent.HunkerDown = down;
            }
        }
    }

    public override string  GetDescription()
    {
        return action.desc;
    }

    public override bool IsActive()
    {
        foreach (Unit unit in PlayerController.Instance.Selected)
        {
            AgentController agent = unit.GetComponent<AgentController>();

            if (agent && !agent.ModeSwapping && (agent.CurrentMode == AgentController.Mode.Defender))
            {
                return agent.HunkerDown;
            }
        }

        // With no eligible agent selected, the action shows as inactive.
        return false;
    }

    public override bool IsEnabled()
    {
        return true;
    }
}

//////////////////////////////////////////////////////////////////////////
public class   ActionLaunch : IActionBarAction
{
    public ActionData.Action    action;

    public ActionLaunch(ActionData.Action src)
    {
        action = src;
    }

    public override void  Do()
    {
        Debug.LogFormat("ActionLaunch {0}", PlayerController.Instance.Evacuating);

        // Launch is only forwarded while evacuating, which matches IsEnabled.
        if (PlayerController.Instance.Evacuating)
        {
            PlayerController.Instance.Launch();
        }
    }

    public override string  GetDescription()
    {
        return action.desc;
    }

    public override bool IsActive()
    {
        return false;
    }

    public override bool IsEnabled()
    {
        return PlayerController.Instance.Evacuating;
    }
}

//////////////////////////////////////////////////////////////////////////
public class   ActionScuttleConstruction : IActionBarAction
{
    public ActionData.Action    action;

    public ActionScuttleConstruction(ActionData.Action src)
    {
        action = src;
    }

    public override void    Do()
    {
        // The first deconstructable unit decides the toggle, and every later one is set to match
        // it. Selected units with mixed marks therefore all end up the same instead of each
        // flipping on its own.
        bool    hasFirst = false;
        bool    toggle = false;

        foreach (Unit unit in PlayerController.Instance.Selected)
        {
            Health  health = unit.GetComponent<Health>();

            if (health && health.CanBeDeconstructed)
            {
                if (!hasFirst)
                {
                    toggle = !health.MarkForScuttle;

                    hasFirst = true;
                }

                health.MarkForScuttle = toggle;
            }
        }
    }

    public override string  GetDescription()
    {
        return action.desc;
    }

    public override bool IsActive()
    {
        foreach (Unit unit in PlayerController.Instance.Selected)
        {
            Health  health = unit.GetComponent<Health>();

            if (health && health.CanBeDeconstructed)
            {
                // As in Do, only the first deconstructable selected unit decides the reported
                // state.
                return health.MarkForScuttle;
            }
        }

        return false;
    }

    public override bool IsEnabled()
    {
        return true;
    }
}

//////////////////////////////////////////////////////////////////////////
public abstract class IActionBarAction
{
    /// <summary>
    /// Do runs the command, GetDescription supplies its text, IsEnabled says whether it can be used
    /// now, and IsActive says whether its toggle is currently on.
    /// </summary>
    public abstract void    Do();
    public abstract string  GetDescription();
    public abstract bool    IsEnabled();
    public abstract bool    IsActive();
}
