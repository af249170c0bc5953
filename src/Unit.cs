/*
 * Gives each unit a radius for edge-to-edge distances, a static registry of enabled units, and
 * selection and hover visuals. It also keeps a list of units locked onto it. Targeters add and
 * remove themselves through AddTargetLock and RemoveTargetLock. The lock indicator is shown while
 * that list is non-empty, and IsUnderAttack reports whether any locker is tagged Enemy.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AutoGet))]
public class Unit : MonoBehaviour
{
    public bool selectable;
    public GameObject selectionIndicatorPrefab;
    public GameObject targetIndicatorPrefab;
    
    [AutoGet]
    [HideInInspector]
    public Health health;
    [AutoGet]
    [HideInInspector]
    public Resource resource;
    [AutoGet]
    [HideInInspector]
    public HexGridAgent agent;
    [AutoGet]
    [HideInInspector]
    public UnitSounds sounds;
    [AutoGet]
    [HideInInspector]
    public Combat combat;
    public float radius = 1f;
    /// <summary>
    /// The indicator exists only for selectable units, so for other units only the flag changes.
    /// </summary>
    public bool IsSelected
    {
        get
        {
            return selected;
        }
        set
        {
            selected = value;
            if (selectable)
            {
                selectionIndicator.SetActive(selected);
            }
        }
    }
    public bool IsTargetLocked
    {
        get
        {
            return hasTargetLocked.Count > 0;
        }
    }
    public bool IsUnderAttack
    {
        get
        {
            foreach (Unit unit in hasTargetLocked)
            {
                if (unit.CompareTag("Enemy"))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public int clickPriority = 1;

    [Tooltip("Player can order a unit to target lock/follow this unit")]
    public bool targetable = true;

    public bool isEnemyCombatTarget = true;

    public static List<Unit> instances = new List<Unit>();

    
    /// <summary>
    /// Holds one entry per AddTargetLock call, and RemoveTargetLock removes one entry. The lock
    /// indicator therefore stays until every lock is released.
    /// </summary>
    private List<Unit> hasTargetLocked = new List<Unit>();
    private static Color HOVER_SHADOW = Util.ColorFromUInt32(0xe1ce37ff);
    private static Color DEF_SHADOW = Util.ColorFromUInt32(0x4c4c4cff);

    private bool selected;
    private bool hovered = false;
    
    private GameObject selectionIndicator;
    private GameObject targetIndicator;
    MaterialPropertyBlock unityMaterialProperties = null;
    /// <summary>
    /// A scratch list shared by all units, filled and cleared on each hover update so no new list
    /// is allocated.
    /// </summary>
    private static List<Renderer> renderers = new List<Renderer>();

    public bool Hovered {
        get => hovered; set
        {
            hovered = value;
            UpdateHoveredState();
        }
    }

    void Awake()
    {
        unityMaterialProperties = new MaterialPropertyBlock();
    }

    void Start()
    {
        if (selectable)
        {
            selectionIndicator = Instantiate(selectionIndicatorPrefab, gameObject.transform);
            selectionIndicator.SetActive(false);
        }
    }

    void OnEnable()
    {
        instances.Add(this);
    }

    void OnDisable()
    {
        instances.Remove(this);
    }

    void OnDrawGizmosSelected()
    {
        DebugExtension.DrawCircle(transform.position, radius);
    }

    /// <summary>
    /// Represents distance between units, not centres.
    /// </summary>
    public float GetDistance(Unit target)
    {
        // Worked example: centres 5 apart with radii 1 and 1.5 give 2.5. Overlapping units give a
        // negative value.
        return (target.transform.position - transform.position).magnitude - CombinedRadius(target);
    }

    // Get distance to some specific position, one unit's radius away from units should be subtracted for the distance to the unit's edge
    public float GetDistance(Vector3 pt)
    {
        // Only this unit's radius is subtracted, because a point has no radius.
        return (pt - transform.position).magnitude - radius;
    }

    public float CombinedRadius(Unit target)
    {
        return target.radius + radius;
    }

    /// <summary>
    /// Return the position approaching another unit's centre to the edge, offset along
    /// the direction by the specified distance (positive extends towards them, negative
    /// leaves a gap).
    /// </summary>
    public Vector3 GetApproachPosition(Unit target, float distance = 0f)
    {
        Vector3 difference = target.transform.position - transform.position;
        // The point lies CombinedRadius plus distance from this unit's centre toward the target.
        // With this unit at the origin, a target at (10,0,0), radii of 1 each and distance 0.5, it
        // is (2.5,0,0).
        return transform.position + difference.normalized * (CombinedRadius(target) + distance);
    }

    public void AddTargetLock(Unit unit)
    {
        hasTargetLocked.Add(unit);
        RefreshTargetLock();
    }

    public void RemoveTargetLock(Unit unit)
    {
        hasTargetLocked.Remove(unit);
        RefreshTargetLock();
    }
    
    void RefreshTargetLock()
    {
        // alert ring
        if (targetIndicatorPrefab)
		{
			if (hasTargetLocked.Count > 0)
			{
				// The indicator is instantiated on the first lock and after that only shown or
				// hidden.
				if (!targetIndicator)
				{
					targetIndicator = Instantiate(targetIndicatorPrefab, gameObject.transform);
				}

				targetIndicator.SetActive(true);
			}
			else
			{
				if(targetIndicator)
				{
					targetIndicator.SetActive(false);
				}
			}
        }
    }

    void UpdateHoveredState()
    {
        unityMaterialProperties.SetColor("_SColor", hovered ? HOVER_SHADOW : DEF_SHADOW);
        // Only active renderers under this object are collected, and each one receives the block
        // holding the shadow colour for the current hover state.
        GetComponentsInChildren(renderers);
        foreach (Renderer renderer in renderers)
        {
            renderer.SetPropertyBlock(unityMaterialProperties);
        }
        renderers.Clear();
    }
}
