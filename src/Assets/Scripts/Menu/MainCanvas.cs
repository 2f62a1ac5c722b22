/*
 * Keeps one menu canvas alive across scene loads and moves between menu views in step with the
 * MenuBackground animation. GotoView hides the old view, disables the event system and sets the
 * background target. When the animator reaches that target, MenuBackground calls OnStateReached,
 * and OnViewReady then shows the new view and restores its selection. A null view means no menu is
 * shown; if _exitToMenu is set, reaching that state destroys this canvas and loads the main menu
 * scene. PauseGame and ResumeGame save and restore the time scale and the audio pause around the
 * game menu.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;

public class MainCanvas : Singleton<MainCanvas> {
    public enum MenuMode
    {
        Main,
        Game
    }

	/// <summary>
	/// VersionString comes out as "v0.87 DEMO" and is written to VersionLabel in Awake.
	/// </summary>
	const string Version = "v0.87";
	const string VersionString = Version + " DEMO";

    /// <summary>
    /// Scene index 1 is the main menu; OnLevelWasLoaded treats any higher index as a gameplay
    /// level.
    /// </summary>
    public const int MainMenuLevel = 1;

    private const int IntroLevel = 0;

    [SerializeField] protected MenuBackground MenuBackground;
    [SerializeField] public MenuView SplashView;
    [SerializeField] public MenuView SecondView;
    [SerializeField] public MenuView LoadingView;
    [SerializeField] public MenuView MainMenuView;
    [SerializeField] public MenuView GameMenuView;
    [SerializeField] public MenuView PlayersView;
    [SerializeField] public MenuView ScoreboardView;
    [SerializeField] protected Text VersionLabel;
    [SerializeField] protected ButtonBar ButtonBar;
    [SerializeField] protected Sound MenuMusic;
    [SerializeField] protected Sound CarrotSound;
    [SerializeField] protected Sound OkaySound;
    [SerializeField] protected Sound CancelSound;
    [SerializeField] protected Sound HoverSound;
    [SerializeField] protected Sound ToggleSound;
    [SerializeField] protected Sound ScreenSwitchFast;
    [SerializeField] protected Sound ScreenSwitchMed;
    [SerializeField] protected Sound ScreenSwitchSlow;
    private AudioSource _audioSource;
    private UIInputModule _inputModule;
    private InputBroker _inputBroker;
    private EventSystem _eventSystem;
    /// <summary>
    /// _previousView is passed to NavigatedFrom once the new view is ready.
    /// </summary>
    private MenuView _previousView, _currentView;
    /// <summary>
    /// Set by PauseGame before it zeroes Time.timeScale, so ResumeGame can restore the earlier
    /// speed, for example 1 rather than 0.
    /// </summary>
    private float _lastTimeScale;
    private bool _exitToMenu;

    /// <summary>
    /// Static, so the splash shows only for the first MainCanvas; the instance loaded by ExitToMenu
    /// goes straight to the main menu.
    /// </summary>
    private static bool _splash = true;

    public MenuMode Mode { get; private set; }

    private void Awake() {
        _audioSource = GetComponent<AudioSource>();
        FindInputComponents();
        VersionLabel.text = VersionString;
        // Menu sounds must still play while PauseGame has set AudioListener.pause.
        _audioSource.ignoreListenerPause = true;
        _audioSource.ignoreListenerVolume = false;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Called again after each level load, so these references follow the loaded scene.
    /// </summary>
    private void FindInputComponents() {
        _inputModule = FindObjectOfType<UIInputModule>();
        _inputBroker = InputBroker.Find();
        _eventSystem = EventSystem.current;
    }

    private void Start()
    {
        MenuBackground.SetSplash(_splash);
        if (_splash)
        {
            GotoView(SplashView);
            _splash = false;
            Steam.Initialize();
        }
        else
        {
            GotoView(MainMenuView);   
        }
    }

    /// <summary>
    /// Mode is never set back to Main here, so a canvas stays in Game mode once a level has loaded.
    /// Level 0 hides the cursor and level 1 shows it.
    /// </summary>
    private void OnLevelWasLoaded(int level) {
        FindInputComponents();
        if (level > MainMenuLevel) {
	        Mode = MenuMode.Game;
            MenuBackground.SetNearFull();
            MenuBackground.ShowFallbackBackground = false;
            LockCursor();
        } else {
            MenuBackground.ShowFallbackBackground = true;
            UnlockCursor(level == MainMenuLevel);
        }
    }

    private static void LockCursor() {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    private void UnlockCursor(bool show = true) {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = show;
    }

    private void PlaySound(Sound sound) {
        _audioSource.PlayOneShot(sound.AudioClip, sound.Volume);
    }

    /// <summary>
    /// With no PreviousView, it falls back to the main menu or the pause menu, depending on Mode.
    /// Clearing the selection before GotoView means the view being left stores a null LastSelected,
    /// so it opens on FirstSelected next time.
    /// </summary>
    public void GotoPreviousView() {
        if (!_currentView) {
	        return;
        }
        if (_currentView.PreviousView == null) {
            // Reset from disclaimer screen to main/pause menu
            var defaultView = Mode == MenuMode.Main
                ? MainMenuView
                : GameMenuView;
            if (_currentView != defaultView) {
	            _eventSystem.SetSelectedGameObject(null);
	        }
	        GotoView(defaultView);
        } else {
	        _eventSystem.SetSelectedGameObject(null);
	        GotoView(_currentView.PreviousView);
        }
    }

    /// <summary>
    /// The event system stays disabled and DefaultReceiver stays empty until OnViewReady, so no
    /// input reaches a view while the background animates. If the background is already at the
    /// target state, the view is readied at once. Otherwise the new GotoState makes MenuBackground
    /// call OnStateReached later.
    /// </summary>
    public void GotoView(MenuView view) {
        if (_currentView == view) {
            return;
        }
        GameObject previousSelection = _eventSystem.currentSelectedGameObject;
        _eventSystem.enabled = false;
        _inputModule.DefaultReceiver = null;

        _previousView = _currentView;
        _currentView = view;

        if (_previousView) {
            _previousView.LastSelected = previousSelection;
            _previousView.NavigatingTo.Invoke(_currentView);
            _previousView.gameObject.SetActive(false);
        }

        // A null view maps to Clear, which hides the whole background.
        var background = _currentView ? _currentView.BackgroundState : MenuBackground.AniState.Clear;
        if (MenuBackground.GotoState == background) {
            PlaySound(background == MenuBackground.AniState.FarWriggle ? CarrotSound : ScreenSwitchFast);
            OnViewReady();
        } else {
            // Leaving FarStatic plays no sound. A slow sound plays when leaving Clear, entering
            // Closeup, or going from FarWriggle to Near; any other change plays the medium sound.
            if (MenuBackground.GotoState != MenuBackground.AniState.FarStatic) {
                if (MenuBackground.GotoState == MenuBackground.AniState.Clear ||
                    background == MenuBackground.AniState.Closeup ||
                    (MenuBackground.GotoState == MenuBackground.AniState.FarStatic || MenuBackground.GotoState == MenuBackground.AniState.FarWriggle) &&
                        background == MenuBackground.AniState.Near)
                {
                    PlaySound(ScreenSwitchSlow);
                } else {
	                PlaySound(ScreenSwitchMed);
	            }
            }

            MenuBackground.GotoState = background;
        }
    }

    /// <summary>
    /// The state passed in is not needed, because readiness is driven by _currentView.
    /// </summary>
    public void OnStateReached(MenuBackground.AniState state) {
        OnViewReady();
    }

    private void OnViewReady() {
        // The view is null after ResumeGame or ExitToMenu. Only the exit case acts: it destroys
        // this persistent canvas so the reloaded menu scene can bring its own.
        if (!_currentView) {
            if (_exitToMenu) {
                Destroy(gameObject);
                SceneManager.LoadScene(MainMenuLevel);
            }
            return;
        }
        _currentView.gameObject.SetActive(true);
        _inputModule.DefaultReceiver = _currentView.gameObject;
        ButtonBar.SetButtons(_currentView.InitialBar);
        // The event system is left disabled on LoadingView while NewGame.Load runs.
        if (_currentView != LoadingView) {
            _eventSystem.enabled = true;
            _eventSystem.SetSelectedGameObject(_currentView.LastSelected ?? _currentView.FirstSelected);
            StartCoroutine(OnNavigatedFrom());
        } else {
            NewGame.Load();
        }
    }

    /// <summary>
    /// Waits one frame so NavigatedFrom runs after the view has been activated and given its
    /// selection.
    /// </summary>
    IEnumerator OnNavigatedFrom() {
        yield return null;
        _currentView.NavigatedFrom.Invoke(_previousView);
    }

    public void StartGame() {
        ButtonBar.HideBar();
        GotoView(LoadingView);
    }

    public void FinishGame() {
        PauseGame(ScoreboardView);
    }

    /// <summary>
    /// Time.timeScale is saved before it is zeroed. FinishGame passes ScoreboardView, and a plain
    /// pause uses GameMenuView.
    /// </summary>
    public void PauseGame(MenuView view = null) {
        AudioListener.pause = true;
        _lastTimeScale = Time.timeScale;
        Time.timeScale = 0;
        SetImageEffect(SplitCamera.ImageEffect.Grayscale);
        GotoView(view ?? GameMenuView);
        UnlockCursor();
    }

    public void ResumeGame() {
        // Ignored while the background is animating, so a transition can't be cut short.
        if (MenuBackground.IsChangingState) {
	        return;
	    }
        AudioListener.pause = false;
        SetImageEffect(SplitCamera.ImageEffect.None);
        Time.timeScale = _lastTimeScale;
        ButtonBar.HideBar();
        // GotoView(null) sends the background to Clear, and OnViewReady then does nothing because
        // _exitToMenu is false.
        GotoView(null);
        LockCursor();
    }

    private void SetImageEffect(SplitCamera.ImageEffect effect) {
        Singleton<GameInfo>.Find().SplitScreen.SetImageEffect(effect);
    }

    public void ExitToMenu() {
        _exitToMenu = true;
        GotoView(null);
        // New scene will be loaded after MenuView fades out
    }

    public void ExitGame() {
        Process.GetCurrentProcess().Kill();
    }

	/// <summary>
	/// Forwards the action to the input module's default receiver, which OnViewReady sets to the
	/// current view. This happens only when a view is shown and navigation events are on; other
	/// actions only play their sound.
	/// </summary>
	public void OnButtonClick(MenuButton button) {
		PlaySound(button.Action);
        if (_currentView && _eventSystem.sendNavigationEvents)
        {
            switch (button.Action)
            {
            case MenuContextAction.Confirm:
            case MenuContextAction.Select:
                _inputModule.SubmitDefault(); break;
            case MenuContextAction.Cancel:
            case MenuContextAction.Back:
                _inputModule.CancelDefault(); break;
            }
        }
	}

	/// <summary>
	/// Actions not listed here play no sound.
	/// </summary>
	public void PlaySound(MenuContextAction action) {
		switch (action) {
                case MenuContextAction.Confirm:
                case MenuContextAction.Select:
                case MenuContextAction.ResetToDefaults:
                case MenuContextAction.Ready:
                    PlaySound(OkaySound); break;
                case MenuContextAction.Cancel:
                case MenuContextAction.Back:
                case MenuContextAction.CancelBinding:
                case MenuContextAction.CancelReady:
                    PlaySound(CancelSound); break;
                case MenuContextAction.Previous:
                case MenuContextAction.Next:
                    PlaySound(ToggleSound);
                    break;
		}
	}

	public void PlayHoverSound() {
      PlaySound(HoverSound);
	}

    private void Update() {
        // All menu input waits while the background animates.
        if (MenuBackground.IsChangingState) {
	        return;
	    }
        if (Mode == MenuMode.Main) {
            UpdateMainMenu();
        } else {
            UpdateGameMenu();
        }
    }

    private void UpdateMainMenu() {
        if (_currentView == SplashView && Input.anyKeyDown) {
            GotoView(SecondView);
        }
    }

    /// <summary>
    /// Escape, Back or Start pauses only when no view is open; once a menu is shown,
    /// MenuView.OnCancel handles cancel.
    /// </summary>
    private void UpdateGameMenu() {
        var requestInput = _inputBroker.GetState(this, DeviceFilter.Any, InputType.KeyEscape, InputType.PadBack, InputType.PadStart);
        if (requestInput.IsDown && !_currentView) {
            PauseGame();
        }
    }

    /// <summary>
    /// Runs when ExitToMenu destroys the canvas, so the loaded scene is not left with time stopped
    /// or audio paused.
    /// </summary>
    void OnDisable()
    {
        Time.timeScale = 1;
        AudioListener.pause = false;
    }
}
