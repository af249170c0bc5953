/*
 * Builds the Planet scene's prefabs through UnityHost.Prefab, and keeps the ones other code reads
 * in static fields. Small helpers assemble the shared parts. AddMover gives a physics body driven
 * by a HexGridAgent, AddCombat a configured Combat, and Building the common parts of a player
 * structure. RegisterPlanet first makes the biome art, the wall collider, resources and the ship,
 * then calls RegisterCrew, RegisterBuildings and RegisterEnemies in that order. Crew setup comes
 * first because it assigns Agent and the Skins, Rigs and Gear data. It also registers paths that
 * the other groups load or refer to.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The prefabs of the Planet scene: the level's props, the ship and the crew. Art is a blank
/// placeholder: an object with a renderer.
/// </summary>
public static partial class Prefabs
{
    public static GameObject WallCollider;
    public static GameObject Ship;
    public static GameObject Agent;
    public static ModeSkinData Skins;
    public static RigData Rigs;
    public static GearData Gear;

    /// <summary>A placeholder for art: an empty model with a renderer, registered under path.</summary>
    static GameObject Blank(string path)
    {
        // Several callers register the same path more than once, such as "FX/SelectionRing" and
        // "FX/MoveMarker" from inside a prefab callback.
        return UnityHost.Prefab(path, go => go.AddComponent<MeshRenderer>());
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        // Passing false keeps the child's local transform at identity under the parent rather than
        // preserving a world position.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>An animation event of a clip: the method called at a time into it, with its argument.</summary>
    static AnimationEvent AnimEvent(string function, float time, string argument = null)
    {
        // When no argument is given, stringParameter stays null.
        return new AnimationEvent { functionName = function, time = time, stringParameter = argument };
    }

    static GameObject Line(string path)
    {
        // Used for shot effects that are drawn as a line.
        return UnityHost.Prefab(path, go => go.AddComponent<LineRenderer>());
    }

    static GameObject Gauge(string path)
    {
        // A UI gauge that copies a position and shows a unit's value. Used for the work bar, the
        // health bar and the mode swap gauge.
        return UnityHost.Prefab(path, go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<CopyPosition>();
            go.AddComponent<UnitGauge>();
        });
    }

    static void RegisterPlanet()
    {
        // Four biomes times seven prefabs each make 28 prefabs, at paths such as
        // "Walls/DesertRock" and "Decor/IcePebbles".
        foreach (string biome in new[] { "Desert", "Ice", "Forest", "Boss" })
        {
            UnityHost.Prefab("Lighting/" + biome + "Lighting", go => go.AddComponent<Light>());
            UnityHost.Prefab("FX/" + biome + "Particles", go => go.AddComponent<ParticleSystem>());
            foreach (string art in new[] { "Rock", "Cliff", "Spire" }) Blank("Walls/" + biome + art);
            foreach (string art in new[] { "Pebbles", "Boulder" }) Blank("Decor/" + biome + art);
        }

        // Its radius is the hex cell's inner radius, so one capsule fills one wall cell. Its
        // height is 4.
        WallCollider = UnityHost.Prefab(null, go =>
        {
            go.name = "WallCollider";
            CapsuleCollider c = go.AddComponent<CapsuleCollider>();
            c.radius = HexMetrics.innerRadius;
            c.height = 4f;
        });

        // Resource needs the global:: prefix because the static method here has the same name as
        // the type.
        Resource("Props/OreNode", global::Resource.Type.ore);
        Resource("Props/CrystalNode", global::Resource.Type.crystal);
        Pickup("Pickups/OrePickup", global::Resource.Type.ore);
        Pickup("Pickups/CrystalPickup", global::Resource.Type.crystal);

        // The ship can't be targeted and reveals fog to radius 8. Its construction blocker stops
        // building beside it but leaves the path open.
        Ship = UnityHost.Prefab("Units/Ship", go =>
        {
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Ship>();
            Unit unit = go.AddComponent<Unit>();
            unit.radius = 2.5f;
            unit.targetable = false;
            go.AddComponent<CapsuleCollider>().radius = 2.5f;
            go.AddComponent<FoWRevealer>().radius = 8;
            ConstructionBlocker(go);
        });

        // Crew goes first: it assigns Agent, which the escape pod spawns, and registers "FX/Beam",
        // the path the harvester building loads.
        RegisterCrew();
        RegisterBuildings();
        RegisterEnemies();
    }

    /// <summary>
    /// The buildings: a placeholder that marks where one goes, and the building that the crew
    /// raise there.
    /// </summary>
    static void RegisterBuildings()
    {
        // One work bar prefab is shared by both buildings as their work completion gauge.
        GameObject gauge = Gauge("UI/WorkBar");

        GameObject turret = UnityHost.Prefab("Buildings/Turret", go =>
        {
            // Building adds the shared parts first, and the turret's own parts go on top.
            Building(go, 30, "turret", gauge);
            GameObject head = Child(go, "Head");
            head.AddComponent<MeshRenderer>();
            go.AddComponent<Turret>().turret = head;
            // Range 8, one shot per second, retarget every 0.3, damage 3, acquire at 10, lose at
            // 12, against objects tagged "Enemy".
            Combat combat = AddCombat(go, 8f, 1f, 0.3f, 3, 10f, 12f, "Enemy");
            // Replaces the empty muzzle array that AddCombat set with the head's Muzzle, so shots
            // leave from the turning head.
            combat.muzzles = new[] { Child(head, "Muzzle") };
            combat.shootFX = Line("FX/TurretShot");
            // Its shells fly, and hurt on arrival.
            combat.instantDamage = false;
            combat.projectile = UnityHost.Prefab("FX/TurretShell", shell =>
            {
                shell.AddComponent<Rigidbody>();
                shell.AddComponent<Projectile>();
            });
            // Used because instantDamage is off: damage comes when the shell arrives.
            combat.projectileSpeed = 1000f;
            go.AddComponent<EngineerTurret>();
        });

        GameObject harvester = UnityHost.Prefab("Buildings/Harvester", go =>
        {
            Building(go, 20, "building", gauge);
            Harvester h = go.AddComponent<Harvester>();
            // Harvests 1 every 2 seconds, slower than a crew member's 2 every second. It targets
            // objects tagged "Resource" within 5 and lets go past 6.
            h.HarvestPeriod = 2f;
            h.HarvestAmount = 1;
            h.beamPrefab = Resources.Load<GameObject>("FX/Beam");
            h.acquireRange = 5f;
            h.loseRange = 6f;
            h.requireTag = "Resource";
            go.GetComponent<Beamer>().muzzles = new[] { Child(go, "Muzzle").transform };
            go.AddComponent<EngineerHarvester>();
        });

        // Each placeholder holds its finished building as completePrefab, so turret and harvester
        // must already be assigned.
        Placeholder("Buildings/TurretPlaceholder", turret);
        Placeholder("Buildings/HarvesterPlaceholder", harvester);
    }

    /// <summary>A body that its HexGridAgent drives over the ground, slowed by drag.</summary>
    static void AddMover(GameObject go, float radius, float speed, float stoppingDistance)
    {
        // A drag of 8 slows the body quickly once the agent stops pushing it.
        go.AddComponent<Rigidbody>().drag = 8f;
        CapsuleCollider collider = go.AddComponent<CapsuleCollider>();
        collider.radius = radius;
        // The capsule's centre is raised 1 on Y, off the object's origin.
        collider.center = new Vector3(0f, 1f, 0f);

        HexGridAgent agent = go.AddComponent<HexGridAgent>();
        agent.radius = radius;
        agent.speed = speed;
        agent.stoppingDistance = stoppingDistance;
        // Every mover gets the same braking distance of 1.5. Only radius, speed and stopping
        // distance vary by caller.
        agent.breakingDistance = 1.5f;
    }

    static Combat AddCombat(GameObject go, float range, float period, float retarget, int damage, float acquire, float lose, string targetTag)
    {
        Combat combat = go.AddComponent<Combat>();
        combat.AttackRange = range;
        combat.AttackPeriod = period;
        combat.retargetPeriod = retarget;
        combat.AttackDmg = damage;
        combat.acquireRange = acquire;
        combat.loseRange = lose;
        combat.requireTag = targetTag;
        // Starts with no muzzles. Callers that shoot from a point replace this array.
        combat.muzzles = new GameObject[0];
        return combat;
    }

    static void Building(GameObject go, int health, string sounds, GameObject workBar)
    {
        // The "Player" tag makes buildings prey for enemy Combat and Bomb, and patients for the
        // crew's Repair medic.
        go.tag = "Player";
        go.AddComponent<MeshRenderer>();
        Unit unit = go.AddComponent<Unit>();
        unit.selectable = true;
        unit.radius = 1f;
        unit.selectionIndicatorPrefab = Resources.Load<GameObject>("FX/SelectionRing");
        go.AddComponent<CapsuleCollider>().radius = 1f;
        Health h = go.AddComponent<Health>();
        h.startingHealth = health;
        // Buildings are mended by Repair, not Heal, which picks which of the crew's two Medic
        // components serves them.
        h.healType = global::Health.HealType.Repair;
        h.workCompletionPrefab = workBar;
        h.healthBarPrefab = Resources.Load<GameObject>("UI/HealthBar");
        go.AddComponent<UnitSounds>().soundSetName = sounds;
        go.AddComponent<Constructable>();
        // This blocker keeps the default for blockNav, unlike ConstructionBlocker, which clears
        // it.
        go.AddComponent<Blocker>().radius = 1;
        go.AddComponent<Minimappable>().color = Color.blue;
    }

    static void Placeholder(string path, GameObject building)
    {
        UnityHost.Prefab(path, go =>
        {
            go.AddComponent<MeshRenderer>();
            Unit unit = go.AddComponent<Unit>();
            unit.radius = 1f;
            // Enemies don't attack a placeholder. It only marks the spot until the building
            // replaces it.
            unit.isEnemyCombatTarget = false;
            go.AddComponent<Placeable>().completePrefab = building;
            ConstructionBlocker(go);
        });
    }

    /// <summary>Blocks building around it, while the crew can still walk up to it.</summary>
    static void ConstructionBlocker(GameObject go)
    {
        Blocker blocker = go.AddComponent<Blocker>();
        blocker.radius = 1;
        // With blockNav false, it only stops building around it. Navigation stays free, so the
        // crew can walk up to it.
        blocker.blockNav = false;
    }

    /// <summary>A resource node: a unit that harvesters target.</summary>
    static void Resource(string path, Resource.Type type)
    {
        UnityHost.Prefab(path, go =>
        {
            // The "Resource" tag is what every harvester's requireTag looks for.
            go.tag = "Resource";
            go.AddComponent<MeshRenderer>();
            Unit unit = go.AddComponent<Unit>();
            unit.radius = 1f;
            unit.isEnemyCombatTarget = false;
            go.AddComponent<Resource>().type = type;
            go.AddComponent<CapsuleCollider>().radius = 1f;
        });
    }

    /// <summary>A loose piece of ore or crystal that the crew pick up by walking by.</summary>
    static void Pickup(string path, Resource.Type type)
    {
        UnityHost.Prefab(path, go =>
        {
            Unit unit = go.AddComponent<Unit>();
            unit.radius = 0.3f;
            unit.targetable = false;
            unit.isEnemyCombatTarget = false;
            Pickup pickup = go.AddComponent<Pickup>();
            pickup.resourceType = type;
            pickup.amount = 1;
            pickup.pickupRange = 1f;
            pickup.hideModel = Child(go, "Model");
            pickup.hideModel.AddComponent<MeshRenderer>();
        });
    }

    static void RegisterCrew()
    {
        // The crew's model: its bones, its parts for each mode, and the gear.
        UnityHost.Prefab("Characters/Peep", go =>
        {
            // The crew model has a body renderer, a spine with a right hand, and one helmet child
            // per mode.
            Child(go, "Body").AddComponent<MeshRenderer>();
            GameObject spine = Child(go, "Spine");
            Child(spine, "Hand_R");
            foreach (AgentController.Mode mode in System.Enum.GetValues(typeof(AgentController.Mode)))
            {
                // One child per value of the Mode enum, named "helmet_" plus the value's
                // lowercased name.
                Child(go, ("helmet_" + mode).ToLower()).AddComponent<MeshRenderer>();
            }
        });
        // Each of these four gear pieces gets a Muzzle child. Kit, after the loop, gets none.
        foreach (string gear in new[] { "Rifle", "MedGun", "ToolGun", "Drill" })
        {
            UnityHost.Prefab("Characters/Gear/" + gear, go =>
            {
                go.AddComponent<MeshRenderer>();
                Child(go, "Muzzle");
            });
        }
        Blank("Characters/Gear/Kit");

        // Each data object reads its YAML text from Resources. These same instances are shared by
        // every Agent and every lineup character.
        Skins = ScriptableObject.CreateInstance<ModeSkinData>();
        Skins.yaml = Resources.Load<TextAsset>("Data/skins");
        Rigs = ScriptableObject.CreateInstance<RigData>();
        Rigs.yaml = Resources.Load<TextAsset>("Data/rigs");
        Gear = ScriptableObject.CreateInstance<GearData>();
        Gear.yaml = Resources.Load<TextAsset>("Data/gear");

        // One beam prefab is shared by both Medics and the Harvester on each crew member.
        GameObject beam = UnityHost.Prefab("FX/Beam", go =>
        {
            go.AddComponent<LineRenderer>();
            go.AddComponent<Beam>();
        });
        GameObject moveLine = UnityHost.Prefab("FX/MoveLine", go =>
        {
            go.AddComponent<LineRenderer>();
            go.AddComponent<Effect>();
        });

        Agent = UnityHost.Prefab("Units/Agent", go =>
        {
            go.tag = "Player";
            Unit unit = go.AddComponent<Unit>();
            unit.selectable = true;
            unit.radius = 0.5f;
            // A click priority of 2 lets a crew member win a click over overlapping units.
            unit.clickPriority = 2;
            unit.selectionIndicatorPrefab = Blank("FX/SelectionRing");
            unit.targetIndicatorPrefab = Blank("FX/TargetRing");

            // Radius 0.5 matches the Unit radius. Speed is 40 and the stopping distance is 0.3,
            // faster than a creature's 32.
            AddMover(go, 0.5f, 40f, 0.3f);

            Health health = go.AddComponent<Health>();
            health.startingHealth = 20;
            health.healType = global::Health.HealType.Heal;
            health.largeHitThreshold = 5;
            // Registered here as a gauge at "UI/HealthBar", the same path that creatures and
            // buildings load by Resources.Load.
            health.healthBarPrefab = Gauge("UI/HealthBar");
            health.healthBarRadiusOffset = 0.5f;

            // Each Aim bool leads to the "aiming" state, and an attack is "busy" while it plays.
            Animator animator = go.AddComponent<Animator>();
            animator.boolTags = new Dictionary<string, string>
            {
                { "AimAttackReady", "aiming" }, { "AimHealReady", "aiming" }, { "AimRepairReady", "aiming" }, { "AimHarvestReady", "aiming" }
            };
            animator.stateTags = new Dictionary<string, string> { { "Attack", "busy" } };
            // The walk steps with each foot.
            animator.boolEvents = new Dictionary<string, AnimationEvent[]>
            {
                { "Moving", new[] { AnimEvent("FootStep", 0f, "left"), AnimEvent("PlaySound", 0f, "step"), AnimEvent("FootStep", 0.25f, "right"), AnimEvent("PlaySound", 0.25f, "step") } }
            };

            // Range 6, one shot per second, retarget every 0.5, damage 2, acquire at 8, lose at
            // 10, against objects tagged "Enemy".
            AddCombat(go, 6f, 1f, 0.5f, 2, 8f, 10f, "Enemy").shootFX = Line("FX/Shot");

            // Adds two Medic components, one for Heal and one for Repair. Both need the "Player"
            // tag, so crew are healed while buildings and pods are repaired.
            foreach (Health.HealType type in new[] { global::Health.HealType.Heal, global::Health.HealType.Repair })
            {
                Medic medic = go.AddComponent<Medic>();
                medic.HealType = type;
                medic.HealPeriod = 1f;
                medic.HealAmount = 2;
                medic.beamPrefab = beam;
                medic.acquireRange = 6f;
                medic.loseRange = 8f;
                medic.requireTag = "Player";
            }

            Harvester harvester = go.AddComponent<Harvester>();
            harvester.HarvestPeriod = 1f;
            harvester.HarvestAmount = 2;
            harvester.beamPrefab = beam;
            harvester.acquireRange = 4f;
            harvester.loseRange = 6f;
            harvester.requireTag = "Resource";

            // No muzzles are given, so every beam has no muzzle transform to start from.
            go.AddComponent<Beamer>().muzzles = new Transform[0];

            ModeSkin skin = go.AddComponent<ModeSkin>();
            skin.skinData = Skins;
            skin.rigData = Rigs;
            skin.gearData = Gear;

            go.AddComponent<UnitSounds>().soundSetName = "crew";

            AgentController controller = go.AddComponent<AgentController>();
            controller.moveMarkerPrefab = Blank("FX/MoveMarker");
            controller.moveLineFXPrefab = moveLine;
            controller.swapModeFXPrefab = Blank("FX/SwapMode");
            controller.swapModeGaugePrefab = Gauge("UI/SwapGauge");
            controller.hunkerFXPrefab = Blank("FX/Hunker");
            controller.deployFXPrefab = Blank("FX/Deploy");
            controller.launchFXPrefab = Blank("FX/Launch");
            controller.flashLight = Child(go, "FlashLight");
            controller.flashLight.AddComponent<Light>();

            // AddComponent returns the revealer, and GetComponent on the next line finds that same
            // one. It reveals to radius 6, less than the ship's 8.
            go.AddComponent<FoWRevealer>().radius = 6;
            go.GetComponent<FoWRevealer>().generateThreat = true;
            go.AddComponent<Minimappable>().color = Color.green;
            go.AddComponent<FootStepper>();
            MoveSoundController moveSound = go.AddComponent<MoveSoundController>();
            moveSound.Sound = "move";
            moveSound.emitter = Child(go, "MoveSound").AddComponent<FMODUnity.StudioEventEmitter>();
        });
    }
}
