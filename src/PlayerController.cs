using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's side of a level: the camera, the crew, the selection and the orders. When the
/// Planet scene starts it generates the level and lands the ship and the crew. It wakes before the
/// camera, which takes it in its Awake.
/// </summary>
[DefaultExecutionOrder(-500)]
public class PlayerController : MonoBehaviour
{
    /// <summary>The Rewired action ids that the player's input is read by.</summary>
    public enum Actions
    {
        CameraX,
        CameraY,
        ZoomIn,
        ZoomOut,
        DragPan,
        CamFollow
    }

    public static PlayerController Instance { get; private set; }

    public Camera Camera;

    public CameraController CameraController;

    public LevelGenerator levelGenerator;

    public GameObject shipPrefab;

    public GameObject agentPrefab;

    /// <summary>How far from the ship the crew land.</summary>
    public float crewSpawnRadius = 3f;

    [HideInInspector]
    public Ship ship;

    public bool Playing { get; set; }

    public bool IsMenuPaused { get; set; }

    public bool Evacuating { get; private set; }

    private List<AgentController> agents = new List<AgentController>();

    private List<Unit> selected = new List<Unit>();

    public List<AgentController> Agents
    {
        get { return agents; }
    }

    public List<Unit> Selected
    {
        get { return selected; }
    }

    public Unit SelectedUnit
    {
        get { return selected.Count > 0 ? selected[0] : null; }
    }

    public bool ShouldCameraFollow
    {
        get { return FollowUnit != null; }
    }

    public Unit FollowUnit
    {
        get { return SelectedUnit; }
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Makes the level, puts the ship at its start and the crew of the campaign around it, each
    /// in its mode, and points the camera at the ship.
    /// </summary>
    private void Start()
    {
        levelGenerator.GenerateLevel();

        Vector3 shipPos = levelGenerator.shipStartPos;
        ship = Instantiate(shipPrefab, shipPos, Quaternion.identity, DynamicParent.World).GetComponent<Ship>();

        List<AgentController.Mode> units = Game.Instance.gameData.units;
        for (int i = 0; i < units.Count; i++)
        {
            Vector3 pos = shipPos + Util.PointOnCircle(crewSpawnRadius, i * Mathf.PI * 2f / units.Count);
            AgentController agent = Instantiate(agentPrefab, DynamicParent.Units).GetComponent<AgentController>();
            agent.Warp(pos);
            agent.CurrentMode = units[i];
        }

        CameraController.target = shipPos;
        CameraController.WarpToTarget();

        Playing = true;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void Add(AgentController agent)
    {
        agents.Add(agent);
    }

    public void Remove(AgentController agent)
    {
        agents.Remove(agent);
    }

    public bool IsSelected(AgentController agent)
    {
        return selected.Contains(agent.Unit);
    }

    public void BeginPlacing(ActionData.Action action)
    {
    }

    public void CancelConstruction()
    {
    }

    public void Evacuate(bool evac)
    {
        Evacuating = evac;
    }

    public void Launch()
    {
    }

    public void HarvestResource(Resource.Type type, int amount)
    {
        Game.Instance.gameData.resources[type.ToString()] += amount;
    }

    public void RefundCostResources(Dictionary<string, int> cost)
    {
        foreach (var kvp in cost)
        {
            Game.Instance.gameData.resources[kvp.Key] += kvp.Value;
        }
    }
}
