using UnityEngine;

/// <summary>
/// The game's prefabs, as the prefab files hold them, registered under their Resources paths.
/// </summary>
public static class Prefabs
{
    public static GameObject Chunk;

    public static void Register()
    {
        Chunk = UnityHost.Prefab(null, go =>
        {
            go.name = "HexGridChunk";
            go.AddComponent<HexGridChunk>();
            GameObject mesh = new GameObject("HexMesh");
            mesh.transform.SetParent(go.transform, false);
            mesh.AddComponent<MeshFilter>();
            mesh.AddComponent<MeshRenderer>();
            mesh.AddComponent<HexMesh>();
        });
    }
}
