using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The planet map: a button for each unlocked planet, named Planet and its index, with the
/// planet's name, anomalies and warnings, that visits it.
/// </summary>
public class OverworldEvents : MonoBehaviour
{
    public Button planetButtonPrefab;
    public Transform planetList;

    HashSet<SavedGame.Planet> shownPlanets = new HashSet<SavedGame.Planet>();

    void Start()
    {
        ShowUnlockedPlanets();
    }

    /// <summary>
    /// Adds a button for each unlocked planet that has none yet, so planets opened while the map
    /// is shown appear at once.
    /// </summary>
    void ShowUnlockedPlanets()
    {
        foreach (SavedGame.Planet planet in Game.Instance.gameData.planets)
        {
            if (planet.locked || shownPlanets.Contains(planet))
            {
                continue;
            }

            Button button = Instantiate(planetButtonPrefab, planetList);
            button.name = "Planet" + planet.index;
            button.transform.Find("Label").GetComponent<Text>().text = planet.name;
            button.transform.Find("Anomalies").GetComponent<Text>().text = planet.GetAnomaliesString();
            button.transform.Find("Warning").GetComponent<Text>().text = planet.GetWarningString();
            SavedGame.Planet p = planet;
            button.onClick.AddListener(() => OnVisit(p));
            shownPlanets.Add(planet);

            Debug.LogFormat("Planet{0}: {1} tier {2} {3} {4}", planet.index, planet.name, planet.tier, planet.GetAnomaliesString().Replace("\n", " "), planet.GetWarningString());
        }
    }

    void OnVisit(SavedGame.Planet planet)
    {
        Debug.LogFormat("Visit {0} (tier {1}, {2}, {3})", planet.name, planet.tier, planet.biome, planet.layout);
        Game.Instance.Visit(planet);
    }

    public void OnDebugUnlock()
    {
        Game.Instance.DebugUnlockAllPlanets();
        ShowUnlockedPlanets();
    }
}
