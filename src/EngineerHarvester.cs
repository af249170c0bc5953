/*
 * Doubles the sibling Harvester's HarvestAmount once at Start when the engineer_harvester_rate
 * upgrade is owned.
 */
using UnityEngine;

public class EngineerHarvester : MonoBehaviour
{

    [AutoGet] Harvester harvester;

    // Use this for initialization
    void Start()
    {
        if (Game.Instance.HasUpgrade("engineer_harvester_rate"))
        {
            harvester.HarvestAmount *= 2;
        }
    }
}
