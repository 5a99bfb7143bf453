/*
 * Unity component that opens and closes a settings panel with a UITweener and swaps an outside
 * button for an in-panel one. It also keeps on/off sprites in step with the music and sound
 * settings. Awake fetches GameSettings. Start hooks the tween-finished callback and the settings
 * change events, then draws the sprites once, but it skips all of this in editor mode.
 * OnButtonClick flips the open state at once, and OnTweenerFinish finishes a close after the
 * reverse tween ends. Every input handler ignores clicks while a popup is open or the buttons are
 * locked.
 */
using Assets.scripts.gameModules.gameSettings;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityUtils.GameEventModule;

public class ScrollSettingsPanel : MonoBehaviour
{
    [SerializeField]
    [Header("Panel")]
    protected GameObject _panel;

    [SerializeField]
    protected GameObject fullScreen;

    [SerializeField]
    [Header("Music")]
    protected GameObject _musicOnSprite;

    [SerializeField]
    protected GameObject _musicOffSprite;

    [SerializeField]
    [Header("Sounds")]
    protected GameObject _soundsOnSprite;

    [SerializeField]
    protected GameObject _soundsOffSprite;

    [SerializeField]
    [Header("Button Out")]
    protected GameObject buttonOut;

    [Header("Button In Panel")]
    [SerializeField]
    protected GameObject buttonPanel;

    /// <summary>
    /// Flips as soon as a click starts a tween, not when the tween ends; OnTweenerFinish reads it
    /// to tell a finished close from a finished open.
    /// </summary>
    protected bool _isPanelShow;
    /// <summary>
    /// Stays null in editor mode or when the panel has no UITweener, and OnButtonClick then stops
    /// before touching the panel.
    /// </summary>
    protected UITweener tweener;
    protected GameSettings _gameSettings;
    protected LobbyToInGamePasser passer;
    /// <summary>
    /// While set, OnButtonClick and the sound, music and exit handlers return without acting.
    /// </summary>
    protected bool isLock;

    public bool IsOpened
    {
        get { return _isPanelShow; }
    }

    public virtual void OnButtonClick()
    {
        if (PopupManager.Instance.popupCount > 0) {
            return;
        }

        // This runs before the tweener check, so the out/in button swap happens even when the
        // panel does not then move. It is skipped while the buttons are locked.
        if (!_isPanelShow && !isLock) {
            if (buttonOut != null) {
                buttonOut.SetActive(false);
            }

            if (buttonPanel != null) {
                buttonPanel.SetActive(true);
            }
        }

        if (isLock) {
            return;
        }

        // In editor mode Start never set the tweener, so after loading the scene the method
        // returns at the next check.
        if (passer != null && passer.IsEditor) {
            SceneComponentProvider.NotifyOnSceneUnloading();
            SceneManager.LoadScene("InGameEditor4");
        }

        if (tweener == null) {
            return;
        }

        // The panel is activated for both directions so a reverse tween plays on a visible panel;
        // OnTweenerFinish deactivates it and restores fullScreen.
        _panel.SetActive(true);
        if (fullScreen != null) {
            fullScreen.SetActive(false);
        }

        // From closed, a click plays forward, sets the flag and sends the analytics event; the
        // next click plays in reverse and clears the flag.
        if (_isPanelShow) {
            tweener.PlayReverse();
            AudioManager.Instance.SoundController.Play("SettingsClose", transform.position);
            _isPanelShow = false;
        }
        else {
            tweener.PlayForward();
            AudioManager.Instance.SoundController.Play("SettingsOpen", transform.position);
            _isPanelShow = true;

            SendSettingsOpenedEvent();
        }
    }

    public void HidePanel()
    {
        if (_isPanelShow) {
            // Relies on the tweener being set whenever the flag is true, which holds because
            // OnButtonClick sets the flag only after its tweener check.
            tweener.PlayReverse();
            AudioManager.Instance.SoundController.Play("SettingsClose", transform.position);
            _isPanelShow = false;
        }
    }

    public void HidePanelSilent()
    {
        // No sound or tween plays and OnTweenerFinish is not called here, so this method does not
        // itself deactivate the panel or swap the buttons back.
        _isPanelShow = false;
        if (tweener is TweenPosition) {
            (tweener as TweenPosition).ResetToBeginning();
        }
    }

    public void OnSoundButtonClick()
    {
        if (PopupManager.Instance.popupCount > 0) {
            return;
        }

        if (isLock) {
            return;
        }

        // The sprites are not touched here; onSoundChangedEvent redraws them when the settings
        // raise soundChangeEventHandler.
        _gameSettings.sound = !_gameSettings.sound;
    }

    public void OnMusicButtonClick()
    {
        if (PopupManager.Instance.popupCount > 0) {
            return;
        }

        if (isLock) {
            return;
        }

        _gameSettings.music = !_gameSettings.music;
    }

    public void OnExitInGameButton()
    {
        if (PopupManager.Instance.popupCount > 0) {
            return;
        }

        if (isLock) {
            return;
        }

        // If no LoseScenario is found, only a warning is logged and no exit takes place.
        LoseScenario scenario = GameObjectUtils.findComponent<LoseScenario>("inGameScenearios");
        if (scenario != null) {
            scenario.displayPreExitPopup();
        }
        else {
            Debug.LogWarning(string.Format("FindObjectOfType<LoseScenario>() == null!"));
        }
    }

    public void LockButtons()
    {
        isLock = true;
    }

    public void UnLockButtons()
    {
        isLock = false;
    }

    private void Awake()
    {
        _gameSettings = ComponentProvider.GetProviderComponent(typeof(GameSettings)) as GameSettings;
    }

    private void Start()
    {
        passer = LobbyToInGamePasser.getInstance();
        if (passer.IsEditor) {
            return;
        }

        tweener = _panel.GetComponent<UITweener>();
        if (tweener != null) {
            tweener.AddOnFinished(OnTweenerFinish);
        }

        if (_gameSettings != null) {
            _gameSettings.musicChangeEventHandler += onMusicChangedEvent;
            _gameSettings.soundChangeEventHandler += onSoundChangedEvent;
        }

        // Draws the initial sprite state, since the change events only fire on later changes.
        onMusicChangedEvent();
        onSoundChangedEvent();
    }

    private void OnDestroy()
    {
        if (_gameSettings != null) {
            _gameSettings.musicChangeEventHandler -= onMusicChangedEvent;
            _gameSettings.soundChangeEventHandler -= onSoundChangedEvent;
        }
    }

    private void onMusicChangedEvent()
    {
        CheckValue(_gameSettings.music, _musicOnSprite, _musicOffSprite);
    }

    private void onSoundChangedEvent()
    {
        CheckValue(_gameSettings.sound, _soundsOnSprite, _soundsOffSprite);
    }

    /// <summary>
    /// Exactly one of the pair ends up active; for example, value true shows on and hides off.
    /// </summary>
    private void CheckValue(bool value, GameObject on, GameObject off)
    {
        if (value) {
            on.SetActive(true);
            off.SetActive(false);
        }
        else {
            on.SetActive(false);
            off.SetActive(true);
        }
    }

    protected virtual void OnTweenerFinish()
    {
        // Called at the end of every tween in either direction, but acts only after a close,
        // undoing the button swap made in OnButtonClick.
        if (!_isPanelShow) {
            _panel.SetActive(false);
            if (fullScreen != null) {
                fullScreen.SetActive(true);
            }

            if (buttonPanel != null) {
                buttonPanel.SetActive(false);
            }

            if (buttonOut != null) {
                buttonOut.SetActive(true);
            }
        }
    }

    protected void SendSettingsOpenedEvent()
    {
        // Sends a Settings/Panel/Open design event with the current cart as its Scene argument.
        var manager    = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        var eventModel = manager.RegisterGameEvent("Settings.Panel");

        var args = new DesignEventArgs("Settings", "Panel", "Open");

        args.SetArg("Scene", UniversalAnalytics.GameAnalyticsConstants.BusinessEvents.GetCurrentCart());

        manager.Notify(eventModel, args, false);
    }
}
