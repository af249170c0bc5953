/*
 * Builds the Planet scene from code: the event system, music, the HUD parent, three hex grids and
 * the controllers wired to them. It also makes a ground collider, the camera with fog of war, the
 * player's controller and the action bar. Private fields are filled by reflection, and public ones
 * are set directly. It reads the Prefabs static fields, so Prefabs.Register must already have run.
 * The level itself is left to the generator, which receives the grids and wall collider here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The Planet scene: the grids, the level generator, the camera and the player's controller. The
/// level itself is made when the scene starts.
/// </summary>
public static partial class Scenes
{
    // 8 by 8 chunks of 16 cells: 128 by 128 cells, wider than every layout.
    const int PlanetChunks = 8;

    static void Planet()
    {
        EventSystem();
        Music("event:/Music/Planet");
        // The hud field is private, so reflection sets it to the new HUD canvas.
        DynamicParent parents = new GameObject("DynamicParent").AddComponent<DynamicParent>();
        typeof(DynamicParent).GetField("hud", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(parents, Ui.Canvas("HUD"));

        // The visual, navigation and fog grids have the same size, 8 by 8 chunks, so a cell index
        // means the same place in each.
        HexGrid visGrid = Grid("VisualGrid", PlanetChunks, PlanetChunks);
        HexGrid navGrid = Grid("NavGrid", PlanetChunks, PlanetChunks);
        HexGrid fogGrid = Grid("FogGrid", PlanetChunks, PlanetChunks);

        MapController map = new GameObject("MapController").AddComponent<MapController>();
        // The map's ground is the navigation grid, and its fog is the fog grid.
        SetPrivate(map, "groundGrid", navGrid);
        SetPrivate(map, "fowGrid", fogGrid);

        Pathfinder pathfinder = new GameObject("Pathfinder").AddComponent<Pathfinder>();
        SetPrivate(pathfinder, "navGrid", navGrid);

        // Only the generator receives all three grids and the wall collider prefab.
        LevelGenerator generator = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();
        generator.visGrid = visGrid;
        generator.navGrid = navGrid;
        generator.fogGrid = fogGrid;
        generator.wallCollider = Prefabs.WallCollider;

        new GameObject("PlanetController").AddComponent<PlanetController>().meteorPrefab = Prefabs.Meteor;
        new GameObject("SpawnController").AddComponent<SpawnController>();

        // The ground that clicks land on.
        BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
        // A thin, wide box, 1000 by 0.02 by 1000, so a ray from any view reaches the ground.
        ground.size = new Vector3(1000f, 0.02f, 1000f);

        // The camera looks down on the ground at an angle; it pans over the XZ plane.
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 30f, -20f);
        // Starting from (0, 30, -20), the direction (0, -30, 20) points at the origin, about 56
        // degrees below the horizon.
        camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -30f, 20f));
        CameraController cameraController = camera.AddComponent<CameraController>();
        // Panning moves over the plane whose normal is up: forward is +Z and right is +X.
        cameraController.panPlaneNormal = Vector3.up;
        cameraController.panUp = Vector3.forward;
        cameraController.panRight = Vector3.right;
        cameraController.HorzSpeed = 20f;
        cameraController.VertSpeed = 20f;
        cameraController.edgePanSize = 10f;
        FogOfWar fog = camera.AddComponent<FogOfWar>();
        fog.EffectMaterial = new Material();
        Camera fogCamera = new GameObject("FogCamera").AddComponent<Camera>();
        fogCamera.orthographic = true;
        // An orthographic size of 100 gives the fog camera a view 200 units tall.
        fogCamera.orthographicSize = 100f;
        fog.orthoRevealCamera = fogCamera;
        ReplacementShaderEffect reveal = fogCamera.gameObject.AddComponent<ReplacementShaderEffect>();
        reveal.replacementShader = Shader.Find("Hidden/FogReveal");
        reveal.replacementName = "RenderType";

        PlayerController player = new GameObject("PlayerController").AddComponent<PlayerController>();
        player.Camera = camera.GetComponent<Camera>();
        player.CameraController = cameraController;
        player.levelGenerator = generator;
        player.shipPrefab = Prefabs.Ship;
        player.agentPrefab = Prefabs.Agent;

        // Built after the player controller exists, because the mode buttons call into it.
        ActionBar(player);

        // A debug tool, off unless switched on, with a button for each of its colours.
        Transform debug = new GameObject("Debug").transform;
        GameObject editorObject = new GameObject("MapEditor");
        editorObject.transform.SetParent(debug, false);
        // Made inactive before its components are added, so the editor stays off until switched
        // on.
        editorObject.SetActive(false);
        HexMapEditor editor = editorObject.AddComponent<HexMapEditor>();
        editor.hexGrid = visGrid;
        editor.colors = new[] { Color.white, Color.red, Color.green, Color.blue };
        string[] colorNames = { "White", "Red", "Green", "Blue" };
        for (int i = 0; i < colorNames.Length; i++)
        {
            // A copy per pass is needed because a for loop's i is shared by all the lambdas. Each
            // would see 4, past the last colour.
            int index = i;
            Ui.Button(editorObject.transform, colorNames[i], () => editor.SelectColor(index));
        }
    }

    /// <summary>
    /// The HUD's action bar: a button for each action of the action data, and a button for each
    /// mode, which swaps the selected crew to it.
    /// </summary>
    static void ActionBar(PlayerController player)
    {
        Transform hud = Ui.Canvas("ActionBar").transform;
        // The minimap panel gets a 200 by 200 size through its RectTransform.
        Ui.Object(hud, "Minimap").AddComponent<MinimapPanel>().GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 200f);
        Ui.Object(hud, "Reticle").AddComponent<ReticleController>();
        Transform bar = Ui.Object(hud, "Actions").transform;
        var actions = Game.ActionData.Actions;
        // Each button wraps its action in an entry looked up by key from the action data.
        AddAction(bar, "BuildTurret", new ActionBuild(actions["build_turret"]));
        AddAction(bar, "BuildHarvester", new ActionBuild(actions["build_harvester"]));
        AddAction(bar, "Cancel", new ActionCancelConstruction(actions["cancel"]));
        AddAction(bar, "Scuttle", new ActionScuttleConstruction(actions["scuttle"]));
        AddAction(bar, "Hunker", new ActionHunkerDown(actions["hunker"]));
        AddAction(bar, "Evacuate", new ActionEvacuate(actions["evacuate"]));
        AddAction(bar, "Launch", new ActionLaunch(actions["launch"]));

        foreach (AgentController.Mode mode in System.Enum.GetValues(typeof(AgentController.Mode)))
        {
            AgentController.Mode m = mode;
            Ui.Button(bar, mode.ToString(), () => player.SwapSelectedMode(m));
        }
    }

    static void AddAction(Transform bar, string name, IActionBarAction action)
    {
        // The button starts with no listener. The ActionBarButton's OnClick is then added as its
        // click handler.
        Button button = Ui.Button(bar, name, null);
        ActionBarButton actionButton = button.gameObject.AddComponent<ActionBarButton>();
        actionButton.action = action;
        button.onClick.AddListener(actionButton.OnClick);
    }

    static void SetPrivate(object target, string field, object value)
    {
        // Same reflection as Controls.Set. A missing field throws a NullReferenceException.
        target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);
    }
}
