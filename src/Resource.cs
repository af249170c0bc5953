using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node that harvesters take ore or crystal from. Its supply starts at startingSupply, which
/// the level generator sets.
/// </summary>
public class Resource : MonoBehaviour
{
    public enum Type
    {
        ore,
        crystal
    }

    public Type type;

    public int startingSupply;

    public int CurrentSupply { get; private set; }

    private List<Unit> workers = new List<Unit>();

    void Start()
    {
        CurrentSupply = startingSupply;
    }

    /// <summary>Takes up to amount from the supply into the campaign's resources.</summary>
    public void DoWork(int amount)
    {
        int taken = Mathf.Min(amount, CurrentSupply);
        CurrentSupply -= taken;

        PlayerController.Instance.HarvestResource(type, taken);
    }

    public void AddWorker(Unit worker)
    {
        workers.Add(worker);
    }

    public void RemoveWorker(Unit worker)
    {
        workers.Remove(worker);
    }
}
