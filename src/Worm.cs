/*
 * Switches a worm between emerged and submerged states. Each public handler sets the capsule
 * radius from the matching field, passes a kinematic value to the enemy controller and hides or
 * shows the listed objects.
 */
using UnityEngine;

public class Worm : MonoBehaviour
{
    public float emerged;
    public float submerged;

    // hide any objects that should disappear when submerged
    public GameObject[] submergeHiddenObjects;

    [AutoGet]
    private CapsuleCollider capsule_collider;

    [AutoGet] 
    private EnemyController enemy;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void OnWormSubmerge()
    {
        capsule_collider.radius = submerged;
        // Submerging passes 0 and emerging passes 1.
        enemy.SetKinematic(0);
        HideSubmergeObjects();
    }

    public void OnWormEmerge()
    {
        capsule_collider.radius = emerged;
        enemy.SetKinematic(1);
        ShowSubmergeObjects();
    }

    void HideSubmergeObjects()
    {
        foreach (GameObject obj in submergeHiddenObjects)
        {
            obj.SetActive(false);
        }
    }

    void ShowSubmergeObjects()
    {
        foreach (GameObject obj in submergeHiddenObjects)
        {
            obj.SetActive(true);
        }
    }
}
