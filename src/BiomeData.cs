using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;

/// <summary>
/// What each biome's levels are made of, keyed by the lower-case biome name, plus "boss"; read
/// from Resources/Data/biomes.
/// </summary>
public class BiomeData
{
    public class TileDef
    {
        /// <summary>The tile's place in the ground texture, u then v.</summary>
        public List<float> uv;
        public bool gradient;
    }

    public class WallDef
    {
        public string prefab;
        public List<string> prefabs;
        /// <summary>Footprint lists hold positions in spiral order around the cell: 0 is the cell itself.</summary>
        public List<int> footprint;
        public List<int> require_clear;
        public List<int> require_blocked;
        public List<int> extend;
    }

    public class DecorDef
    {
        public List<string> prefabs;
        public int weight;
        public List<int> wall_distance;
        public List<float> scale_range;
    }

    public class Biome
    {
        public string id;
        /// <summary>0xRRGGBBAA.</summary>
        public uint ambient_color;
        public uint fog_color;
        /// <summary>Resources paths of the den, ore_resource, crystal_resource and pod prefabs.</summary>
        public Dictionary<string, string> props;
        public List<string> spawn;
        public List<TileDef> tiles;
        public List<WallDef> walls;
        public List<DecorDef> decor;
        public float decor_chance;
        public float plateau_height;
        public string ground;
    }

    public Dictionary<string, Biome> Biomes;

    public BiomeData()
    {
        string yml = Resources.Load<TextAsset>("Data/biomes").text;

        Biomes = new DeserializerBuilder().Build().Deserialize<Dictionary<string, Biome>>(new StringReader(yml));
    }
}
