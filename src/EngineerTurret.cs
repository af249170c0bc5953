/*
 * At Start, doubles the sibling Combat's AttackDmg and Health's startingHealth, each only when its
 * matching upgrade is owned.
 */
using UnityEngine;

public class EngineerTurret : MonoBehaviour
{
    [AutoGet] Health health;
    [AutoGet] Combat combat;

    void Start()
    {
        if (Game.Instance.HasUpgrade("turret_damage"))
        {
            combat.AttackDmg += combat.AttackDmg; // double damage
        }

        if (Game.Instance.HasUpgrade("turret_health"))
        {
            health.startingHealth += health.startingHealth; // double hp
        }
    }
}
