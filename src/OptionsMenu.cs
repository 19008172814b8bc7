/*
 * Loads saved audio, display, auto-fire and controller-type settings from PlayerPrefs into its
 * controls each time it is spawned, and writes each change back. Every setter stores the value,
 * applies it to the mixer, screen, quality settings or player, and calls PlayerPrefs.Save. Leaving
 * returns to the pause menu during a game and to the main menu otherwise. The erase-data object is
 * shown only before a game has started.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using yaSingleton;
using PathologicalGames;

public class OptionsMenu : GameMenu
{
    [SerializeField] Slider musicSlider;
    [SerializeField] Slider soundFXSlider;
    [SerializeField] Toggle fullscreenToggle;
    [SerializeField] Toggle vsyncToggle;
    [SerializeField] Toggle p1AutoFireToggle;
    [SerializeField] Toggle p2AutoFireToggle;
    [SerializeField] GameObject resetGameObject;
    [SerializeField] MenuButton controllerTypeButton;
    [SerializeField] Text controllerTypeText;
    [SerializeField] Image musicFillImage;
    [SerializeField] Image sfxFillImage;

    [SerializeField] AudioClip eraseDataClip;
    [SerializeField] float eraseDataVolume = 0.5f;

    float fillOffset = 0.04f; //this is to create a nice offset for the image

    /// <summary>
    /// Runs on each pool spawn; MenuButton state is reset first because the instance may be reused
    /// from an earlier opening.
    /// </summary>
    void OnSpawned()
    {
        musicSlider.GetComponent<MenuButton>().Reset();
        soundFXSlider.GetComponent<MenuButton>().Reset();
        fullscreenToggle.GetComponent<MenuButton>().Reset();
        vsyncToggle.GetComponent<MenuButton>().Reset();
        controllerTypeButton.Reset();

        musicSlider.value = PlayerPrefs.GetFloat("MusicVolume", 1.0f);
        // The fill tracks the slider: a value of 0.5 gives 0.5 × 110/120 ≈ 0.458, plus 0.04 ≈
        // 0.498; a value of 1 gives about 0.957. Both volume setters use the same formula.
        musicFillImage.fillAmount = (PlayerPrefs.GetFloat("MusicVolume", 1.0f) * (110.0f/120.0f)) + fillOffset;

        soundFXSlider.value = PlayerPrefs.GetFloat("SFXVolume", 1.0f);
        sfxFillImage.fillAmount = (PlayerPrefs.GetFloat("SFXVolume", 1.0f) * (110.0f/120.0f)) + fillOffset;

        // When nothing is stored, fullscreen and vsync default to on and auto-fire defaults to
        // off.
        fullscreenToggle.isOn = PlayerPrefs.GetInt("Fullscreen", 1) == 1;
        vsyncToggle.isOn = PlayerPrefs.GetInt("Vsync", 1) == 1;
        p1AutoFireToggle.isOn = PlayerPrefs.GetInt("P1AutoFire", 0) == 1;
        p2AutoFireToggle.isOn = PlayerPrefs.GetInt("P2AutoFire", 0) == 1;

        controllerTypeText.text = PlayerPrefs.GetString("ControllerType", "XBOX");

        // Clearing the current selection first lets InitialSelect start the menu on the music
        // slider.
        EventSystem.current.SetSelectedGameObject(null);
        musicSlider.GetComponent<MenuButton>().InitialSelect();

        if (PlayerInputManager.Instance.gameStarted)
        {
            resetGameObject.SetActive(false);
        }
        else
        {
            resetGameObject.SetActive(true);
        }
    }

    public void PlayClickSound()
    {
        MenuPresenter.Instance.PlayMenuClick();
    }

    public void SetMusicLevel(float sliderValue)
    {
        // Converts the slider value to decibels with 20·log10: 1 gives 0 dB, 0.5 about -6 dB, 0.1
        // gives -20 dB.
        AudioHandler.Instance.audioMixer.SetFloat("MusicVolume", Mathf.Log10(sliderValue) * 20);
        PlayerPrefs.SetFloat("MusicVolume", sliderValue);
        musicFillImage.fillAmount = (sliderValue * (110.0f/120.0f)) + fillOffset;
        PlayerPrefs.Save();
    }

    public void SetSFXLevel(float sliderValue)
    {
        AudioHandler.Instance.audioMixer.SetFloat("SFXVolume", Mathf.Log10(sliderValue) * 20);
        PlayerPrefs.SetFloat("SFXVolume", sliderValue);
        // The select clip plays after the mixer change has been applied.
        MenuPresenter.Instance.PlayMenuSelect();
        sfxFillImage.fillAmount = (sliderValue * (110.0f/120.0f)) + fillOffset;
        PlayerPrefs.Save();
    }

    public void SetFullscreen(bool isOn)
    {
        PlayerPrefs.SetInt("Fullscreen", isOn ? 1 : 0);

        MenuPresenter.Instance.PlayMenuClick();

        if (isOn)
        {
            Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
        }
        else
        {
            Screen.fullScreenMode = FullScreenMode.Windowed;
        }

        PlayerPrefs.Save();
    }

    public void SetVsync(bool isOn)
    {
        PlayerPrefs.SetInt("Vsync", isOn ? 1 : 0);
        // A value of 1 syncs frames to each vertical blank; 0 turns sync off.
        QualitySettings.vSyncCount = isOn ? 1 : 0;

        MenuPresenter.Instance.PlayMenuClick();

        PlayerPrefs.Save();
    }

    public void SetP1AutoFire(bool isOn)
    {
        PlayerPrefs.SetInt("P1AutoFire", isOn ? 1 : 0);

        MenuPresenter.Instance.PlayMenuClick();

        // The stored preference changes even when no player object exists to update.
        if (GameCoordinator.Instance.player1)
        {
            GameCoordinator.Instance.player1.autoFire = isOn;
        }

        PlayerPrefs.Save();
    }

    public void SetP2AutoFire(bool isOn)
    {
        PlayerPrefs.SetInt("P2AutoFire", isOn ? 1 : 0);

        MenuPresenter.Instance.PlayMenuClick();

        if (GameCoordinator.Instance.player2)
        {
            GameCoordinator.Instance.player2.autoFire = isOn;
        }

        PlayerPrefs.Save();
    }

    public void BackOutToPreviousMenu()
    {
        MenuPresenter.Instance.PlayMenuBack();

        MenuPresenter.Instance.DestroyMenu(this);

        // This menu is despawned before the next one opens; gameStarted chooses between the pause
        // menu and the main menu.
        if (PlayerInputManager.Instance.gameStarted)
        {
            MenuPresenter.Instance.OpenPauseMenu();
        }
        else
        {
            MenuPresenter.Instance.OpenMainMenu();
        }
    }

    public void ToggleControllerType()
    {
        MenuPresenter.Instance.PlayMenuClick();

        // Switches on the stored string, not on the label text; any stored value other than "XBOX"
        // becomes "XBOX".
        if (PlayerPrefs.GetString("ControllerType", "XBOX").Equals("XBOX"))
        {
            PlayerPrefs.SetString("ControllerType", "PLAYSTATION");
            controllerTypeText.text = "PLAYSTATION";
        }
        else
        {
            PlayerPrefs.SetString("ControllerType", "XBOX");
            controllerTypeText.text = "XBOX";
        }

        PlayerPrefs.Save();
    }

    public void ResetData()
    {
        // Erasing is left to GameCoordinator.ResetGame, and the erase clip plays once that call
        // returns.
        GameCoordinator.Instance.ResetGame();

        AudioHandler.Instance.PlayClipAtLocation(eraseDataClip, Vector3.zero, eraseDataVolume);
    }
}
