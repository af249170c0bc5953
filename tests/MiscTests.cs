/*
 * Checks sounds and music, controller icons, the minimap, ground blockers, turrets, the fog
 * camera's replacement shader and the upgrades given to built units, mostly after Land puts a crew
 * on a planet. Sound checks read FMODUnity.RuntimeManager.Played, the ordered list of event paths
 * started so far, and each emitter's playing state. Grid checks count flagged cells before and
 * after a component is enabled or disabled. Crew(n), Dummy and InSight supply and place the units
 * under test.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 21, 23 and 25: unit sounds and music, input icons, and the remaining components.
/// </summary>
public class MiscTests : CrewHost
{
    [Fact]
    public void UnitsAndMusicSoundDuringALevel()
    {
        UnityHost.LoadScene("MainMenu");
        Input("wait 0.1");
        // Menu music is the only event at the menu, and Assert.Single with a value then checks
        // that moving on to Options does not start it a second time.
        Assert.Equal(new[] { "event:/Music/Menu" }, RuntimeManager.Played);
        UnityHost.LoadScene("Options");
        Input("wait 0.1");
        Assert.Single(RuntimeManager.Played, "event:/Music/Menu");

        // A visit stops the menu music, and the planet's starts.
        UnityHost.LoadScene("Overworld");
        // The Open layout is set before the planet is clicked, so the visit lands on that layout.
        Game.Instance.gameData.planets[0].layout = SavedGame.Layout.Open;
        Input("wait 0.1", "click Planet0", "wait 0.3");
        Assert.Contains("event:/Music/Planet", RuntimeManager.Played);
        AgentController agent = Crew(0);
        FMODUnity.StudioEventEmitter move = agent.transform.Find("MoveSound").GetComponent<FMODUnity.StudioEventEmitter>();
        // The move emitter's event is built from the crew prefix and the current biome's ground
        // name.
        Assert.Equal("event:/Movement/CrewMove_" + Game.Instance.currentPlanetBiomeData.ground, move.Event);
        // A destination 5 units away gives a walk long enough for the move loop to be playing
        // after 0.3 seconds and stopped within the next 4.
        agent.SetDestination(InSight(agent.transform.position, 5f));
        Input("wait 0.3");
        Assert.True(move.IsPlaying());
        // The walk steps on the planet's ground.
        Assert.Equal(2, RuntimeManager.Played.Count(p => p == "event:/Movement/CrewWalk_" + Game.Instance.currentPlanetBiomeData.ground));
        // Footsteps are also logged with the name of the calling object, Agent(Clone).
        Assert.Contains(log, l => l.StartsWith("FootStep called by Agent(Clone)"));
        Input("wait 4");
        Assert.False(move.IsPlaying());

        // Changing mode plays the accept event, which becomes the newest entry in the played list.
        agent.SwapMode(AgentController.Mode.Medic);
        Assert.Equal("event:/Crew/Crew_accept", RuntimeManager.Played.Last());
    }

    [Fact]
    public void SoundPathsComeFromTheSetAndTheGround()
    {
        Land();
        UnitSounds crew = Crew(0).Unit.sounds;
        string ground = Game.Instance.currentPlanetBiomeData.ground;
        // Effect paths resolve per key. A plain key maps to a fixed event, ground-dependent keys
        // such as move end in the ground name, and an unknown key such as taunt gives null rather
        // than a path.
        Assert.Equal("event:/Crew/Crew_accept", crew.GetEffectPath("accept"));
        Assert.Equal("event:/Movement/CrewMove_" + ground, crew.GetEffectPath("move"));
        Assert.Null(crew.GetEffectPath("taunt"));

        Unit creature = Dummy(Crew(0).transform.position + new Vector3(1f, 0f, 0f));
        // A creature's set uses the creature folders, and its splat also ends in the ground name.
        Assert.Equal("event:/Creatures/Creature/Creature_hit", creature.sounds.GetEffectPath("attack_contact"));
        Assert.Equal("event:/Creatures/Splat_" + ground, creature.sounds.GetEffectPath("splat"));

        // PlaySound resolves the key the same way and starts the event, so the creature walk for
        // step is the last path played.
        creature.sounds.PlaySound("step");
        Assert.Equal("event:/Movement/CreatureWalk_" + ground, RuntimeManager.Played.Last());

        // A key on cooldown stays quiet until its time is up, 0.5 to 1 seconds later.
        creature.sounds.PlaySound("hurt");
        // The second immediate hurt falls inside the cooldown, so only one hurt event is recorded.
        creature.sounds.PlaySound("hurt");
        Assert.Single(RuntimeManager.Played, "event:/Creatures/Creature/Creature_hurt");
        // Waiting 1.05 seconds clears even the longest 1-second cooldown, so the next call plays
        // and the count reaches 2.
        Input("wait 1.05");
        creature.sounds.PlaySound("hurt");
        Assert.Equal(2, RuntimeManager.Played.Count(p => p == "event:/Creatures/Creature/Creature_hurt"));

        // Nothing is heard from under the fog.
        creature.transform.position = new Vector3(500f, 0f, 0f);
        // With the reveal cleared, the creature's spot beside the crew is fogged, so die adds
        // nothing and the played count is unchanged.
        MapController.Instance.FoWGrid.ClearReveal(false);
        creature.transform.position = Crew(0).transform.position;
        int played = RuntimeManager.Played.Count;
        creature.sounds.PlaySound("die");
        Assert.Equal(played, RuntimeManager.Played.Count);
    }

    [Fact]
    public void BugsBuzzWhileTheyMove()
    {
        Land();
        // Disabling the spawner keeps other creatures out, so the only buzz checked is this bug's.
        SpawnController.Instance.enabled = false;
        GameObject bug = Object.Instantiate(Resources.Load<GameObject>("Enemies/Bug"), InSight(Crew(0).transform.position, 12f), Quaternion.identity);
        Input("wait 0.3");
        FMODUnity.StudioEventEmitter buzz = bug.transform.Find("Buzz").GetComponent<FMODUnity.StudioEventEmitter>();
        Assert.Equal("event:/Creatures/Creature/Creature_buzz", buzz.Event);
        Assert.True(buzz.IsPlaying());
        // The Moving parameter is 1 while the bug travels. The 100 damage below is taken as
        // killing it, and the buzz has stopped within 0.1 seconds.
        Assert.Equal(1f, buzz.parameters["Moving"]);
        bug.GetComponent<Health>().TakeDamage(100);
        Input("wait 0.1");
        Assert.False(buzz.IsPlaying());
    }

    [Fact]
    public void InputIconsFollowTheDeviceInUse()
    {
        ControllerIconMapDefinition icons = Resources.Load<ControllerIconMapDefinition>("Input/ControllerIcons");
        Player player = Game.Player;
        // One list is reused for every query, and each assertion sees only the icons from the call
        // just made.
        List<InputIcon> found = new List<InputIcon>();

        // Keyboard and mouse together: a key pair for panning, both mouse wheel and key for zoom.
        Assert.True(icons.GetIconsForAction((int)PlayerController.Actions.CameraX, player, found));
        Assert.Equal(new[] { 1, 4 }, found.Select(i => i.InputId));
        icons.GetIconsForAction((int)PlayerController.Actions.ZoomIn, player, found);
        Assert.Equal(new[] { 17, 20 }, found.Select(i => i.InputId));

        // A gamepad with no map of its own goes through the template to the generic icons.
        player.controllers.lastActiveController = Controls.Gamepad("Pad", System.Guid.NewGuid());
        icons.GetIconsForAction((int)PlayerController.Actions.Select, player, found);
        Assert.Equal("icon-6", found.Single().sprite.name);
        // The log line names the device, showing which route the lookup took.
        Assert.Contains(log, l => l.StartsWith("Using generic gamepad template for: Pad"));

        // One with its own map uses its own element ids.
        player.controllers.lastActiveController = Controls.Gamepad("KnownPad", Controls.KnownPadGuid);
        icons.GetIconsForAction((int)PlayerController.Actions.Select, player, found);
        Assert.Equal("icon-106", found.Single().sprite.name);
        Assert.Contains(log, l => l.StartsWith("Found gamepad specific icon map: KnownPad"));

        // An action with nothing bound shows nothing.
        Assert.False(icons.GetIconsForAction((int)PlayerController.Actions.DragPan, player, found));
    }

    [Fact]
    public void TheMinimapShowsUnitsWhereTheyAre()
    {
        Land();
        MinimapPanel minimap = Object.FindObjectOfType<MinimapPanel>();
        UnityEngine.UI.Image[] icons = minimap.GetComponentsInChildren<UnityEngine.UI.Image>();
        // Every Minimappable gets one Image on the minimap, and the two green ones are the crew.
        Assert.Equal(Object.FindObjectsOfType<Minimappable>().Length, icons.Length);
        Assert.Equal(2, icons.Count(i => i.color == Color.green));

        Vector3 pos = Crew(0).transform.position;
        // An icon's anchored position is the world x and z scaled by 200 / worldSize; with
        // worldSize 100, a unit at x 25 sits at 50.
        Assert.Contains(icons, i => i.rectTransform.anchoredPosition == new Vector2(pos.x / minimap.worldSize * 200f, pos.z / minimap.worldSize * 200f));

        Object.Destroy(Crew(0).gameObject);
        Input("wait 0.1");
        // Once the destroyed crew member is gone, one green icon remains, so icons follow the
        // lifetime of their units.
        Assert.Equal(1, minimap.GetComponentsInChildren<UnityEngine.UI.Image>().Count(i => i.color == Color.green));
    }

    [Fact]
    public void BlockersMarkTheGroundTheyStandOn()
    {
        Land();
        HexGrid grid = MapController.Instance.GroundGrid;
        Vector3 at = InSight(Crew(0).transform.position, 6f);
        // The ship's own blocker keeps building off its ground.
        int shipBlocked = grid.Cells.Count(c => c.constructionBlocked);
        GameObject go = null;
        UnityHost.Build(() =>
        {
            go = new GameObject("Blocker");
            go.transform.position = at;
            // A radius of 1 covers the centre cell and its six neighbours, the 7 counted below,
            // each both nav-blocked and construction-blocked.
            go.AddComponent<Blocker>().radius = 1;
        });
        Input("wait 0.1");
        HexCell centre = grid.GetCellAtPoint(at);
        Assert.Equal(7, grid.Cells.Count(c => c.navBlocked && c.constructionBlocked));
        Assert.True(centre.navBlocked);

        // Deactivating the object clears every nav block and returns construction blocking to the
        // ship's own count.
        go.SetActive(false);
        Assert.Equal(0, grid.Cells.Count(c => c.navBlocked));
        Assert.Equal(shipBlocked, grid.Cells.Count(c => c.constructionBlocked));

        // With footprint indices it blocks those cells of the spiral, turned with the object.
        UnityHost.Build(() =>
        {
            go = new GameObject("Footprint");
            go.transform.position = at;
            go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            // Under the half turn, footprint index 1 lands on neighbour 1 of the centre while
            // neighbour 4 stays clear. Deactivating clears the centre again.
            go.AddComponent<Blocker>().indices = new[] { 0, 1 };
        });
        Input("wait 0.1");
        // The centre's position in Cells is the base index that GetNeighbourIndex works from.
        int index = grid.Cells.ToList().IndexOf(centre);
        Assert.True(centre.enviroBlock);
        Assert.True(grid.GetCell(grid.GetNeighbourIndex(index, 1)).enviroBlock);
        Assert.False(grid.GetCell(grid.GetNeighbourIndex(index, 4)).enviroBlock);
        go.SetActive(false);
        Assert.False(centre.enviroBlock);
    }

    [Fact]
    public void TurretsAimAtTheirTargetOrSpin()
    {
        Land();
        Vector3 at = InSight(Crew(0).transform.position, 6f);
        Vector3 creatureAt = InSight(at, 5f);
        Turret turret = Object.Instantiate(Resources.Load<GameObject>("Buildings/Turret"), at, Quaternion.identity).GetComponent<Turret>();
        Input("wait 0.1");
        Quaternion start = turret.turret.transform.rotation;
        Input("wait 0.5");
        // When idle, the head spins 12 to 13 degrees in 0.5 seconds, about 24 to 26 degrees a
        // second.
        Assert.InRange(Quaternion.Angle(start, turret.turret.transform.rotation), 12f, 13f);

        // With a creature in range its head turns to it, level with the ground.
        Unit creature = Dummy(creatureAt);
        Input("wait 1");
        Vector3 to = (creature.transform.position - turret.turret.transform.position).normalized;
        // A dot product above 0.99 means the head faces the creature to within a few degrees, and
        // a zero y on forward means it is not tilted.
        Assert.True(Vector3.Dot(turret.turret.transform.forward, to) > 0.99f);
        Assert.Equal(0f, turret.turret.transform.forward.y, 3);
    }

    [Fact]
    public void TheFogCameraSwapsItsShaderWhileEnabled()
    {
        Land();
        ReplacementShaderEffect effect = Object.FindObjectOfType<ReplacementShaderEffect>();
        Camera camera = effect.GetComponent<Camera>();
        // While enabled, the effect gives the camera the FogReveal replacement shader keyed on
        // RenderType. Disabling the effect clears the shader.
        Assert.Equal("Hidden/FogReveal", camera.replacementShader.name);
        Assert.Equal("RenderType", camera.replacementTag);
        effect.enabled = false;
        Assert.Null(camera.replacementShader);
    }

    [Fact]
    public void BuiltTurretsAndHarvestersTakeTheirUpgrades()
    {
        // Upgrades are added before Land, so the buildings spawned afterwards pick them up.
        Game.Instance.gameData.upgrades.UnionWith(new[] { "turret_damage", "turret_health", "engineer_harvester_rate" });
        Land();
        Combat turret = Object.Instantiate(Resources.Load<GameObject>("Buildings/Turret")).GetComponent<Combat>();
        Harvester harvester = Object.Instantiate(Resources.Load<GameObject>("Buildings/Harvester")).GetComponent<Harvester>();
        Input("wait 0.1");
        // With the upgrades, the turret deals 6, starts at 60 health, and the harvester takes 2
        // per harvest.
        Assert.Equal(6, turret.AttackDmg);
        Assert.Equal(60, turret.GetComponent<Health>().startingHealth);
        Assert.Equal(2, harvester.HarvestAmount);

        // Spawned things go under the scene's parents.
        Assert.Same(DynamicParent.Units, Crew(0).transform.parent);
        Assert.Equal(DynamicParent.World, PlayerController.Instance.ship.transform.parent);
    }
}
