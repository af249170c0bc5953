/*
 * Drives the Planet scene through the CrewHost helpers and checks the crew end to end. Land loads
 * a level with two crew. Orders go in either as command lines through Input or as direct calls on
 * AgentController and PlayerController. The assertions read component state, the saved game, the
 * scene name, played sounds and the captured log. Each test starts from the engine Host rebuilds
 * with a fixed random seed, so positions and timings repeat every run. Waits advance game time, so
 * each assertion after one depends on how many seconds have passed.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 4, 13 and 20: the crew under the player's orders, their upgrades, and the end of a level.
/// </summary>
public class CrewTests : CrewHost
{
    [Fact]
    public void TheCrewAreOrderedAboutAndLeaveWithTheShip()
    {
        Land();
        AgentController first = Crew(0);
        Assert.Equal(2, PlayerController.Instance.Agents.Count);

        Select(first);
        Assert.True(first.Selected);
        Assert.True(first.Unit.IsSelected);

        // InSight picks a cell centre about 5 away with both sight and a clear path, so the move
        // order can succeed; the 4-second wait must then bring the agent within 1.5 of it.
        Vector3 target = InSight(first.transform.position, 5f);
        ClickGround(target);
        Input("wait 4");
        Assert.True((first.transform.position - target).magnitude < 1.5f);

        // The 3.1-second wait covers the mode swap, which SwappingModeTakesTimeAndCanBeCancelled
        // shows is still unfinished at 1.5 seconds.
        Input("click Medic", "wait 3.1");
        Assert.Equal(AgentController.Mode.Medic, first.CurrentMode);

        Input("click Evacuate");
        Assert.True(PlayerController.Instance.Evacuating);
        // Launch follows 5 seconds of evacuation; the sorted saved modes show the second crew
        // member kept Defender, and the last SAVE: log line lists the new Medic.
        Input("wait 5", "click Launch", "wait 0.1");
        Assert.Equal("LevelEnd", UnityHost.ActiveScene);
        Assert.Equal(new[] { AgentController.Mode.Defender, AgentController.Mode.Medic }, Game.Instance.gameData.units.OrderBy(m => m));
        Assert.Contains("- Medic", log.Last(l => l.StartsWith("SAVE:")));
        Assert.Equal("Crew: 2\nOre: 50\nCrystal: 5", Find<UnityEngine.UI.Text>("Status").text);
    }

    [Fact]
    public void CrewLeftBehindAreLostAndNoCrewIsAGameOver()
    {
        Land();
        // The crew member is warped 12 away, Evacuate sends the crew off, and SetDestination to
        // its own position holds it there, so at Launch it is still out and only one unit is
        // saved.
        Crew(0).Warp(InSight(Crew(0).transform.position, 12f));
        PlayerController.Instance.Evacuate(true);
        Crew(0).SetDestination(Crew(0).transform.position);
        PlayerController.Instance.Launch();
        Input("wait 0.1");
        Assert.Single(Game.Instance.gameData.units);

        Land();
        // ToArray iterates a copy, so the loop does not depend on whether deaths change Agents;
        // 1000 damage is far above the 20 health the crew show elsewhere.
        foreach (AgentController agent in PlayerController.Instance.Agents.ToArray()) agent.Health.TakeDamage(1000);
        Input("wait 2.5");
        Assert.Equal("GameOver", UnityHost.ActiveScene);
    }

    [Fact]
    public void SwappingModeTakesTimeAndCanBeCancelled()
    {
        Land();
        AgentController agent = Crew(0);
        // combat is held from before the swap, so the same component is checked as disabled during
        // it, re-enabled by the cancel and off again once Harvester takes over.
        Combat combat = agent.Combat;
        agent.SwapMode(AgentController.Mode.Harvester);
        Assert.True(agent.ModeSwapping);
        Assert.False(combat.enabled);
        Input("wait 1.5");
        // Halfway through the swap the mode is still the starting Defender.
        Assert.Equal(AgentController.Mode.Defender, agent.CurrentMode);

        agent.CancelSwapMode();
        Assert.False(agent.ModeSwapping);
        Assert.True(combat.enabled);

        agent.SwapMode(AgentController.Mode.Harvester);
        Input("wait 3.1");
        Assert.Equal(AgentController.Mode.Harvester, agent.CurrentMode);
        Assert.True(agent.GetComponent<Harvester>().enabled);
        Assert.False(combat.enabled);
        Assert.Contains("event:/Crew/Crew_mode_harvester", FMODUnity.RuntimeManager.Played);
    }

    [Fact]
    public void HunkeredDefendersHalveDamageAndHoldStill()
    {
        Land();
        AgentController agent = Crew(0);
        Select(agent);
        Input("click Hunker");
        Assert.True(agent.HunkerDown);
        Assert.True(agent.GetComponent<Rigidbody>().isKinematic);

        // From 20 health, the 5-point hit is expected to land as 2 under the halving, leaving 18.
        agent.Health.TakeDamage(5);
        Assert.Equal(18, agent.Health.currentHealth);

        // The agent is kinematic while hunkered, so a move order clicked 5 away must leave its
        // position unchanged a second later.
        Vector3 before = agent.transform.position;
        ClickGround(InSight(before, 5f));
        Input("wait 1");
        Assert.Equal(before, agent.transform.position);

        Input("click Hunker");
        Assert.False(agent.HunkerDown);
        Assert.Equal(1f, agent.Health.DamageTakenMultiplier);
    }

    [Fact]
    public void EvacuationToggles()
    {
        Land();
        Input("click Evacuate");
        Assert.True(Crew(0).GetComponent<HexGridAgent>().hasPath || Crew(0).Unit.GetDistance(PlayerController.Instance.ship.GetComponent<Unit>()) < 1f);
        // The second click turns evacuation off, so Launch is refused: the scene stays Planet and
        // the log carries the action's description.
        Input("click Evacuate", "click Launch");
        Assert.False(PlayerController.Instance.Evacuating);
        Assert.Equal("Planet", UnityHost.ActiveScene);
        Assert.Contains("Launch is not available: " + Game.ActionData.Actions["launch"].desc, log);
    }

    [Fact]
    public void UpgradesApplyOnceToNewUnits()
    {
        // Upgrades go into the save before Land so the agents the scene creates pick them up.
        foreach (string id in new[] { "defender_damage_3", "defender_damage_1", "health_2", "medic_rate", "build_rate", "harvest_rate" })
        {
            Game.Instance.gameData.upgrades.Add(id);
        }
        Land();
        Input("wait 1");
        AgentController agent = Crew(0);
        // Both damage tiers are owned, yet the expected attack is 3, not 1 + 3: only one tier
        // takes effect.
        Assert.Equal(3, agent.Combat.AttackDmg);
        Assert.Equal(30, agent.Health.startingHealth);
        Assert.Equal(30, agent.Health.currentHealth);
        Assert.Equal(4, agent.GetComponent<Harvester>().HarvestAmount);
        Assert.All(agent.GetComponents<Medic>(), m => Assert.Equal(0.5f, m.HealPeriod));
    }
}
