using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's side of a level: the camera, the crew, the selection and the orders.
/// </summary>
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
