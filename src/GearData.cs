using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;

/// <summary>
/// The gear that skins equip, by name: its prefab, default attach point and muzzle. Read from its
/// YAML file when first asked for.
/// </summary>
[CreateAssetMenu(fileName = "new-gear", menuName = "Gear Data")]
public class GearData : ScriptableObject
{
    public class Item
    {
        public string attach;
        public string prefab;
        /// <summary>The name of the transform in the prefab that shots leave from, or null.</summary>
        public string muzzle;
    }

    public TextAsset yaml;

    private Dictionary<string, Item> items;

    public Dictionary<string, Item> Items
    {
        get
        {
            if (items == null)
            {
                items = new DeserializerBuilder().Build().Deserialize<Dictionary<string, Item>>(new StringReader(yaml.text));
            }
            return items;
        }
    }
}
