/*
 * Main menu controller. Awake initializes Game and picks how long the menu stays hidden before it
 * appears. Continue and New Game both go through TransitionToOverworld, which hides the menu,
 * shows the loading panel and arms a one-second timer. Update counts that timer down and then
 * calls LoadOverworld. New Game first asks for confirmation through confirmPanel when a save
 * exists, passing StartNewGame and OnNewGameCancel as the two callbacks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class MainMenuEvents : MonoBehaviour
{
    // Helper indicating we want to play the Hydroneer startup that 
    // does not get played when loading this scene later on
    static bool firstTimeLoad = true;

    private const float OVERWORLD_TRANSITION_DELAY = 1f;
    private const float MENU_ACTIVE_DELAY = 1.5f;
    public GameObject motdPanel;

    [Header("Menu Buttons")]
    public Button continueButton;
    public Button newGameButton;
    public GameObject menuPanel;
    public GameObject loadingPanel;
    public Button exitButton;
    public GameObject debugPanel;

    [Header("New Game Confirmation")]
    public ConfirmOverlay confirmPanel;

    bool doLoadOverworld = false;
    float loadOverworldDelay = 0f;
    float menuActiveDelay = 0f;

    void Awake()
    {
        // Runs in Awake so that Game.Instance is ready before Start, Update and ActivateMenu read
        // it.
        Game.EnsureInitialized();

        // A static field survives scene reloads within one run. Only the first menu load waits the
        // full 1.5s, and later loads wait 0.1s.
        if (firstTimeLoad)
        {
            firstTimeLoad = false;
            this.menuActiveDelay = MENU_ACTIVE_DELAY;
        }
        else
        {
            this.menuActiveDelay = 0.1f;
        }
    }

    void Start()
    {
        // Screen size randomly gets set REALLY small on some versions of macOS for some reason
        FixInvalidScreenResolution();

        Time.timeScale = 1f;

        // Awake always leaves a positive delay, so the panel always starts hidden and is revealed
        // by ActivateMenu.
        if (this.menuActiveDelay > 0)
        {
            this.menuPanel.SetActive(false);
        }
    }

    void Update()
    {
        if (
            (Game.DebugCheatsEnabled)
            &&
            (Input.GetButtonDown("DebugOverlayToggle"))
        ) {
            bool isActive = motdPanel.gameObject.activeInHierarchy;
            motdPanel.gameObject.SetActive(! isActive);
        }
        
        // The reveal delay runs first. A pending overworld load counts down only after the menu
        // delay has reached zero.
        if (this.menuActiveDelay > 0f)
        {
            this.menuActiveDelay -= Time.deltaTime;
            if (this.menuActiveDelay <= 0)
            {
                this.ActivateMenu();
            }
        }
        else if (this.doLoadOverworld)
        {
            this.loadOverworldDelay -= Time.deltaTime;
            if (this.loadOverworldDelay < 0f)
            {
                // The flag is cleared before loading, so the load is triggered only once.
                this.doLoadOverworld = false;
                this.LoadOverworld();
            }
        }
    }

    void ActivateMenu()
    {
        this.menuPanel.SetActive(true);

        // With no save, Continue is disabled and focus moves to New Game, so controller navigation
        // starts on a button that works.
        if (!Game.Instance.hasSaveData)
        {
            Debug.Log("disable Continue");
            this.continueButton.interactable = false;
            Util.ResetSelectedGameObject(this.newGameButton.gameObject);
        }
        else
        {
            Debug.LogFormat("reset selected object to Continue: {0}", continueButton.gameObject);
            Util.ResetSelectedGameObject(this.continueButton.gameObject);
        }
    }

    private void FixInvalidScreenResolution()
    {
        Debug.LogWarningFormat("Detected screen resolution {0} x {1} @ {2}, {3}", Screen.currentResolution.width, Screen.currentResolution.height, Screen.currentResolution.refreshRate, Screen.fullScreenMode);
        Debug.LogWarningFormat("Detected window size {0} x {1}", Screen.width, Screen.height);

        // If the window size is bigger than 320x240 assume everything is fine
        if (Screen.width >= 320 && Screen.height >= 240)
        {
            return;
        }
        Debug.LogWarningFormat("FixInvalidScreenResolution detected invalid screen size {0} x {1}", Screen.width, Screen.height);

        // enumerate screen resolulutions
        int index = Screen.resolutions.Length - 1;
        Resolution lowest = Screen.resolutions[index];
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            Resolution res = Screen.resolutions[i];
            Debug.LogFormat("RES {0} ({1}, {2}, {3}Hz)", i, res.width, res.height, res.refreshRate);
            if (res.width > lowest.width || res.height > lowest.height)
            {
                index = i;
            }
        }
        Debug.LogWarningFormat("Attempt fallback to resolution {0} x {1}, {2}", lowest.width, lowest.height, Screen.fullScreenMode);
        Screen.SetResolution(lowest.width, lowest.height, Screen.fullScreenMode);
    }

    public void OnContinue()
    {
        TransitionToOverworld();
    }

    void LoadOverworld()
    {
        if (Game.Instance.hasSaveData)
        {
            Debug.Log("LoadOverworld");
            SceneManager.LoadScene("Overworld");
        }
        else
        {
            Debug.Log("LoadOverworld has no save data.");
        }
    }

    public void OnNewGame()
    {
        if (Game.Instance.hasSaveData)
        {
            // Both callbacks hide the panel. Confirming starts the game and cancelling puts focus
            // back on New Game.
            this.confirmPanel.Show("ERASE PROGRESS?", "There is already a game in progress. Starting a new game will erase the current game. Would you like to continue?", this.StartNewGame, this.OnNewGameCancel, "NEW GAME", "CANCEL");
        }
        else
        {
            this.StartNewGame();
        }
    }

    public void StartNewGame()
    {
        Debug.Log("StartNewGame");
        // Hide is also called on the direct path from OnNewGame, where no confirmation was shown.
        this.confirmPanel.Hide();
        // Reset comes before Save, so the fresh state is written before the overworld load begins.
        Game.Instance.Reset();
        Game.Instance.Save();
        this.TransitionToOverworld();
    }

    void TransitionToOverworld()
    {
        // Hiding the menu here also stops a second button press during the one-second delay.
        this.doLoadOverworld = true;
        this.loadOverworldDelay = OVERWORLD_TRANSITION_DELAY;
        Debug.LogFormat("TransitionToOverworld {0}", this.loadOverworldDelay);
        if (this.menuPanel)
        {
            this.menuPanel.SetActive(false);
        }
        if (this.loadingPanel)
        {
            this.loadingPanel.SetActive(true);
        }
    }

    public void OnNewGameCancel()
    {
        this.confirmPanel.Hide();
        Util.ResetSelectedGameObject(this.newGameButton.gameObject);
    }

    public void OnOptions()
    {
        SceneManager.LoadScene("Options");
    }

    public void OnCredits()
    {
        SceneManager.LoadScene("Credits");
    }

    public void OnExit()
    {
        TentacleFile.Shutdown();
        Application.Quit();
    }

    public void OnLogoButton()
    {
        Debug.Log("BOOP");
    }
}
