/*
 * YAML save-game model. SaveGameData holds the run's counters, resources, unit modes, planets and
 * upgrades. Each Planet stores map position, generation settings and hazard flags, and builds the
 * anomaly and warning strings from those flags. The constructor and Reset give every collection a
 * fresh empty instance. Save serializes Data to a file, and Load replaces Data with a newly
 * deserialized object.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

public class SavedGame
{
    /// <summary>
    /// Biome declares three members and Layout four, which equal these two constants.
    /// </summary>
    public const int BIOME_GEN_MAX = 3;
    public const int LAYOUT_GEN_MAX = 4;
    public enum Biome
    {
        Desert = 0,
        Ice,
        Forest
    }

    public enum Layout
    {
        HubAndSpoke = 0,
        Ring,
        Corridor,
        Open
    }

    public class Planet
    {
        public int index { get; set; }
        public Biome biome { get; set; }
        public Layout layout { get; set; }
        public float x { get; set; }
        public float y { get; set; }
        public string name { get; set; }

        public int tier { get; set; }

        public int level { get; set; }

        public int visited { get; set; }

        public bool locked { get; set; }
        public int pods { get; set; }
        public bool hostile { get; set; }
        public bool poison { get; set; }
        public bool meteors { get; set; }
        public bool boss { get; set; }

        public List<int> links { get; set; }

        public bool wormhole { get; set; }

        /// <summary>
        /// A wormhole returns only the distortion line and ignores the other flags. Otherwise each
        /// active hazard adds a line ending in a newline, and a planet with no hazards gives an
        /// empty string.
        /// </summary>
        public string GetAnomaliesString()
        {
            string s = "";
            if (this.wormhole)
            {
                return "- GRAVIMETRIC DISTORTIONS";
            }

            if (this.pods > 0)
            {
                s += "- DISTRESS BEACON DETECTED\n";
            }

            if (this.hostile)
            {
                s += "- ELEVATED HOSTILITY\n";
            }

            if (this.poison)
            {
                s += "- TOXIC ATMOSPHERE\n";
            }

            if (this.meteors)
            {
                s += "- METEOR SHOWERS\n";
            }

            return s;
        }

        /// <summary>
        /// Only poison and meteors count here. Both together give "TOXIC ATMOSPHERE, METEOR
        /// SHOWERS", and the comma is added only when text already exists.
        /// </summary>
        public string GetWarningString()
        {
            string s = "";
            if (this.poison)
            {
                s += "TOXIC ATMOSPHERE";
            }
            if (this.meteors)
            {
                s += (s.Length > 0 ? ", " : "") + "METEOR SHOWERS";
            }

            return s;
        }
    }

    public class SaveGameData
    {
        public int planetsVisited { get; set; }
        public Dictionary<string, int> resources { get; set; }
        public List<AgentController.Mode> units { get; set; }
        public List<Planet> planets { get; set; }
        public int lastPlanet { get; set; }
        public int maxOpenTier { get; set; }
        public HashSet<string> upgrades { get; set; }
    }

    public SaveGameData Data;

    public SavedGame()
    {
        Data = new SaveGameData();
        Reset();
    }

    /// <summary>
    /// Clears the collections and planetsVisited but leaves lastPlanet and maxOpenTier unchanged.
    /// </summary>
    public void Reset()
    {
        Data.resources = new Dictionary<string, int>();
        Data.units = new List<AgentController.Mode>();
        Data.planets = new List<Planet>();
        Data.upgrades = new HashSet<string>();
        Data.planetsVisited = 0;
    }

    public void Save(string filename)
    {
        var serializer = new SerializerBuilder().Build();
        string yml = serializer.Serialize(this.Data);
        Debug.Log("SAVE: " + yml);
        TentacleFile.WriteAllText(filename, yml);
    }

    public void Load(string filename)
    {
        string yml = TentacleFile.ReadAllText(filename);
        Debug.Log("LOAD: " + yml);
        var input = new StringReader(yml);
        var deserializer = new DeserializerBuilder().Build();
        // Data is replaced as a whole object, so any SaveGameData reference held from before the
        // load keeps the old values.
        this.Data = deserializer.Deserialize<SaveGameData>(input);
    }
}
