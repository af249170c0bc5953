using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends the creatures at the crew. Threat builds up as the crew reveal the planet and kill
/// creatures; each threshold in SpawnData sends a wave from every den. Guards are put down where
/// the level asks for them. On a boss planet a den gives way to the boss, once for each phase,
/// and the ship stays locked down until the last phase is over.
/// </summary>
public class SpawnController : MonoBehaviour
{
    public static SpawnController Instance { get; private set; }

    private float threat;
    private int nextWave;
    private float nextThreat;
    private int bossPhase;

    public float Threat
    {
        get { return threat; }
    }

    private SpawnData.Spawns Data
    {
        get { return Game.SpawnData.Data; }
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>Runs after PlayerController.Start has landed the ship.</summary>
    private void Start()
    {
        nextThreat = Data.waves[0].threat;

        if (Game.Instance.currentPlanet.boss)
        {
            PlayerController.Instance.ship.IsLockedDown = true;
            SpawnBoss();
        }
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
        threat += amount;

        while (threat >= nextThreat)
        {
            SpawnData.Wave wave = Data.waves[Mathf.Min(nextWave, Data.waves.Count - 1)];
            nextWave++;
            nextThreat = nextWave < Data.waves.Count ? Data.waves[nextWave].threat : nextThreat + Data.repeat_threat;

            if (Game.Instance.DebugNoSpawn)
            {
                continue;
            }

            Debug.LogFormat("Wave at threat {0}: {1} x{2} from {3} dens", threat, wave.prefab, wave.count, Spawner.instances.Count);
            foreach (Spawner den in Spawner.instances)
            {
                den.Spawn(wave.prefab, wave.count);
            }
        }
    }

    /// <summary>A guard that stays near pos.</summary>
    public void SpawnGuard(Vector3 pos)
    {
        if (Game.Instance.DebugNoSpawn)
        {
            return;
        }

        GameObject guard = Instantiate(Resources.Load<GameObject>(Data.guard), pos, Quaternion.identity, DynamicParent.NPCs);
        EnemyController enemy = guard.GetComponent<EnemyController>();
        enemy.leash = true;
        enemy.leashPos = pos;
    }

    /// <summary>The boss's phase is over: the next one starts, or after the last the ship is free.</summary>
    public void AdvanceBossPhase()
    {
        // The boss also leaves when the level is torn down; that is no phase.
        if (!PlayerController.Instance || !PlayerController.Instance.Playing)
        {
            return;
        }

        bossPhase++;
        if (bossPhase < Data.boss_phases.Count)
        {
            SpawnBoss();
        }
        else
        {
            Debug.Log("Boss defeated");
            PlayerController.Instance.ship.IsLockedDown = false;
        }
    }

    /// <summary>The den furthest from the ship gives way to the boss, set up for this phase.</summary>
    private void SpawnBoss()
    {
        Vector3 shipPos = PlayerController.Instance.ship.transform.position;
        Spawner den = null;
        foreach (Spawner candidate in Spawner.instances)
        {
            if (!den || (candidate.transform.position - shipPos).sqrMagnitude > (den.transform.position - shipPos).sqrMagnitude)
            {
                den = candidate;
            }
        }

        GameObject boss = den ? den.SpawnAsReplacement(Data.boss) : null;
        if (!boss)
        {
            Debug.LogWarning("No den left for the boss");
            bossPhase = Data.boss_phases.Count - 1;
            AdvanceBossPhase();
            return;
        }

        SpawnData.BossPhase phase = Data.boss_phases[bossPhase];
        FinalBoss finalBoss = boss.GetComponent<FinalBoss>();
        finalBoss.allowEscape = phase.allow_escape;
        finalBoss.escapeThreshold = phase.escape_threshold;
        Debug.LogFormat("Boss phase {0}: escape {1} below {2}", bossPhase + 1, phase.allow_escape, phase.escape_threshold);
    }
}
