using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;

/// <summary>
/// What the spawn controller reads, from Resources/Data/spawn: the waves that threat sets off, the
/// guard, and the boss with its phases.
/// </summary>
public class SpawnData
{
    public class Wave
    {
        /// <summary>The threat at which this wave is sent.</summary>
        public float threat;
        public string prefab;
        /// <summary>How many each den sends.</summary>
        public int count;
    }

    public class BossPhase
    {
        public bool allow_escape;
        public float escape_threshold;
    }

    public class Spawns
    {
        public List<Wave> waves;
        /// <summary>After the last wave, it is sent again each time threat grows by this much.</summary>
        public float repeat_threat;
        public string guard;
        public string boss;
        public List<BossPhase> boss_phases;
    }

    public Spawns Data;

    public SpawnData()
    {
        string yml = Resources.Load<TextAsset>("Data/spawn").text;

        Data = new DeserializerBuilder().Build().Deserialize<Spawns>(new StringReader(yml));
    }
}
