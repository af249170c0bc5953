/*
 * Builds the game's shared prefabs in code with UnityHost.Prefab and keeps them in static fields:
 * the hex grid chunk, the control mapper and the planet button. Register then calls RegisterPlanet
 * for the level's prefabs. The fields are null until Register runs, and Scenes.Planet and
 * LineupCharacter read fields that it sets.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's prefabs, as the prefab files hold them, registered under their Resources paths.
/// </summary>
public static partial class Prefabs
{
    public static GameObject Chunk;
    public static GameObject ControlMapper;
    public static GameObject PlanetButton;

    public static void Register()
    {
        // A chunk is a HexGridChunk with a child that holds the mesh renderer and HexMesh.
        Chunk = UnityHost.Prefab(null, go =>
        {
            go.name = "HexGridChunk";
            go.AddComponent<HexGridChunk>();
            GameObject mesh = new GameObject("HexMesh");
            mesh.transform.SetParent(go.transform, false);
            mesh.AddComponent<MeshRenderer>();
            mesh.AddComponent<HexMesh>();
        });

        ControlMapper = UnityHost.Prefab(null, go =>
        {
            go.name = "ControlMapper";
            Rewired.UI.ControlMapper.ControlMapper mapper = go.AddComponent<Rewired.UI.ControlMapper.ControlMapper>();
            // The close button calls Close(true) on the mapper built above.
            Ui.Button(go.transform, "CloseControls", () => mapper.Close(true));
        });

        PlanetButton = UnityHost.Prefab(null, go =>
        {
            go.name = "PlanetButton";
            go.AddComponent<RectTransform>();
            go.AddComponent<Button>();
            // A planet button has three text children: label, anomalies and warning.
            Ui.Text(go.transform, "Label");
            Ui.Text(go.transform, "Anomalies");
            Ui.Text(go.transform, "Warning");
        });

        RegisterPlanet();
    }

    /// <summary>A crew member standing in the level end lineup, dressed by its ModeSkin.</summary>
    public static GameObject LineupCharacter(string name)
    {
        // Uses the Skins, Rigs and Gear set by RegisterCrew. If called before Register, these are
        // null.
        GameObject go = new GameObject(name);
        go.AddComponent<Animator>();
        ModeSkin skin = go.AddComponent<ModeSkin>();
        skin.skinData = Skins;
        skin.rigData = Rigs;
        skin.gearData = Gear;
        return go;
    }
}
