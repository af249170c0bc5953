/*
 * Spawn queues prefab names, and Update releases one of them every coolDown seconds. Each one is
 * loaded from Resources, placed at the spawner, sent to one of a cached set of unblocked tiles
 * ahead of it and marked idle. Once the queue has drained and attackCooldown seconds have passed
 * since the last spawn, every surviving idle enemy is sent toward the object named spawnTargetName
 * and stops idling. Enabled spawners register themselves in the static instances list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    [Tooltip("Minimum time between spawning individual enemies.")]
    public float coolDown = 1f;
    public float attackCooldown = 2f;
    public string spawnTargetName;

    public static List<Spawner> instances = new List<Spawner>();
    private List<string> spawn_queue = new List<string>();
    private List<EnemyController> attack_queue = new List<EnemyController>();
    private float spawn_cooldown;
    private float attack_cooldown;
    private int spawn_idx = 0;
    private List<Vector3> spawn_idle_positions = new List<Vector3>();

    void Start()
    {
        spawn_cooldown = coolDown;
    }

    void Update()
    {
        spawn_cooldown -= Time.deltaTime;
        attack_cooldown -= Time.deltaTime;

        // Worked example with coolDown 1 and attackCooldown 2: three queued enemies spawn at about
        // 1, 2 and 3 seconds and the queue clears at 4. The attack cooldown set at 3 runs out at
        // 5, and the group is released then.
        if (spawn_cooldown <= 0f)
        {
            if (spawn_queue.Count > 0)
            {
                // spawn next item from queue
                if (spawn_idx < spawn_queue.Count)
                {
                    EnemyController enemy = DoSpawn(spawn_idx);
                    spawn_idx++;

                    if (enemy)
                    {
                        attack_queue.Add(enemy);
                    }
                    
                    // apply longer cooldown delay between spawn waves
                    attack_cooldown = attackCooldown;
                }
                else
                {
                    // The queue is cleared only after every entry has spawned, and the index with
                    // it, so a new Spawn call before the next cooldown tick starts from index 0.
                    spawn_queue.Clear();
                    spawn_idx = 0;
                }
            }
            else
            {
                spawn_idx = 0;
            }

            spawn_cooldown = coolDown;
        }

        // Requiring an empty queue holds the wave back until its last entry has spawned and the
        // queue has been cleared on the following tick.
        if (attack_cooldown <= 0f && spawn_queue.Count == 0 && attack_queue.Count > 0)
        {
            foreach (EnemyController enemy in attack_queue)
            {
                // An enemy destroyed while it idled is skipped.
                if (!enemy)
                {
                    continue;
                }
                // When no object with that name is found, the enemy still stops idling but keeps
                // its idle wander target.
                if (ChooseSpawnDestination(enemy.gameObject, out Vector3 dest))
                {
                    enemy.SetWanderTarget(dest);
                }
                enemy.idle = false;
            }

            attack_queue.Clear();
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

    public void Spawn(string prefab, int count = 1)
    {
        for (int i = 0; i < count; ++i)
        {
            spawn_queue.Add(prefab);
        }
    }

    /// <summary>
    /// Replaces the spawner with the loaded prefab and destroys the spawner's object. If the
    /// resource is not found, it returns null and the spawner stays.
    /// </summary>
    public GameObject SpawnAsReplacement(string prefab)
    {
        var pf = Resources.Load<GameObject>(prefab);
        if (pf)
        {
            var o = Instantiate(pf, transform.position, Quaternion.identity, DynamicParent.NPCs);
            Destroy(gameObject);

            return o;
        }

        return null;
    }

    private EnemyController DoSpawn(int index)
    {
        string prefab = spawn_queue[index];

        // Two inner radii (≈ 2.598 units), one cell's width, ahead of the spawner along its forward
        // axis.
        Vector3 spawn_center_dest = transform.position + transform.forward * HexMetrics.innerRadius * 2; // take length of attack diagonal axis and add a modest move (matching length of that axis)
        // The idle tiles are computed on the first spawn and then cached, so later waves reuse the
        // same positions.
        spawn_idle_positions = spawn_idle_positions.Count == 0 ? MapController.Instance.GroundGrid.GetUnblockedTileCenters(spawn_center_dest, 3) : spawn_idle_positions;

        // Entries cycle through the tiles. With three tiles, indices 0, 1, 2 and 3 use tiles 0, 1,
        // 2 and 0.
        int spawn_idle_idx = index % spawn_idle_positions.Count;
        Vector3 spawn_idle_pos = spawn_idle_positions[spawn_idle_idx];

        var pf = Resources.Load<GameObject>(prefab);
        if (pf)
        {
            // A random offset of up to 0.2 on x and z keeps the spawns from sharing one exact
            // point.
            var o = Instantiate(pf, transform.position + new Vector3(Random.Range(-0.2f, 0.2f), 0, Random.Range(-0.2f, 0.2f)), Quaternion.identity, DynamicParent.NPCs);
            var enemy = o.GetComponent<EnemyController>();
            // An instance without an EnemyController stays in the scene but returns null, so it is
            // never queued for release.
            if (enemy)
            {
                enemy.SetWanderTarget(spawn_idle_pos);
                enemy.idle = true;
                return enemy;
            }
        }

        return null;
    }

    private bool ChooseSpawnDestination(GameObject src, out Vector3 dest)
    {
        dest = Vector3.zero;

        GameObject spawn_target = GameObject.Find(spawnTargetName);
        if (spawn_target)
        {
            dest = MapController.Instance.GroundGrid.GetClosestUnblockedTileCenter(spawn_target.transform.position, src.transform.position, 4);
            return true;
        }

        return false;
    }
}
