using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the planets of a new campaign: tiers of planets from 1 up to a single boss planet. Each
/// planet sits in the list at its own index, the planets of a tier next to each other, and every
/// planet above tier 1 links to one or two planets of the tier below.
/// </summary>
public static class OverworldGenerator
{
    private const int TIER_COUNT = 5;
    private const int MIN_TIER_PLANETS = 3;
    private const int MAX_TIER_PLANETS = 5;

    private static readonly string[] nameStarts = { "Ka", "Zor", "Ve", "Ul", "Tra", "Mo", "Xi", "Bel", "Qu", "Or", "Syl", "Dra" };
    private static readonly string[] nameMiddles = { "", "ra", "no", "li", "the", "va", "ku", "so" };
    private static readonly string[] nameEnds = { "x", "n", "th", "ra", "us", "is", "on", "ar", "e" };

    public static List<SavedGame.Planet> Generate()
    {
        List<SavedGame.Planet> planets = new List<SavedGame.Planet>();
        List<SavedGame.Planet> lowerTier = new List<SavedGame.Planet>();

        for (int tier = 1; tier <= TIER_COUNT; tier++)
        {
            bool bossTier = (tier == TIER_COUNT);
            int count = bossTier ? 1 : Random.Range(MIN_TIER_PLANETS, MAX_TIER_PLANETS + 1);
            List<SavedGame.Planet> thisTier = new List<SavedGame.Planet>();

            for (int i = 0; i < count; i++)
            {
                SavedGame.Planet p = new SavedGame.Planet();
                p.index = planets.Count;
                p.tier = tier;
                p.level = tier;
                p.name = MakeName();
                p.biome = (SavedGame.Biome)Random.Range(0, SavedGame.BIOME_GEN_MAX);
                p.layout = (SavedGame.Layout)Random.Range(0, SavedGame.LAYOUT_GEN_MAX);
                // Tiers run left to right; a tier's planets spread from bottom to top.
                p.x = tier;
                p.y = (count == 1) ? 0.5f : (float)i / (count - 1);
                p.locked = (tier > 1);
                p.boss = bossTier;
                p.hostile = (tier > 1) && (Random.value < 0.3f);
                p.poison = (tier > 2) && (Random.value < 0.25f);
                p.meteors = (tier > 2) && (Random.value < 0.25f);
                p.pods = (Random.value < 0.3f) ? 1 : 0;
                p.wormhole = (tier > 1) && !bossTier && (Random.value < 0.1f);
                p.links = new List<int>();

                if (bossTier)
                {
                    // Every route ends at the boss.
                    foreach (SavedGame.Planet lower in lowerTier)
                    {
                        p.links.Add(lower.index);
                    }
                }
                else if (lowerTier.Count > 0)
                {
                    // The lower planet at the same height, and sometimes its neighbour too.
                    int nearest = Mathf.RoundToInt(p.y * (lowerTier.Count - 1));
                    p.links.Add(lowerTier[nearest].index);

                    int other = nearest + ((Random.value < 0.5f) ? -1 : 1);
                    if (other >= 0 && other < lowerTier.Count && Random.value < 0.5f)
                    {
                        p.links.Add(lowerTier[other].index);
                    }
                }

                planets.Add(p);
                thisTier.Add(p);
            }

            lowerTier = thisTier;
        }

        return planets;
    }

    private static string MakeName()
    {
        string name = nameStarts[Random.Range(0, nameStarts.Length)]
            + nameMiddles[Random.Range(0, nameMiddles.Length)]
            + nameEnds[Random.Range(0, nameEnds.Length)];

        // Some planets carry a catalogue number.
        if (Random.value < 0.3f)
        {
            name += string.Format("-{0}", Random.Range(2, 100));
        }

        return name.ToUpper();
    }

    /// <summary>
    /// Logs a handful of names, to see what the generator makes.
    /// </summary>
    public static void MakeSomeNames()
    {
        for (int i = 0; i < 10; i++)
        {
            Debug.Log("Planet name: " + MakeName());
        }
    }
}
