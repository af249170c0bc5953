using UnityEngine;

/// <summary>
/// Sends the creatures at the crew: waves from the dens as threat builds, guards, and the boss.
/// </summary>
public class SpawnController : MonoBehaviour
{
    public static SpawnController Instance { get; private set; }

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

    public void AddThreat(float amount)
    {
    }

    public void SpawnGuard(Vector3 pos)
    {
    }

    public void AdvanceBossPhase()
    {
    }
}
