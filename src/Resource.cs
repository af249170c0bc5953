using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node that harvesters take ore or crystal from.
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

    public void DoWork(int amount)
    {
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
