using UnityEngine;

/// <summary>
/// A shot fired by Combat that deals its damage on reaching a unit that isn't on the shooter's
/// side, then is gone. One that hits nothing is gone after its lifetime.
/// </summary>
public class Projectile : MonoBehaviour
{
    private const float HIT_RADIUS = 0.5f;
    private const float LIFETIME = 3f;

    public int damage;

    public Unit source_unit;

    private float age;

    private void Update()
    {
        age += Time.deltaTime;
        if (age > LIFETIME || !source_unit)
        {
            Destroy(gameObject);
            return;
        }

        foreach (Unit unit in Unit.instances)
        {
            if (!unit.CompareTag(source_unit.tag) && unit.health && unit.health.IsTargetable && unit.GetDistance(transform.position) <= HIT_RADIUS)
            {
                Debug.LogFormat("{0} hit {1} for {2}", name, unit.name, damage);
                unit.health.TakeDamage(damage);
                if (unit.combat)
                {
                    unit.combat.AttackedBy(source_unit);
                }
                Destroy(gameObject);
                return;
            }
        }
    }
}
