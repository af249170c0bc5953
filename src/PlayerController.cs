using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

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
        CamFollow,
        Select
    }

    public static PlayerController Instance { get; private set; }

    public Camera Camera;

    public CameraController CameraController;

    public LevelGenerator levelGenerator;

    public GameObject shipPrefab;

    public GameObject agentPrefab;

    /// <summary>How far from the ship the crew land.</summary>
    public float crewSpawnRadius = 3f;

    /// <summary>How far from the ship's edge the crew must be to leave with it.</summary>
    public float launchRange = 4f;

    /// <summary>How close a crew member comes to a unit it is sent to.</summary>
    public float followApproachMin = 1f;
    public float followApproachMax = 2f;

    [HideInInspector]
    public Ship ship;

    public bool Playing { get; set; }

    public bool IsMenuPaused { get; set; }

    public bool Evacuating { get; private set; }

    private List<AgentController> agents = new List<AgentController>();

    private List<Unit> selected = new List<Unit>();

    private Unit hovered;

    /// <summary>The action whose building is being placed, or null.</summary>
    private ActionData.Action placing;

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

    private void Update()
    {
        if (!Playing)
        {
            return;
        }

        selected.RemoveAll(unit => !unit);

        // With no crew left the mission is lost.
        if (agents.Count == 0)
        {
            Debug.Log("No crew left");
            Playing = false;
            SceneManager.LoadScene("GameOver");
            return;
        }

        Vector3 mouse = Game.Player.controllers.Mouse.screenPosition;
        Unit unit = UnitAt(mouse);
        if (unit != hovered)
        {
            if (hovered)
            {
                hovered.Hovered = false;
            }
            if (unit)
            {
                unit.Hovered = true;
            }
            hovered = unit;
        }

        if (Game.Player.GetButtonDown((int)Actions.Select))
        {
            Vector3 ground;
            bool onGround = CameraController.RaycastScreenToGround(mouse, out ground);

            if (placing != null)
            {
                if (onGround)
                {
                    Place(ground);
                }
            }
            else if (unit && unit.selectable)
            {
                Select(unit);
            }
            else if (unit && unit.targetable)
            {
                FollowOrder(unit);
            }
            else if (onGround)
            {
                MoveOrder(ground);
            }
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>The unit under a screen point with the highest click priority, the nearest of equals.</summary>
    private Unit UnitAt(Vector3 screenPt)
    {
        Unit best = null;
        foreach (RaycastHit hit in CameraController.RaycastScreenToGameObjectAll(screenPt, Physics.DefaultRaycastLayers))
        {
            Unit unit = hit.collider.GetComponentInParent<Unit>();
            if (unit && (!best || unit.clickPriority > best.clickPriority))
            {
                best = unit;
            }
        }
        return best;
    }

    private void Select(Unit unit)
    {
        foreach (Unit old in selected)
        {
            old.IsSelected = false;
        }
        selected.Clear();

        selected.Add(unit);
        unit.IsSelected = true;
        Debug.LogFormat("Selected {0}", unit.name);
    }

    private void MoveOrder(Vector3 ground)
    {
        Debug.LogFormat("Move to {0}", ground);
        foreach (AgentController agent in SelectedAgents())
        {
            if (!agent.DisallowMoveOrder)
            {
                agent.Targeter.Unfollow();
                agent.SetDestination(ground);
            }
        }
    }

    private void FollowOrder(Unit target)
    {
        Debug.LogFormat("Go to {0}", target.name);
        foreach (AgentController agent in SelectedAgents())
        {
            if (!agent.DisallowMoveOrder)
            {
                agent.Targeter.Follow(target, followApproachMin, followApproachMax);
            }
        }
    }

    private List<AgentController> SelectedAgents()
    {
        List<AgentController> list = new List<AgentController>();
        foreach (Unit unit in selected)
        {
            AgentController agent = unit.GetComponent<AgentController>();
            if (agent)
            {
                list.Add(agent);
            }
        }
        return list;
    }

    /// <summary>Swaps the selected crew to a mode.</summary>
    public void SwapSelectedMode(AgentController.Mode mode)
    {
        foreach (AgentController agent in SelectedAgents())
        {
            agent.SwapMode(mode);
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

    /// <summary>
    /// The next click on the ground places the action's building there, if the campaign can pay
    /// for it.
    /// </summary>
    public void BeginPlacing(ActionData.Action action)
    {
        foreach (var kvp in action.cost)
        {
            if (Game.Instance.gameData.resources[kvp.Key] < kvp.Value)
            {
                Debug.LogFormat("Not enough {0} to build {1}", kvp.Key, action.build);
                return;
            }
        }
        placing = action;
    }

    /// <summary>
    /// Pays for the building and puts its placeholder down. The selected crew go to it, and the
    /// first to arrive completes it; with nobody going, the placeholder refunds itself. Where
    /// nothing can be built, nothing is paid, and the next click tries again.
    /// </summary>
    private void Place(Vector3 ground)
    {
        HexCell cell = MapController.Instance.GroundGrid.GetCellAtPoint(ground);
        if (cell == null || cell.enviroBlock || cell.constructionBlocked)
        {
            Debug.LogFormat("Can't build {0} there: {1}", placing.build, cell == null ? "no ground" : cell.enviroBlock ? "blocked ground" : "too close to a building");
            return;
        }

        ActionData.Action action = placing;
        placing = null;

        foreach (var kvp in action.cost)
        {
            Game.Instance.gameData.resources[kvp.Key] -= kvp.Value;
        }

        Vector3 pos = MapController.Instance.GroundGrid.GetTileCenterFromPoint(ground);
        GameObject placeholder = Instantiate(Resources.Load<GameObject>(action.build), pos, Quaternion.identity, DynamicParent.World);
        placeholder.GetComponent<Placeable>().build_action = action;
        Debug.LogFormat("Placing {0} at {1}", action.build, pos);

        FollowOrder(placeholder.GetComponent<Unit>());
    }

    /// <summary>Takes down the selected building while it is still being built, and refunds it.</summary>
    public void CancelConstruction()
    {
        Unit unit = SelectedUnit;
        Constructable cons = unit ? unit.GetComponent<Constructable>() : null;

        if (cons && unit.health && unit.health.UnderConstruction)
        {
            RefundCostResources(cons.build_action.cost);
            Destroy(cons.gameObject);
        }
    }

    /// <summary>Sends the crew to the ship, or calls them off.</summary>
    public void Evacuate(bool evac)
    {
        Evacuating = evac;

        foreach (AgentController agent in agents)
        {
            agent.Evacuate(evac, ship.transform.position);
        }
    }

    /// <summary>
    /// Leaves the planet with the crew that are at the ship; the others stay behind. The campaign
    /// is saved, and the level end screen shows what was brought back. Leaving with nobody is a
    /// loss; leaving the boss's planet, which the ship can only do once the boss is beaten, wins
    /// the game.
    /// </summary>
    public void Launch()
    {
        Unit shipUnit = ship.GetComponent<Unit>();
        List<AgentController.Mode> units = new List<AgentController.Mode>();

        foreach (AgentController agent in agents)
        {
            if (!agent.Health.IsDead && agent.Unit.GetDistance(shipUnit) <= launchRange)
            {
                units.Add(agent.CurrentMode);
                agent.OnLaunch();
            }
        }

        Debug.LogFormat("Launch with {0} of {1} crew", units.Count, agents.Count);
        Playing = false;
        Evacuating = false;
        Game.Instance.gameData.units = units;
        Game.Instance.Save();

        if (units.Count == 0)
        {
            SceneManager.LoadScene("GameOver");
        }
        else
        {
            SceneManager.LoadScene(Game.Instance.currentPlanet.boss ? "Victory" : "LevelEnd");
        }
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
