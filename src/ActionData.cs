using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;

/// <summary>
/// The actions of the action bar, read from Resources/Data/actions.
/// </summary>
public class ActionData
{
    public class Action
    {
        /// <summary>The Resources path of the placeholder that the action builds, or null.</summary>
        public string build;
        public string desc;
        /// <summary>Resource name to amount, as in gameData.resources.</summary>
        public Dictionary<string, int> cost = new Dictionary<string, int>();
    }

    public Dictionary<string, Action> Actions;

    public ActionData()
    {
        string yml = Resources.Load<TextAsset>("Data/actions").text;

        Actions = new DeserializerBuilder().Build().Deserialize<Dictionary<string, Action>>(new StringReader(yml));
    }
}
