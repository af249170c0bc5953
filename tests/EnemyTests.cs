/*
 * Exercises enemy behaviour on a landed Planet scene in EnemyTests and on the boss planet in
 * BossTests. Planet fields in the saved game are set before Land, so the scene is generated with
 * dens, guards, poison, pods or a boss. Threat is pushed through SpawnController.AddThreat, and
 * waves are counted from log lines that begin with "Wave". Enemies are found by scanning the
 * scene; leashed ones are guards, and unleashed ones belong to waves. Timed checks put an event
 * between two waits, which fixes its expected moment from both sides.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 18: threat and waves, creatures, guards and hazards.
/// </summary>
public class EnemyTests : CrewHost
{
    /// <summary>
    /// Finds the active EnemyController components in the scene, guards and wave members alike;
    /// callers split them by leash.
    /// </summary>
    static EnemyController[] Enemies()
    {
        return Object.FindObjectsOfType<EnemyController>();
    }

    [Fact]
    public void ThreatSendsAWaveFromEveryDenAtTheShip()
    {
        // Level 2 is set before Land so that the generated map has dens and guards.
        Game.Instance.gameData.planets[0].level = 2;
        Land();
        // dens and before are read before any threat is added, so all growth after the wave can be
        // put down to it.
        int dens = Spawner.instances.Count;
        int before = Enemies().Length;

        SpawnController.Instance.AddThreat(400f);
        Assert.Contains(log, l => l.StartsWith("Wave at threat"));
        Input("wait 2.1");
        EnemyController[] bugs = Enemies().Where(e => !e.leash).ToArray();
        // Each den spawns two, so with 3 dens and 2 enemies before, 2 + 3 * 2 = 8 are expected;
        // the fresh members wait idle.
        Assert.Equal(before + dens * 2, Enemies().Length);
        Assert.All(bugs, b => Assert.True(b.idle));

        // Three seconds after the last one spawned, the wave leaves together for the ship.
        Input("wait 3");
        Assert.All(bugs, b => Assert.False(b.idle));
        Vector3 ship = PlayerController.Instance.ship.transform.position;
        // Each wave member is either heading to within 12 of the ship or has already picked up a
        // target.
        Assert.All(bugs, b => Assert.True((b.GetComponent<HexGridAgent>().destination - ship).magnitude < 12f || b.GetComponent<Targeter>().Target));
    }

    [Fact]
    public void WavesFollowTheThresholdsAndRepeat()
    {
        Land();
        SpawnController spawn = SpawnController.Instance;
        // Threat is topped up to exactly 299, one short of the first threshold; adding 1 reaches
        // 300 and logs a single wave of two bugs.
        spawn.AddThreat(299f - spawn.Threat);
        Assert.DoesNotContain(log, l => l.StartsWith("Wave"));
        spawn.AddThreat(1f);
        Assert.Single(log, l => l.StartsWith("Wave at threat 300: Enemies/Bug x2"));

        // Past the last wave it comes again every 250.
        spawn.AddThreat(600f);
        // 600 more takes threat from 300 to 900 and brings the wave count to four; 249 more
        // reaches 1149 with no wave, and 1 more reaches 1150, the fifth, of worms.
        Assert.Equal(4, log.Count(l => l.StartsWith("Wave")));
        spawn.AddThreat(249f);
        Assert.Equal(4, log.Count(l => l.StartsWith("Wave")));
        spawn.AddThreat(1f);
        Assert.Contains("Enemies/Worm x2", log.Last(l => l.StartsWith("Wave")));

        // With DebugNoSpawn set, 1000 more threat, up to 2150, logs no wave, and the count stays
        // at five.
        Game.Instance.DebugNoSpawn = true;
        spawn.AddThreat(1000f);
        Assert.Equal(5, log.Count(l => l.StartsWith("Wave")));
    }

    [Fact]
    public void ASpawnerReleasesItsWaveAsOneGroup()
    {
        Land();
        Spawner den = Spawner.instances[0];
        // The three bugs come out over time: two by 2.1 seconds and the third by 4.1, with all
        // three still idle once it is out.
        den.Spawn("Enemies/Bug", 3);
        Input("wait 2.1");
        Assert.Equal(2, Enemies().Count(e => !e.leash));
        Input("wait 2");
        EnemyController[] wave = Enemies().Where(e => !e.leash).ToArray();
        Assert.Equal(3, wave.Length);
        Assert.All(wave, e => Assert.True(e.idle));

        // One of them dies while it idles, and a new order comes before the next tick: the new
        // order spawns whole, and the rest of the wave still leaves.
        Object.Destroy(wave[0].gameObject);
        // Object.Destroy takes effect at the end of the frame, so the dead member is gone before
        // the new order's spawns are counted.
        den.Spawn("Enemies/Bug", 2);
        Input("wait 2.5");
        // Two survivors plus two new bugs make 4 unleashed enemies.
        Assert.Equal(4, Enemies().Count(e => !e.leash));
        Input("wait 3");
        // Skip(1) leaves out the destroyed member.
        Assert.All(wave.Skip(1), e => Assert.False(e.idle));
    }

    [Fact]
    public void GuardsStayOnTheirLeashAndCreaturesHunt()
    {
        Game.Instance.gameData.planets[0].level = 2;
        Land();
        EnemyController[] guards = Enemies();
        // Every enemy found right after landing on level 2 is a leashed guard, between one and
        // four of them.
        Assert.InRange(guards.Length, 1, 4);
        Assert.All(guards, g => Assert.True(g.leash));

        EnemyController guard = guards[0];
        Vector3 home = guard.leashPos;
        // Over four 2-second checks, whenever the guard has no target, its destination must lie
        // within the mean of its wander distances plus 2 of leashPos; with a target it may leave
        // that range.
        for (int i = 0; i < 4; i++)
        {
            Input("wait 2");
            if (!guard.GetComponent<Targeter>().Target)
            {
                Assert.True((guard.GetComponent<HexGridAgent>().destination - home).magnitude <= (guard.minWanderDist + guard.maxWanderDist) / 2f + 2f);
            }
        }

        // A free creature with nothing in range heads for the nearest crew; in range, it chases.
        AgentController crew = Crew(0);
        // Spawning is switched off, so the bug placed 12 from the crew is the only free creature.
        SpawnController.Instance.enabled = false;
        GameObject bug = Object.Instantiate(Resources.Load<GameObject>("Enemies/Bug"), InSight(crew.transform.position, 12f), Quaternion.identity);
        Input("wait 0.2");
        Vector3 heading = bug.GetComponent<HexGridAgent>().destination;
        // With nothing in range, after 0.2 seconds its destination lies within 3 of some crew
        // member.
        Assert.Contains(PlayerController.Instance.Agents, a => (heading - a.transform.position).magnitude < 3f);
        Input("wait 3");
        Assert.NotNull(bug.GetComponent<Targeter>().Target);
        Input("wait 3");
        // Six seconds in, the bug has a target and some crew member is below the full 20 health.
        Assert.Contains(PlayerController.Instance.Agents, a => a.Health.currentHealth < 20);
    }

    [Fact]
    public void PoisonHurtsTheCrewAndMeteorsFall()
    {
        Game.Instance.gameData.planets[0].poison = true;
        Land();
        PlanetController.Instance.ForceMeteors = true;
        // Health holds at 20 through 14.5 seconds and reads 17 by 15, so the first poison hit, of
        // 3, falls between them.
        Input("wait 14.5");
        Assert.Equal(20, Crew(0).Health.currentHealth);
        Input("wait 0.5");
        Assert.Equal(17, Crew(0).Health.currentHealth);

        Input("wait 36");
        // After 36 more seconds of forced meteors, the debug count stays under 3 and at least one
        // bomb detonation sound has played.
        Assert.True(PlanetController.Instance.DebugSpawnCount < 3);
        Assert.Contains("event:/Creatures/Bomb/Bomb_detonate", FMODUnity.RuntimeManager.Played);
    }

    [Fact]
    public void BombsHitOnlyTaggedTargetableUnits()
    {
        Land();
        AgentController crew = Crew(0);
        crew.CurrentMode = Crew(1).CurrentMode = AgentController.Mode.Medic;
        Input("wait 0.5");
        Vector3 at = crew.transform.position + new Vector3(1f, 0f, 0f);
        // The creature dummy keeps the Enemy tag; the building dummy is tagged Player, with 10
        // health, Repair healing and a build started.
        Unit creature = Dummy(crew.transform.position + new Vector3(0f, 0f, 1f));
        Unit building = Dummy(crew.transform.position + new Vector3(-1f, 0f, 0f), 10, "Player");
        building.health.healType = Health.HealType.Repair;
        building.health.StartBuild();

        GameObject meteor = Object.Instantiate(Prefabs.Meteor, at, Quaternion.identity);
        // The meteor is placed 1 away from the crew: no damage at 3.9 seconds, and 5 damage by
        // 4.1.
        Input("wait 3.9");
        Assert.Equal(20, crew.Health.currentHealth);
        Input("wait 0.2");
        Assert.Equal(15, crew.Health.currentHealth);
        Assert.Equal(100, creature.health.currentHealth);
        // The Enemy-tagged creature keeps all 100 health, and the building reads 0 health but is
        // not dead.
        Assert.Equal(0, building.health.currentHealth);
        Assert.False(building.health.IsDead);
        Input("wait 0.1");
        // Unity's overloaded == reports a destroyed object as null, so this checks that the meteor
        // is gone by 4.2 seconds.
        Assert.True(meteor == null);
    }

    [Fact]
    public void APodRescuesCrewWhileThereIsRoom()
    {
        // One pod is requested before Land; with the two starting crew there is room, so 0.1
        // seconds in it is marked for scuttling.
        Game.Instance.gameData.planets[0].pods = 1;
        Land();
        CrashedEscapePod pod = Object.FindObjectOfType<CrashedEscapePod>();
        Assert.NotNull(pod);
        Health health = pod.GetComponent<Health>();
        Input("wait 0.1");
        Assert.True(health.MarkForScuttle);

        // With four crew there is no room: the pod is left alone, its icon greyed and shown.
        Crew(0).CurrentMode = AgentController.Mode.Engineer;
        // Two extra agents bring the crew to four, which unmarks the pod; destroying them restores
        // the mark.
        GameObject[] extra = { Object.Instantiate(Prefabs.Agent), Object.Instantiate(Prefabs.Agent) };
        Input("wait 0.1");
        Assert.False(health.MarkForScuttle);
        Assert.True(pod.transform.Find("EngineerIcon").gameObject.activeSelf);
        foreach (GameObject go in extra) Object.Destroy(go);
        Input("wait 0.1");
        Assert.True(health.MarkForScuttle);

        // An engineer taking it apart frees a crew member.
        Crew(0).Warp(InSight(pod.transform.position, 3f));
        // Warped to within 3 of the pod, the engineer has six seconds to destroy it, log the
        // rescue and bring the crew to three.
        Input("wait 6");
        Assert.True(health.IsDead);
        Assert.Contains(log, l => l.StartsWith("Rescued agent mode"));
        Assert.Equal(3, PlayerController.Instance.Agents.Count);
    }

    [Fact]
    public void WormsTravelUndergroundAndComeUpToStrike()
    {
        Land();
        GameObject go = Object.Instantiate(Resources.Load<GameObject>("Enemies/Worm"), InSight(Crew(0).transform.position, 5f), Quaternion.identity);
        GameObject model = go.transform.Find("Model").gameObject;
        Input("wait 0.3");
        // 0.3 seconds after spawning 5 from the crew, the worm is underground: thin collider,
        // physics on, model hidden.
        Assert.Equal(0.1f, go.GetComponent<CapsuleCollider>().radius);
        Assert.False(go.GetComponent<Rigidbody>().isKinematic);
        Assert.False(model.activeSelf);

        // Waits in 0.05-second steps, at most 100 of them or 5 seconds, until the model shows as
        // the worm surfaces.
        for (int i = 0; i < 100 && !model.activeSelf; i++) Input("wait 0.05");
        Assert.Contains(PlayerController.Instance.Agents, a => a.Health.currentHealth < 20);
        Assert.Contains("event:/Creatures/Worm/Worm_attack", FMODUnity.RuntimeManager.Played);
        // Once surfaced, the collider widens to 0.6 and the body turns kinematic.
        Assert.Equal(0.6f, go.GetComponent<CapsuleCollider>().radius);
        Assert.True(go.GetComponent<Rigidbody>().isKinematic);
    }
}

/// <summary>
/// Job 19: the boss planet.
/// </summary>
public class BossTests : CrewHost
{
    /// <summary>
    /// Returns a FinalBoss found in the scene, so after the escape it finds the second-phase boss.
    /// </summary>
    FinalBoss Boss()
    {
        return Object.FindObjectOfType<FinalBoss>();
    }

    [Fact]
    public void TheBossHoldsTheShipUntilItIsBeaten()
    {
        SavedGame.Planet planet = Game.Instance.gameData.planets[0];
        planet.boss = true;
        planet.level = 5;
        Land();
        // DebugNoSpawn is set right after Land, so threat logs no waves during the fight, as
        // WavesFollowTheThresholdsAndRepeat shows.
        Game.Instance.DebugNoSpawn = true;
        Ship ship = PlayerController.Instance.ship;
        Assert.True(ship.IsLockedDown);
        // The evacuate action is built from its data entry and reports disabled while the ship is
        // locked down.
        Assert.False(new ActionEvacuate(Game.ActionData.Actions["evacuate"]).IsEnabled());

        // The boss lays a trail of markers to the ship.
        FinalBoss boss = Boss();
        Assert.True(boss.allowEscape);
        Assert.Equal(0.5f, boss.escapeThreshold);
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "BossMarker(Clone)");

        // Below half health it escapes, and comes back for the second phase.
        boss.GetComponent<Health>().TakeDamage(101);
        Input("wait 0.1");
        Assert.Contains("FinalBoss.Escape", log);
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "BossMarker(Clone)");
        // After 0.6 more seconds the escape completes and a new FinalBoss instance takes its place
        // with escape off, while the ship stays locked.
        Input("wait 0.6");
        Assert.Contains("FinalBoss.OnEscapeComplete", log);
        FinalBoss second = Boss();
        Assert.NotSame(boss, second);
        Assert.False(second.allowEscape);
        Assert.True(ship.IsLockedDown);

        // 1000 damage ends the second phase; 2.1 seconds later the defeat is logged and the
        // lockdown lifted.
        second.GetComponent<Health>().TakeDamage(1000);
        Input("wait 2.1");
        Assert.Contains("Boss defeated", log);
        Assert.False(ship.IsLockedDown);

        // With the ship free, evacuating and launching ends in the Victory scene instead of
        // LevelEnd.
        Input("click Evacuate", "wait 5", "click Launch", "wait 0.1");
        Assert.Equal("Victory", UnityHost.ActiveScene);
    }
}
