using UnityEngine;

/// <summary>
/// A shot fired by Combat: the damage it deals and the unit that fired it.
/// </summary>
public class Projectile : MonoBehaviour
{
    public int damage;

    public Unit source_unit;
}
