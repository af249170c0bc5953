/*
 * Mission-summary screen shown at the end of a run. Start fills in the ore, crystal and
 * planets-visited text and hides the continue button. Each frame, Update scrolls the text and
 * shows the button once continueButtonDelay has passed. A lose continue resets the game at once
 * and loads the main menu. A win continue sets fadeOut instead. Update then fades the overlay in,
 * moves the ship, and after FADE_TIME does the same reset and load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameOverController : MonoBehaviour
{
    float screenTime = 0f;
    bool buttonDone = false;
    float fadeTime = 0f;
    bool fadeOut = false;
    const float FADE_TIME = 5f;
    const float SHIP_VELOCITY = 20f;

    public Text missionInfoText;
    public RectTransform scroll;
    public float scrollRate;
    public Button continueButton;
    public float continueButtonDelay;
    public GameObject ship;
    public Image fadeImage;

    void Start()
    {
        Time.timeScale = 1f;
        SavedGame.SaveGameData data = Game.Instance.gameData;
        // The resources dictionary must hold the keys "ore" and "crystal", because the indexer
        // throws if either key is missing.
        int oreGathered = data.resources["ore"];
        int crystalGathered = data.resources["crystal"];
        int planetsVisited = data.planetsVisited;
        missionInfoText.text = string.Format("ORE: {0}\nCRYSTAL: {1}\nPLANETS VISITED: {2}", oreGathered, crystalGathered, planetsVisited);
        if (continueButton)
        {
            continueButton.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        screenTime += Time.deltaTime;
        if (scroll && scrollRate > 0f)
        {
            scroll.position += new Vector3(0, scrollRate * Time.deltaTime, 0);
        }
        // buttonDone makes sure the button is shown and focused only once and is not re-selected
        // every frame.
        if (!buttonDone && continueButton && (screenTime > continueButtonDelay))
        {
            continueButton.gameObject.SetActive(true);
            Util.ResetSelectedGameObject(continueButton.gameObject);
            buttonDone = true;
        }

        if (fadeOut)
        {
            fadeTime += Time.deltaTime;
            if (fadeImage)
            {
                // The normalized time is clamped to 0–1 and then eased. Example: 2.5s of 5s gives
                // 0.5, and smoothstep keeps that at 0.5, while 1s gives 0.2 and eases to about
                // 0.10.
                float alpha = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(fadeTime / FADE_TIME));
                Color c = fadeImage.color;
                c.a = alpha;
                fadeImage.color = c;
            }
            // The overlay reaches full alpha at 5s, and the scene loads on the first frame after
            // that.
            if (fadeTime > FADE_TIME)
            {
                OnFadeEnd();
            }
            if (ship)
            {
                // Moves the ship 20 units per second along +z while the fade runs.
                ship.transform.position += new Vector3(0f, 0f, SHIP_VELOCITY * Time.deltaTime);
            }
        }
    }

    public void OnLoseContinue()
    {
        GameOver();
        SceneManager.LoadScene("MainMenu");
    }

    public void OnWinContinue()
    {
        if (continueButton)
        {
            continueButton.gameObject.SetActive(false);
        }
        fadeOut = true;
    }

    void OnFadeEnd()
    {
        GameOver();
        SceneManager.LoadScene("MainMenu");
    }

    void GameOver()
    {
        Game.Instance.Reset();
    }
}
