using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;

/// <summary>
/// The character rigs by name: the model, where gear attaches, and which parts follow the mode or
/// take the body material. Read from its YAML file when first asked for.
/// </summary>
[CreateAssetMenu(fileName = "new-rigs", menuName = "Rig Data")]
public class RigData : ScriptableObject
{
    public class AttachPoint
    {
        public string bone;
    }

    public class Rig
    {
        public string model;
        public Dictionary<string, AttachPoint> attachPoints = new Dictionary<string, AttachPoint>();
        public List<string> modeParts = new List<string>();
        public List<string> bodyMaterialParts = new List<string>();
    }

    public TextAsset yaml;

    private Dictionary<string, Rig> rigs;

    public Dictionary<string, Rig> Rigs
    {
        get
        {
            if (rigs == null)
            {
                rigs = new DeserializerBuilder().Build().Deserialize<Dictionary<string, Rig>>(new StringReader(yaml.text));
            }
            return rigs;
        }
    }
}
