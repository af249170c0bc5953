/*
 * Checks crew behaviour on a planet: targeting and damage by defenders and turrets, the retarget
 * pause and attack period, medics' healing, harvesting, the health component's rules, pickups,
 * health bars and mode skins. Each test calls Land and places dummy units near a crew member. It
 * then lets time pass with waits and reads health, targets, resource totals and the log.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 14, 15, 17 and 22: combat, healing and harvesting; health; pickups; the crew's skins.
/// </summary>
public class UnitTests : CrewHost
{
    [Fact]
    public void ADefenderShootsACreatureInRange()
    {
        Land();
        AgentController agent = Crew(0);
        Unit creature = Dummy(InSight(agent.transform.position, 4f));
        Input("wait 0.3");
        // Within 0.3 seconds the creature 4 units away is the target, but no damage has landed
        // yet.
        Assert.Same(creature, agent.Targeter.Target);
        Assert.Equal(100, creature.health.currentHealth);

        Input("wait 3");
        // Three seconds of fire take between 2 and 10 health off the 100.
        Assert.InRange(creature.health.currentHealth, 90, 98);
        Assert.Contains("event:/Creatures/Creature/Creature_hurt", FMODUnity.RuntimeManager.Played);

        // A target out of sight or range is lost.
        creature.transform.position = InSight(agent.transform.position, 30f);
        Input("wait 0.5");
        Assert.Null(agent.Targeter.Target);
    }

    [Fact]
    public void ATurretsShellHurtsOnArrival()
    {
        Land();
        Vector3 at = InSight(Crew(0).transform.position, 6f);
        Object.Instantiate(Resources.Load<GameObject>("Buildings/Turret"), at, Quaternion.identity);
        Unit creature = Dummy(InSight(at, 7f));
        // Waits in 0.05-second steps, up to 20 times, until a shell exists, so the full-health
        // check happens before impact.
        for (int i = 0; i < 20 && !Object.FindObjectOfType<Projectile>(); i++) Input("wait 0.05");
        Assert.NotNull(Object.FindObjectOfType<Projectile>());
        Assert.Equal(100, creature.health.currentHealth);

        Input("wait 0.5");
        // The shell's 3 damage lands on arrival, taking 100 to 97, and the log names the shell and
        // the amount.
        Assert.Equal(97, creature.health.currentHealth);
        Assert.Contains("TurretShell(Clone) hit Dummy for 3", log);
    }

    [Fact]
    public void CombatWaitsOutTheRetargetPauseAndNeedsAPeriod()
    {
        Land();
        AgentController agent = Crew(0);
        // With a 1.5-second retarget pause, the agent is still waiting at 0.4 seconds and has
        // dealt nothing. By 1.9 seconds damage has landed.
        agent.Combat.retargetPeriod = 1.5f;
        Unit creature = Dummy(InSight(agent.transform.position, 4f));
        Input("wait 0.4");
        Assert.True(agent.Combat.RetargetCooldown);
        Assert.Equal(100, creature.health.currentHealth);
        Input("wait 1.5");
        Assert.True(creature.health.currentHealth < 100);

        int health = creature.health.currentHealth;
        // An attack period of 0 leaves the combat never ready to attack, so health stays where it
        // was.
        agent.Combat.AttackPeriod = 0f;
        Input("wait 2");
        Assert.False(agent.Combat.ReadyToAttack);
        Assert.Equal(health, creature.health.currentHealth);
    }

    [Fact]
    public void AttackedUnitsTakeUpTheirAttacker()
    {
        Land();
        AgentController agent = Crew(0);
        // An acquire range of 2 keeps the creature 6 units away from being chosen on its own, but
        // AttackedBy makes it the target anyway.
        agent.Combat.acquireRange = 2f;
        Unit far = Dummy(InSight(agent.transform.position, 6f));
        Input("wait 0.5");
        Assert.Null(agent.Targeter.Target);
        agent.Combat.AttackedBy(far);
        Input("wait 0.5");
        Assert.Same(far, agent.Targeter.Target);
    }

    [Fact]
    public void AMedicHealsTheWorstHurtOfItsKind()
    {
        Land();
        AgentController medic = Crew(0);
        medic.CurrentMode = AgentController.Mode.Medic;
        // Crew(1) at 16 of 20 is less hurt than the dummy at 5 of 20, so the medic picks the dummy
        // and Crew(1) stays at 16.
        Crew(1).Health.TakeDamage(4);
        Unit hurt = Dummy(InSight(medic.transform.position, 3f), 20, "Player");
        hurt.health.TakeDamage(15);
        Input("wait 0.5");
        Assert.Same(hurt, medic.Targeter.Target);
        Input("wait 2");
        Assert.True(hurt.health.currentHealth > 5);
        Assert.Equal(16, Crew(1).Health.currentHealth);

        // Repair is the engineer's: a medic leaves a building alone.
        hurt.health.healType = Health.HealType.Repair;
        Input("wait 0.5");
        Assert.NotSame(hurt, medic.Targeter.Target);
    }

    [Fact]
    public void AHarvesterMinesANodeUntilItIsEmpty()
    {
        Land();
        AgentController agent = Crew(0);
        agent.CurrentMode = AgentController.Mode.Harvester;
        Resource node = Object.FindObjectsOfType<Resource>().First();
        node.transform.position = InSight(agent.transform.position, 3f);
        int supply = node.CurrentSupply;
        Assert.True(supply > 0);
        string key = node.type.ToString();
        int before = Game.Instance.gameData.resources[key];

        // One take each second after the first, with a beam from the muzzle to the node.
        Input("wait 2.6");
        // Over 2.6 seconds two takes of 2 happen, so the total rises by 4 and the node drops by 4.
        Assert.Equal(before + 2 * 2, Game.Instance.gameData.resources[key]);
        Assert.Equal(supply - 4, node.CurrentSupply);
        Beam beam = Object.FindObjectOfType<Beam>();
        Assert.Same(node.GetComponent<Unit>(), beam.Target);
        Assert.Same(agent.Skin.Muzzle, beam.shootMuzzle);

        // Waiting the node's starting supply in seconds is enough to empty it. Everything mined
        // reaches the total, and the node can no longer be harvested.
        Input("wait " + supply);
        Assert.Equal(0, node.CurrentSupply);
        Assert.Equal(before + supply, Game.Instance.gameData.resources[key]);
        Assert.False(agent.GetComponent<Harvester>().TargetCanBeHarvested);
    }

    [Fact]
    public void HealthTakesDamageHealsAndBuilds()
    {
        Land();
        Unit unit = Dummy(InSight(Crew(0).transform.position, 20f), 10);
        Health health = unit.health;
        Input("wait 0.1");

        // At half damage, 5 becomes 2 and health goes from 10 to 8. While immune, nothing is
        // taken.
        health.DamageTakenMultiplier = 0.5f;
        health.TakeDamage(5);
        Assert.Equal(8, health.currentHealth);
        health.immune = true;
        health.TakeDamage(5);
        Assert.Equal(8, health.currentHealth);
        health.immune = false;

        // Healing stops at the maximum of 10 given to Dummy, so healing 5 from 8 gives 10.
        health.Heal(5);
        Assert.Equal(10, health.currentHealth);

        // Scuttling turns healing into double damage.
        health.healType = Health.HealType.Repair;
        health.MarkForScuttle = true;
        // Here a heal of 2 becomes 4 damage, taking 10 to 6.
        health.Heal(2);
        Assert.Equal(6, health.currentHealth);
        health.MarkForScuttle = false;

        // While under construction the unit cannot be targeted. One heal of 6 does not finish the
        // build, and a second one does.
        health.StartBuild();
        Assert.True(health.UnderConstruction);
        Assert.False(health.IsTargetable);
        health.Heal(6);
        Assert.True(health.UnderConstruction);
        health.Heal(6);
        Assert.True(health.IsBuilt);
        Assert.True(health.CanBeDeconstructed);

        // After death the body sinks below ground within a second, and the object is destroyed
        // soon after.
        health.TakeDamage(100);
        Assert.True(health.IsDead);
        Input("wait 1");
        Assert.True(unit.transform.position.y < 0f);
        Input("wait 1.2");
        Assert.True(unit == null);
    }

    [Fact]
    public void DebugCheatsSpareThePlayer()
    {
        // The cheats act only in the editor. The flag is restored in finally because it is shared
        // by every later test.
        Application.isEditor = true;
        try
        {
            Land();
            Game.Instance.GodMode = true;
            // God mode keeps the crew at 20 but still lets the creature drop from 100 to 95.
            // DebugNoDamage then stops damage to the creature as well.
            Crew(0).Health.TakeDamage(5);
            Assert.Equal(20, Crew(0).Health.currentHealth);
            Unit creature = Dummy(InSight(Crew(0).transform.position, 20f));
            creature.health.TakeDamage(5);
            Assert.Equal(95, creature.health.currentHealth);

            Game.Instance.DebugNoDamage = true;
            creature.health.TakeDamage(5);
            Assert.Equal(95, creature.health.currentHealth);
        }
        finally
        {
            Application.isEditor = false;
        }
    }

    [Fact]
    public void HealthBarsFollowTheHealth()
    {
        Land();
        Input("wait 0.1");
        UnitGauge bar = Object.FindObjectsOfType<UnitGauge>().First(g => g.GetComponent<CopyPosition>().copyFrom == Crew(0).gameObject);
        Crew(0).Health.TakeDamage(5);
        // 15 of 20 health gives a bar value of 0.75.
        Assert.Equal(0.75f, bar.Value);
        Assert.Equal(0.5f, bar.UnitRadius);
        Input("wait 0.1");
        // After a frame, the bar has copied its unit's position.
        Assert.Equal(Crew(0).transform.position, bar.transform.position);
    }

    [Fact]
    public void PickupsGoToTheCrewThatPassBy()
    {
        Land();
        Pickup pickup = Object.FindObjectsOfType<Pickup>().First(p => p.resourceType == Resource.Type.crystal);
        pickup.transform.position = Crew(0).transform.position + new Vector3(0.5f, 0f, 0f);
        Input("wait 0.5");
        // One crystal added to the starting 5 gives 6. The model is hidden at once, and the pickup
        // object is gone within 5 seconds.
        Assert.Equal(6, Game.Instance.gameData.resources["crystal"]);
        Assert.False(pickup.hideModel.activeSelf);
        Input("wait 5");
        Assert.True(pickup == null);
    }

    [Fact]
    public void SkinsDressTheCrewForTheirMode()
    {
        Land();
        AgentController agent = Crew(0);
        ModeSkin skin = agent.Skin;
        Transform model = agent.transform.Find("Peep(Clone)");
        Assert.NotNull(model);
        // The defender mode shows only its own helmet, uses the DefenderBody material and fires
        // from one muzzle held in the right hand.
        Assert.True(model.Find("helmet_defender").gameObject.activeSelf);
        Assert.False(model.Find("helmet_medic").gameObject.activeSelf);
        Assert.Equal("DefenderBody", model.Find("Body").GetComponent<Renderer>().material.name);
        Assert.Equal(1, skin.MuzzleCount);
        Assert.Equal("Muzzle", skin.Muzzle.name);
        Assert.Equal("Hand_R", skin.Muzzle.parent.parent.name);

        // The medic carries a kit on its back as well.
        agent.CurrentMode = AgentController.Mode.Medic;
        Assert.True(model.Find("helmet_medic").gameObject.activeSelf);
        Assert.False(model.Find("helmet_defender").gameObject.activeSelf);
        Assert.NotNull(model.Find("Spine").Find("Kit(Clone)"));
        Assert.Equal("MedicBody", model.Find("Body").GetComponent<Renderer>().material.name);
        Input("wait 0.1");
        // The weapons are checked after a short wait, by which time the rifle is gone and the
        // medic gun is in the right hand.
        Assert.Null(model.Find("Spine/Hand_R/Rifle(Clone)"));
        Assert.NotNull(model.Find("Spine/Hand_R/MedGun(Clone)"));
    }
}
