using System;
using System.Collections.Generic;
using FMODUnity;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Options screen: page panels, graphics dropdowns, volume and UI-scale sliders, edge-pan speed,
/// and a Rewired ControlMapper for key binding.
/// </summary>
public class OptionsEvents : MonoBehaviour
{
    public GameObject graphicsPanel;
    public GameObject graphicsSelectFirst;
    public GameObject soundPanel;
    public GameObject soundSelectFirst;
    public GameObject gameplayPanel;
    public GameObject gameplaySelectFirst;
    public GameObject selectAfterKeybinding;
    public GameObject navBarPanel;
    public Toggle[] pageToggles;

    /// <summary>
    /// Counts down in LateUpdate and rebuilds the graphics dropdowns when it hits zero.
    /// Post-decrement from 2 means the refresh runs on the third LateUpdate. After that it goes
    /// negative and stays idle until reset to GRAPHICS_SKIP.
    /// </summary>
    private int graphicsOptionsSkipFrames = 2;
    private const int GRAPHICS_SKIP = 2;

    public StudioEventEmitter optionsSnapshot;

    public bool autoSetupOnStart = true;

    public Slider uiScaleSlider;
    public Text uiScaleText;

    public Dropdown display;
    public Dropdown resolution;
    public Dropdown quality;
    public Dropdown screenMode;
    private int resolution_count;

    public Slider masterSlider;
    public Slider musicSlider;
    public Slider soundSlider;
    public string soundEffectTestEvent;
    public Slider edgePanSpeed;

    public GameObject switchPanel;
    public GameObject switchSelectFirst;
    public Slider switch_uiScaleSlider;
    public Text switch_uiScaleText;
    public Slider switch_masterSlider;
    public Slider switch_musicSlider;
    public Slider switch_soundSlider;

    public GameObject mainCanvas;
    public GameObject controlMapperPrefab;
    public Action OnBackEvent;

    ControlMapper controlMapper;
    bool setup_complete = false;
    string[] screen_modes = {"Windowed", "Fullscreen"};

    // Start is called before the first frame update
    void Start()
    {
        Debug.LogFormat("Start");
        // A new ControlMapper is created on each Start. Its close event restores the main canvas.
        GameObject cmp_go = Instantiate(this.controlMapperPrefab);
        this.controlMapper = cmp_go.GetComponent<ControlMapper>();
        this.controlMapper.onScreenClosed += this.OnControlsClosed;
        if (this.autoSetupOnStart)
        {
            this.DoSetup();
        }
    }

    /// <summary>
    /// Sliders are filled before setup_complete is set. Their handlers return early, so the initial
    /// values are not written back and play no test sound.
    /// </summary>
    public void DoSetup()
    {
        Debug.LogFormat("DoSetup uiScale {0}", Game.Instance.uiScale);

        this.optionsSnapshot.Play();
        this.switchPanel.SetActive(false);  // Hide it!
        this.masterSlider.value = Game.Instance.masterVolume;
        this.musicSlider.value = Game.Instance.musicVolume;
        this.soundSlider.value = Game.Instance.soundVolume;
        this.edgePanSpeed.value = Game.Instance.edgePanSpeed;

        // UI Scale
        this.uiScaleSlider.minValue = Game.MIN_UISCALE;
        this.uiScaleSlider.maxValue = Game.MAX_UISCALE;
        this.uiScaleSlider.value = Game.Instance.uiScale;

        this.pageToggles[0].isOn = true;

        this.OnGraphics();

        this.UpdateScaleText();

        this.setup_complete = true;
    }

    void LateUpdate()
    {
        // HACK
        // Some of this info does not seem to be possible to instantly capture when the
        // window is resized programatically. We use a slight delay to capture these values
        // after a frame has passed.
        if (this.graphicsOptionsSkipFrames-- == 0)
        {
            this.RefreshGraphicsOptions();
        }
    }

    void OnEnable()
    {

    }

    void OnDisable()
    {
        // While disabled, slider events are ignored until DoSetup runs again.
        this.setup_complete = false;
    }

    /// <summary>
    /// Rebuilds the display, resolution, quality and screen-mode dropdowns from the current screen
    /// state.
    /// </summary>
    private void RefreshGraphicsOptions()
    {
        Debug.LogFormat("RefreshGraphicsOptions({0}, {1}, {2}, {3}Hz)", Screen.width, Screen.height, Screen.fullScreen, Screen.currentResolution.refreshRate);

        // Figure out what displays the game could be launched on
        List<Dropdown.OptionData> displayOptions = new List<Dropdown.OptionData>();
        for (int i = 0; i < Display.displays.Length; i++)
        {
            Display disp = Display.displays[i];
            Dropdown.OptionData opt = new Dropdown.OptionData(string.Format("DISPLAY {0} ({1} x {2})", i + 1, disp.systemWidth, disp.systemHeight));
            displayOptions.Add(opt);
        }
        this.display.options = displayOptions;
        this.display.value = TentaclePrefs.GetInt("UnitySelectMonitor");

        // Figure out what resolutions this display supports
        int bestResIndex = Screen.resolutions.Length - 1;
        bool bestResAccepted = false;
        List<Dropdown.OptionData> resolutionOptions = new List<Dropdown.OptionData>();
        // Add them in reverse order so the first item is the highest resolution
        for (int i = Screen.resolutions.Length - 1; i >= 0; i--)
        {
            Resolution res = Screen.resolutions[i];
            Dropdown.OptionData opt = new Dropdown.OptionData(res.ToString());
            resolutionOptions.Add(opt);
        }
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            Resolution res = Screen.resolutions[i];
            Debug.LogFormat("RES {0} ({1}, {2}, {3}Hz)", i, res.width, res.height, res.refreshRate);
            // Find an index on the list that best resembles the current resolution length/height
            if (!bestResAccepted)
            {
                if (res.width == Screen.width && res.height == Screen.height)
                {
                    bestResIndex = i;
                    bestResAccepted = res.refreshRate == Screen.currentResolution.refreshRate;
                    Debug.LogFormat("   best match so far, exact {0}", bestResAccepted);
                }
                else if (!Screen.fullScreen)
                {
                    // HACK when in windowed mode the width and height is odd, accept the best available
                    if (res.width == Screen.currentResolution.width && res.height == Screen.currentResolution.height)
                    {
                        bestResIndex = i;
                        Debug.LogFormat("   best match so far");
                    }
                }
            }
        }
        this.resolution.options = resolutionOptions;
        // Since we sorted most to least resolution, the best Current index (least amount of percentage missing) is calculated with this math
        this.resolution.value = this.resolution.options.Count - 1 - bestResIndex;
        // Cache resolution count so if it changes we know to update the resolution dropdown (device change or some kind of weirdness, etc)
        this.resolution_count = Screen.resolutions.Length;

        // Figure out what quality levels are available
        List<Dropdown.OptionData> qualityOptions = new List<Dropdown.OptionData>();
        for (int i = 0; i < QualitySettings.names.Length; i++)
        {
            Dropdown.OptionData opt = new Dropdown.OptionData(QualitySettings.names[i]);
            qualityOptions.Add(opt);
        }
        this.quality.options = qualityOptions;
        this.quality.value = QualitySettings.GetQualityLevel();

        // Screen modes
        List<Dropdown.OptionData> screenModeOptions = new List<Dropdown.OptionData>();
        for (int i = 0; i < this.screen_modes.Length; i++)
        {
            Dropdown.OptionData opt = new Dropdown.OptionData(this.screen_modes[i]);
            screenModeOptions.Add(opt);
        }
        this.screenMode.options = screenModeOptions;
        // Index 0 is windowed and 1 is fullscreen, matching the order of screen_modes.
        this.screenMode.value = Screen.fullScreen ? 1 : 0;
    }

    /// <summary>
    /// Options and prefs are saved before leaving. OnBackEvent lets a host close the screen in
    /// place; without one the main menu scene loads.
    /// </summary>
    public void OnBack()
    {
        Game.Instance.edgePanSpeed = this.edgePanSpeed.value;
        Game.Instance.SaveOptions();
        TentaclePrefs.Save();
        optionsSnapshot.Stop();
        if (this.OnBackEvent != null)
        {
            this.OnBackEvent();
        }
        else
        {
            // This is a hack which prevents softlocking
            SceneManager.LoadScene("MainMenu");
        }
    }

    public void OnControls()
    {
        this.mainCanvas.SetActive(false);
        this.controlMapper.Open();
    }

    /// <summary>
    /// Key bindings may have changed, so Game is told to pick them up.
    /// </summary>
    public void OnControlsClosed()
    {
        this.mainCanvas.SetActive(true);

        Util.ResetSelectedGameObject(this.selectAfterKeybinding);

        Game.KeyBindChanged();
    }

    public void OnSwitch()
    {
        this.graphicsPanel.SetActive(false);
        this.soundPanel.SetActive(false);
        this.gameplayPanel.SetActive(false);
        this.switchPanel.SetActive(true);

        Util.ResetSelectedGameObject(this.switchSelectFirst);
    }

    public void OnSound()
    {
        this.graphicsPanel.SetActive(false);
        this.soundPanel.SetActive(true);
        this.gameplayPanel.SetActive(false);

        Util.ResetSelectedGameObject(this.soundSelectFirst);
    }

    public void OnGraphics()
    {
        this.graphicsPanel.SetActive(true);
        this.soundPanel.SetActive(false);
        this.gameplayPanel.SetActive(false);

        // Re-arms the delayed refresh, so the dropdowns show the current screen state.
        this.graphicsOptionsSkipFrames = GRAPHICS_SKIP;

        Util.ResetSelectedGameObject(this.graphicsSelectFirst);
    }

    public void OnGameplay()
    {
        this.graphicsPanel.SetActive(false);
        this.soundPanel.SetActive(false);
        this.gameplayPanel.SetActive(true);

        Util.ResetSelectedGameObject(this.gameplaySelectFirst);
    }

    public void OnGraphicsApply()
    {
        // Index 1 means fullscreen, matching the order of screen_modes.
        bool fullscreen = this.screenMode.value == 1;
        int width = Screen.width;
        int height = Screen.height;
        int refreshRate = Screen.currentResolution.refreshRate;

        // Since the resolutions can get out of sync with the dropdown (if screen resolution bonks out and is adjusted, so there are fewer resolutions available) we need to check this and make sure the index between the two is synced, otherwise we would set Screen to an invalid index
        if (this.resolution_count == Screen.resolutions.Length)
        {
            // For example, with 10 options and a dropdown value of 2, the index is 7.
            int reverseIndex = this.resolution.options.Count - 1 - this.resolution.value;
            Resolution chosen = Screen.resolutions[reverseIndex];
            // Reverse it because generally people want higher values sorted higher
            width = chosen.width;
            height = chosen.height;
            refreshRate = chosen.refreshRate;
        }

        Debug.LogFormat("SetResolution({0}, {1}, {2}, {3}Hz)", width, height, fullscreen, refreshRate);
        Screen.SetResolution(width, height, fullscreen, refreshRate);

        QualitySettings.SetQualityLevel(this.quality.value);

        // The new resolution is re-read after a couple of frames, once it has taken effect.
        this.graphicsOptionsSkipFrames = GRAPHICS_SKIP;
    }

    public void OnUIScale(float value)
    {
        // Ignored until DoSetup has finished and after a disable.
        if (!this.setup_complete) return;
        
        Debug.Log(string.Format("OnUIScale {0}", value));

        Game.Instance.uiScale = value;
        this.UpdateScaleText();
    }

    void UpdateScaleText()
    {
        float uiScale = Game.Instance.uiScale;
        this.uiScaleText.text = string.Format("{0}%", Mathf.RoundToInt(uiScale * 100));
    }

    /// <summary>
    /// The explicit call applies 1 even when the slider was already at 1 and raised no change
    /// event.
    /// </summary>
    public void OnResetUIScale()
    {
        this.uiScaleSlider.value = 1f;
        this.OnUIScale(1f);
    }

    public void OnMasterVolume(float value)
    {
        if (!this.setup_complete) return;

        Game.Instance.masterVolume = value;
        Game.Instance.ApplyVolumeOptions();

        // Plays the test sound so the new volume can be heard.
        RuntimeManager.PlayOneShot(this.soundEffectTestEvent);
    }

    public void OnMusicVolume(float value)
    {
        if (!this.setup_complete) return;
        
        Game.Instance.musicVolume = value;
        Game.Instance.ApplyVolumeOptions();
    }

    public void OnSoundVolume(float value)
    {
        if (!this.setup_complete) return;

        Game.Instance.soundVolume = value;
        Game.Instance.ApplyVolumeOptions();

        RuntimeManager.PlayOneShot(this.soundEffectTestEvent);
    }

    /// <summary>
    /// Wraps to the first page after the last. With no page on, GetSelectedPage gives -1, so next
    /// goes to page 0.
    /// </summary>
    public void OnNextPage()
    {
        int index = this.GetSelectedPage() + 1;
        if (index > this.pageToggles.Length - 1)
        {
            index = 0;
        }
        this.pageToggles[index].isOn = true;
    }

    /// <summary>
    /// Wraps to the last page before the first. With no page on, it also goes to the last page.
    /// </summary>
    public void OnPrevPage()
    {
        int index = this.GetSelectedPage() - 1;
        if (index < 0)
        {
            index = this.pageToggles.Length - 1;
        }
        this.pageToggles[index].isOn = true;
    }

    private int GetSelectedPage()
    {
        for (int i = 0; i < this.pageToggles.Length; i++)
        {
            if (this.pageToggles[i].isOn)
            {
                return i;
            }
        }
        return -1;
    }
}
