/*
 * End-of-level screen. Start reads the saved game data, shows the crew, ore and crystal counts,
 * and fills the character lineup. Each lineup slot with a matching unit gets that unit's mode
 * skin, and the remaining slots are hidden. The number keys 1–3 toggle three sets of objects on
 * and off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelEndController : MonoBehaviour
{
    public GameObject statusLabel;
    public GameObject[] characterLineup;
    public GameObject[] testSet1;
    public GameObject[] testSet2;
    public GameObject[] testSet3;

    bool test1 = false;
    bool test2 = false;
    bool test3 = false;

    // Start is called before the first frame update
    void Start()
    {
        SavedGame.SaveGameData data = Game.Instance.gameData;
        // The crew count is the number of saved units.
        int agents = data.units.Count;
        int ore = data.resources["ore"];
        int crystal = data.resources["crystal"];

        statusLabel.GetComponent<Text>().text = string.Format("Crew: {0}\nOre: {1}\nCrystal: {2}", agents, ore, crystal);
        Time.timeScale = 1f;

        // Example: 3 units and 5 slots skin slots 0–2 and hide slots 3 and 4. If there are more
        // units than slots, the extra units are not shown.
        for (int i = 0; i < this.characterLineup.Length; ++i)
        {
            if (i < agents)
            {
                AgentController.Mode mode = data.units[i];
                ModeSkin skin = this.characterLineup[i].GetComponent<ModeSkin>();
                skin.SetMode(mode);
            }
            else
            {
                this.characterLineup[i].SetActive(false);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            // Each press flips the flag, and the objects are shown only while it is false. The
            // first press hides the set and the second press shows it again.
            this.test1 = !this.test1;
            foreach (GameObject go in testSet1)
            {
                go.SetActive(!this.test1);
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            this.test2 = !this.test2;
            foreach (GameObject go in testSet2)
            {
                go.SetActive(!this.test2);
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            this.test3 = !this.test3;
            foreach (GameObject go in testSet3)
            {
                go.SetActive(!this.test3);
            }
        }
    }

    public void OnContinue()
    {
        SceneManager.LoadScene("Overworld");
    }
}
