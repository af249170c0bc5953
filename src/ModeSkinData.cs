using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;

/// <summary>
/// The look of each mode, keyed by the lower-case mode name, read from its YAML file when first
/// asked for.
/// </summary>
[CreateAssetMenu(fileName = "new-mode-skins", menuName = "Mode Skin Data")]
public class ModeSkinData : ScriptableObject
{
    public class Equip
    {
        public string gear;
        /// <summary>Overrides the gear's own attach point when set.</summary>
        public string attach;
    }

    public class Skin
    {
        public List<Equip> equip = new List<Equip>();
        public string bodyMaterial;
    }

    public TextAsset yaml;

    private Dictionary<string, Skin> skins;

    public Dictionary<string, Skin> Skins
    {
        get
        {
            if (skins == null)
            {
                skins = new DeserializerBuilder().Build().Deserialize<Dictionary<string, Skin>>(new StringReader(yaml.text));
            }
            return skins;
        }
    }
}
