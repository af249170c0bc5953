/*
 * Watches health every frame. The first time it reads dead, it disables the collider, plays the
 * listed sounds and spawns a prefab under the units parent, giving any agent controller on that
 * prefab a random mode.
 */
using UnityEngine;
/// <summary>
/// Spawns a prefab when the unit dies.
/// </summary>
public class SpawnOnDeath : MonoBehaviour
{
    public GameObject spawnPrefab;
    [AutoGet]
    Health health;
    [AutoGet]
    Collider collider;
    [AutoGet]
    UnitSounds sounds;
    public string[] spawnSound;
    /// <summary>
    /// Latches after the first death, because the component stays alive and Update keeps running.
    /// </summary>
    bool dead = false;
    
    void Update()
    {
        if (!dead && health && health.IsDead)
        {
            dead = true;

            if (collider)
            {
                // prevent it from hitting the player 
                collider.enabled = false;
            }
            
            if (sounds)
            {
                foreach (string effect in spawnSound)
                {
                    sounds.PlaySound(effect);
                }
            }
            
            // The integer Random.Range gives 0 to 119, so the yaw is a whole number of degrees
            // from 120 to 239.
            var o = Object.Instantiate(spawnPrefab, transform.position, Quaternion.Euler(0,120 + Random.Range(0,120),0), DynamicParent.Units);

            if (o)
            {
                var agent = o.GetComponent<AgentController>();

                if (agent)
                {
                    // select random off-task
                    agent.CurrentMode = (AgentController.Mode)UnityEngine.Random.Range(0, 4);
                    Debug.LogFormat("Rescued agent mode: {0}", agent.CurrentMode);
                }
            }
        }
    }
}
