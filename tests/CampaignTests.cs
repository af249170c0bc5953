/*
 * Checks options, the campaign save and the overworld through the Game.Instance singleton. Options
 * read from PlayerPrefs are clamped and pushed to the FMOD bus and VCA. A new campaign is
 * generated, then written to SaveGame.dat under saveDir and read back. Visiting a planet unlocks
 * others and loads the Planet scene. ResetGame clears Game's private static instance field by
 * reflection, which the tests use as a fresh start of the program that reads the save file again.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 1 to 3: options, the campaign and its save, and the choice of a planet.
/// </summary>
public class CampaignTests : Host
{
    string SavePath { get { return Path.Combine(saveDir, "SaveGame.dat"); } }

    [Fact]
    public void OptionsLoadClampedSaveAndReachTheBuses()
    {
        // Each stored value lies outside its range: 1.4 loads as 1, -1 loads as 0, and a UI scale
        // of 2 loads as MAX_UISCALE. Sound volume is never stored, so it keeps 0.7.
        PlayerPrefs.SetFloat("Volume_Master", 1.4f);
        PlayerPrefs.SetFloat("Volume_Music", -1f);
        PlayerPrefs.SetFloat("UI_Scale", 2f);
        PlayerPrefs.Save();

        Game game = Game.Instance;
        Assert.Equal(1f, game.masterVolume);
        Assert.Equal(0f, game.musicVolume);
        Assert.Equal(0.7f, game.soundVolume);
        Assert.Equal(Game.MAX_UISCALE, game.uiScale);
        // The clamped master volume reaches the root bus and the music volume reaches the music
        // VCA, so loading also applies the values, not just stores them.
        Assert.Equal(1f, FMODUnity.RuntimeManager.GetBus("bus:/").volume);
        Assert.Equal(0f, FMODUnity.RuntimeManager.GetVCA("vca:/music").volume);

        // Out-of-range values set between load and save are clamped on the way out.
        game.soundVolume = 3f;
        game.uiScale = 0.1f;
        game.edgePanSpeed = 0.25f;
        game.SaveOptions();
        // ResetOptions puts edge-pan speed back to 0.5, so reading 0.25 after LoadOptions proves
        // that the value came from the save and not from memory.
        game.ResetOptions();
        Assert.Equal(0.5f, game.edgePanSpeed);
        game.LoadOptions();
        Assert.Equal(1f, game.soundVolume);
        Assert.Equal(Game.MIN_UISCALE, game.uiScale);
        Assert.Equal(0.25f, game.edgePanSpeed);
    }

    [Fact]
    public void NewCampaignSavesAndLoadsBack()
    {
        // CreateDirectory makes sure saveDir exists before the file is written. The file holds a
        // visit count but no planets.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(saveDir).FullName, "SaveGame.dat"), "planetsVisited: 3\n");

        // A save without planets counts as none: a new campaign, and the file is gone.
        Game game = Game.Instance;
        Assert.False(game.hasSaveData);
        Assert.False(File.Exists(SavePath));
        Assert.Equal(50, game.gameData.resources["ore"]);
        Assert.Equal(5, game.gameData.resources["crystal"]);
        Assert.Equal(new[] { AgentController.Mode.Defender, AgentController.Mode.Defender }, game.gameData.units);
        Assert.Equal(1, game.gameData.maxOpenTier);
        Assert.Same(game.gameData.planets[0], game.currentPlanet);

        var planets = game.gameData.planets;
        // Each planet's index equals its position in the list, which Visit, lastPlanet and links
        // rely on.
        Assert.All(planets, p => Assert.Equal(planets.IndexOf(p), p.index));
        Assert.All(planets, p => Assert.True((int)p.biome < SavedGame.BIOME_GEN_MAX && (int)p.layout < SavedGame.LAYOUT_GEN_MAX));
        Assert.All(planets.Where(p => p.tier > 1), p => Assert.NotEmpty(p.links));
        // Every link from a planet above tier 1 points to a planet exactly one tier lower.
        Assert.All(planets.Where(p => p.tier > 1), p => Assert.All(p.links, l => Assert.Equal(p.tier - 1, planets[l].tier)));
        Assert.Single(planets, p => p.boss);
        // At the start, exactly the tier-1 planets are unlocked.
        Assert.All(planets, p => Assert.Equal(p.tier > 1, p.locked));
        // Five generated maps are pooled, so the check passes when any one of them has a wormhole.
        // Every wormhole must sit above tier 1 and never on the boss planet.
        var generated = Enumerable.Range(0, 5).SelectMany(i => OverworldGenerator.Generate()).ToList();
        Assert.Contains(generated, p => p.wormhole);
        Assert.All(generated.Where(p => p.wormhole), p => Assert.True(p.tier > 1 && !p.boss));

        // Planet 2 and one upgrade are set before saving, so the reload can show both came back.
        game.gameData.lastPlanet = 2;
        game.gameData.upgrades.Add("medic_rate");
        game.Save();
        Assert.True(game.hasSaveData);

        // A second start of the program finds the save and puts the player back on planet 2.
        ResetGame();
        Game loaded = Game.Instance;
        Assert.True(loaded.hasSaveData);
        Assert.Equal(2, loaded.currentPlanet.index);
        // The loaded planets have the same names in the same order, so the map is read from the
        // save rather than generated anew.
        Assert.Equal(planets.Select(p => p.name), loaded.gameData.planets.Select(p => p.name));
        Assert.True(loaded.HasUpgrade("medic_rate"));
        Assert.False(loaded.HasUpgrade("turret_damage"));

        // A save that can't be read starts a new campaign in memory and stays on disk.
        File.WriteAllText(SavePath, "planets: 3\n");
        ResetGame();
        Assert.False(Game.Instance.hasSaveData);
        Assert.Contains(log, l => l.StartsWith("ERROR LOADING GAME"));
        Assert.True(File.Exists(SavePath));
    }

    [Fact]
    public void VisitUnlocksNeighboursAndLinkedPlanetsAndLoadsThePlanet()
    {
        Game game = Game.Instance;
        var planets = game.gameData.planets;
        SavedGame.Planet start = planets.First(p => p.tier == 2);
        SavedGame.Planet lower = planets.First(p => p.tier == 1);
        // The tier-1 planet is locked by hand. It is neither a same-tier neighbour nor a linked
        // planet of the tier-2 start, so it must stay locked, which shows that Visit unlocks only
        // what it should.
        lower.locked = true;

        game.Visit(start);
        // One frame is stepped before checking, so the scene change requested by Visit has taken
        // place.
        UnityHost.Step();

        Assert.Equal("Planet", UnityHost.ActiveScene);
        Assert.Same(start, game.currentPlanet);
        Assert.Equal(start.index, game.gameData.lastPlanet);
        Assert.Equal(1, start.visited);
        Assert.Equal(1, game.gameData.planetsVisited);
        foreach (SavedGame.Planet p in planets.Where(p => p != start))
        {
            // For example, if the start is a tier-2 planet with index 5, the tier-2 planets with
            // index 4 and 6 become unlocked.
            bool neighbour = p.tier == start.tier && System.Math.Abs(p.index - start.index) == 1;
            // Tier-3 planets whose links include the start are also opened by the visit.
            bool linked = p.tier == start.tier + 1 && p.links.Contains(start.index);
            // Tier-1 planets other than the hand-locked one were unlocked from the start and stay
            // that way.
            Assert.Equal(neighbour || linked || p.tier == 1 && p != lower, !p.locked);
        }

        game.DebugUnlockAllPlanets();
        Assert.All(planets, p => Assert.False(p.locked));
    }

    [Fact]
    public void AnomalyAndWarningTexts()
    {
        SavedGame.Planet p = new SavedGame.Planet { pods = 1, hostile = true, poison = true, meteors = true };
        // All four anomalies appear as dash-prefixed lines, each ending in a newline. The warning
        // names only the toxic atmosphere and the meteors, comma-separated.
        Assert.Equal("- DISTRESS BEACON DETECTED\n- ELEVATED HOSTILITY\n- TOXIC ATMOSPHERE\n- METEOR SHOWERS\n", p.GetAnomaliesString());
        Assert.Equal("TOXIC ATMOSPHERE, METEOR SHOWERS", p.GetWarningString());

        p.wormhole = true;
        // A wormhole replaces the whole anomaly list with its single line, which has no trailing
        // newline.
        Assert.Equal("- GRAVIMETRIC DISTORTIONS", p.GetAnomaliesString());
        Assert.Equal("", new SavedGame.Planet().GetAnomaliesString());
        Assert.Equal("", new SavedGame.Planet().GetWarningString());
    }

    [Fact]
    public void OverworldListsUnlockedPlanetsAndVisitsOne()
    {
        var planets = Game.Instance.gameData.planets;
        SavedGame.Planet beacon = planets.First(p => !p.locked);
        // A pod gives this unlocked planet a non-empty anomaly text to compare against its label.
        beacon.pods = 1;
        UnityHost.LoadScene("Overworld");
        Input("wait 0.1");
        // An object named "Planet" plus the index exists exactly for the unlocked planets.
        Assert.All(planets, p => Assert.Equal(p.locked, GameObject.Find("Planet" + p.index) == null));
        Assert.Equal(beacon.GetAnomaliesString(), GameObject.Find("Planet" + beacon.index).transform.Find("Anomalies").GetComponent<UnityEngine.UI.Text>().text);

        // The debug unlock shows the opened planets at once.
        SavedGame.Planet target = planets.First(p => p.locked);
        // The newly unlocked planet can be clicked straight after DebugUnlock, and the click
        // visits it and loads the Planet scene.
        Input("click DebugUnlock", "click Planet" + target.index, "wait 0.1");
        Assert.Same(target, Game.Instance.currentPlanet);
        Assert.Equal("Planet", UnityHost.ActiveScene);
    }

    static void ResetGame()
    {
        // Both flags are needed to reach a private static field. For a static field, SetValue
        // takes null as its target, and the second null clears the field.
        typeof(Game).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    }
}
