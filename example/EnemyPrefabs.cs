/*
 * Builds the hostile prefabs through UnityHost.Prefab callbacks. Creature gives every enemy the
 * same base body: tag, mover, health, animator, melee combat, controller, sounds and minimap dot.
 * It then runs a per-kind callback that can read and change those parts. Bomb adds an area blast
 * that hits objects tagged "Player"; the bomber and the meteor share it. Meteor is kept in a
 * static field for the Planet scene. RegisterPlanet calls RegisterEnemies after RegisterCrew has
 * assigned Agent, which the escape pod spawns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs of the creatures and hazards: dens, creatures, guards, the boss, worms, bombers,
/// meteors and crashed pods.
/// </summary>
public static partial class Prefabs
{
    public static GameObject Meteor;

    static void RegisterEnemies()
    {
        // "Ship(Clone)" is the name Unity gives to an instance of the Ship prefab, so the den
        // spawns toward the placed ship.
        UnityHost.Prefab("Props/Den", go =>
        {
            go.AddComponent<MeshRenderer>();
            Spawner den = go.AddComponent<Spawner>();
            den.coolDown = 1f;
            den.attackCooldown = 3f;
            den.spawnTargetName = "Ship(Clone)";
        });

        // The buzz emitter sits on its own child object rather than on the root.
        Creature("Enemies/Bug", 10, "creature", go =>
        {
            BeeMoveSounds buzz = go.AddComponent<BeeMoveSounds>();
            buzz.Sound = "move";
            buzz.MoveParameter = "Moving";
            buzz.emitter = Child(go, "Buzz").AddComponent<FMODUnity.StudioEventEmitter>();
        });
        Creature("Enemies/Guard", 15, "creature", go => go.GetComponent<EnemyController>().leash = true);
        // Creature has already put OnMeleeSwipe at time 0 on Attack. Append keeps that event and
        // adds Detonate at 0.5, so the attack swipes and then blows up halfway through.
        Creature("Enemies/Bomber", 8, "creature", go =>
        {
            // Its attack ends in the blast.
            go.GetComponent<Combat>().instantDamage = false;
            Animator animator = go.GetComponent<Animator>();
            // The "Attack" key exists only because Creature set it before calling this callback.
            animator.stateEvents["Attack"] = animator.stateEvents["Attack"].Append(AnimEvent("Detonate", 0.5f)).ToArray();
            Bomb(go, 6, 3f);
        });
        // Creature sets no boolEvents, so assigning a new dictionary here replaces nothing. Moving
        // fires OnWormSubmerge, and an attack fires OnWormEmerge alongside the swipe.
        Creature("Enemies/Worm", 20, "worm", go =>
        {
            Worm worm = go.AddComponent<Worm>();
            worm.emerged = 0.6f;
            worm.submerged = 0.1f;
            // Find works because Creature has already made a child named "Model".
            worm.submergeHiddenObjects = new[] { go.transform.Find("Model").gameObject };
            // It travels underground, and comes up to strike.
            Animator animator = go.GetComponent<Animator>();
            animator.boolEvents = new Dictionary<string, AnimationEvent[]> { { "Moving", new[] { AnimEvent("OnWormSubmerge", 0f) } } };
            animator.stateEvents["Attack"] = animator.stateEvents["Attack"].Append(AnimEvent("OnWormEmerge", 0f)).ToArray();
        });
        // Radius 2 and damage 6 replace the 0.6 and 2 that Creature set, because the callback runs
        // last.
        Creature("Enemies/Boss", 200, "boss", go =>
        {
            go.GetComponent<Unit>().radius = 2f;
            go.GetComponent<Combat>().AttackDmg = 6;
            FinalBoss boss = go.AddComponent<FinalBoss>();
            boss.markerPrefab = Blank("FX/BossMarker");
            go.GetComponent<Animator>().stateEvents["Escape"] = new[] { AnimEvent("OnEscapeComplete", 0.5f) };
        });

        // GetComponent on the next line finds the Unit added here.
        Meteor = UnityHost.Prefab("Hazards/Meteor", go =>
        {
            go.AddComponent<Unit>().isEnemyCombatTarget = false;
            go.GetComponent<Unit>().targetable = false;
            go.AddComponent<UnitSounds>().soundSetName = "bomb";
            // The blast deals 5 damage within range 3 to objects tagged "Player".
            Bomb(go, 5, 3f);
            go.AddComponent<MeteorLander>().meteorPrefab = Blank("Hazards/MeteorRock");
        });

        UnityHost.Prefab("Props/EscapePod", go =>
        {
            // Tagged "Player" so the crew's Repair medic, which needs that tag, can mend it.
            go.tag = "Player";
            go.AddComponent<MeshRenderer>();
            Unit unit = go.AddComponent<Unit>();
            unit.radius = 1f;
            unit.isEnemyCombatTarget = false;
            go.AddComponent<CapsuleCollider>().radius = 1f;
            Health health = go.AddComponent<Health>();
            health.startingHealth = 10;
            health.healType = global::Health.HealType.Repair;
            go.AddComponent<UnitSounds>().soundSetName = "building";
            GameObject icon = Child(go, "EngineerIcon");
            icon.AddComponent<Image>();
            go.AddComponent<RequiredUnitMode>().icon = icon;
            go.AddComponent<CrashedEscapePod>();
            // When the pod dies, it spawns a crew member from the Agent prefab and plays the "die"
            // sound.
            SpawnOnDeath rescue = go.AddComponent<SpawnOnDeath>();
            rescue.spawnPrefab = Agent;
            rescue.spawnSound = new[] { "die" };
        });
    }

    /// <summary>
    /// Adds a Targeter next to the bomb. The blast prefab is a blank registered at "FX/Blast".
    /// </summary>
    static void Bomb(GameObject go, int damage, float range)
    {
        go.AddComponent<Targeter>();
        AOEBomb bomb = go.AddComponent<AOEBomb>();
        bomb.attackDmg = damage;
        bomb.attackRange = range;
        bomb.requireTag = "Player";
        bomb.detonationPrefab = Blank("FX/Blast");
    }

    /// <summary>A creature that hunts the crew, with its own extras.</summary>
    static void Creature(string path, int health, string sounds, System.Action<GameObject> extra)
    {
        // Builds the parts in a fixed order and calls extra last, so each kind can replace values
        // or extend the animator's events.
        UnityHost.Prefab(path, go =>
        {
            go.tag = "Enemy";
            Child(go, "Model").AddComponent<MeshRenderer>();
            Unit unit = go.AddComponent<Unit>();
            unit.radius = 0.6f;
            // The mover's radius of 0.6 matches the Unit radius. Speed is 32 and the stopping
            // distance is 0.5.
            AddMover(go, 0.6f, 32f, 0.5f);

            Health h = go.AddComponent<Health>();
            h.startingHealth = health;
            h.largeHitThreshold = 3;
            // Loads the health bar from the path that the crew setup registers as a gauge.
            h.healthBarPrefab = Resources.Load<GameObject>("UI/HealthBar");

            Animator animator = go.AddComponent<Animator>();
            animator.stateTags = new Dictionary<string, string> { { "Attack", "busy" } };
            // Its attack swipes with hand 0.
            animator.stateEvents = new Dictionary<string, AnimationEvent[]> { { "Attack", new[] { AnimEvent("OnMeleeSwipe", 0f) } } };

            // Range 1.5, an attack every 1.5, a retarget every 0.5, damage 2, acquire at 8, lose
            // at 12, hunting objects tagged "Player".
            AddCombat(go, 1.5f, 1.5f, 0.5f, 2, 8f, 12f, "Player");

            go.AddComponent<EnemyController>();
            go.AddComponent<UnitSounds>().soundSetName = sounds;
            go.AddComponent<Minimappable>().color = Color.red;
            if (extra != null) extra(go);
        });
    }
}
