using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;

/// <summary>
/// Every upgrade the campaign can own, by id, with its description; read from
/// Resources/Data/upgrades.
/// </summary>
public class UpgradeData
{
    public Dictionary<string, string> Upgrades;

    public UpgradeData()
    {
        string yml = Resources.Load<TextAsset>("Data/upgrades").text;

        Upgrades = new DeserializerBuilder().Build().Deserialize<Dictionary<string, string>>(new StringReader(yml));
    }
}
