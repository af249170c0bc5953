/*
 * Reads the Data/soundsets text asset from Resources once per instance, in the constructor, and
 * turns its YAML into sound sets keyed by name.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;

/// <summary>
/// The sound sets that UnitSounds plays from, by name; read from Resources/Data/soundsets.
/// </summary>
public class SoundSets
{
    public class SoundEffect
    {
        public string path;
        public string alias;
        public float cooldown_min;
        public float cooldown_max;
    }

    public class SoundSet
    {
        public string step_base;
        public string effect_path;
        public string effect_base;
        public Dictionary<string, SoundEffect> effects;
    }

    public Dictionary<string, SoundSet> Sets;

    public SoundSets()
    {
        string yml = Resources.Load<TextAsset>("Data/soundsets").text;

        // The deserializer is built with default settings, so YAML keys must match field names
        // such as step_base exactly, and an unknown key fails the load.
        Sets = new DeserializerBuilder().Build().Deserialize<Dictionary<string, SoundSet>>(new StringReader(yml));
    }
}
