/*
 * Plays in-game music on this object's AudioSource in response to the shuffle cycle controller. It
 * plays a one-shot start clip before the level starts, a looping main clip chosen by level number
 * on start, and a looping pre-win clip when the result becomes preWin. Both event handlers are
 * attached in Awake, before Start inspects the current state.
 */
using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.lobby;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class InGameMusicController : MonoBehaviour {
    /// <summary>
    /// Looked up from the scene provider on every access, so each use reads the current
    /// ShuffleInGameCycleController.
    /// </summary>
    public AbstractInGameCycleController inGameCycleController{
        get {
            return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;
        }
    }

    public AudioClip startMusic;
    public float startMusicVolume;
    public AudioClip[] mainMusics;
    public float mainMusicsVolume;
    public AudioClip preWinMusic;
    public float preWinMusicVolume;
    public float preWinMusicVolume2;

    void Awake() {
        inGameCycleController.CurrentGameResultChangeEventHandler += onCurrentGameResultChangeEvent;
        inGameCycleController.CurrentInGameStateChangeEventHandler += onCurrentInGameStateChangeEvent;
    }

    void Start() {
        var state = inGameCycleController.CurrentInGameState;
        // Only states before the level starts play the start clip, and that clip does not loop.
        if (state == AbstractInGameCycleController.InGameState.inited ||
            state == AbstractInGameCycleController.InGameState.notInited ||
            state == AbstractInGameCycleController.InGameState.loaded ) {
            setAudioClipAndPlay(startMusic, startMusicVolume, false);
        }
        var lobbyMusic = ComponentProvider.GetProviderComponent(typeof(LobbyMusic)) as LobbyMusic;
        // A playing LobbyMusic source found through the component provider is stopped so the two
        // do not overlap.
        if (lobbyMusic != null && lobbyMusic.GetComponent<AudioSource>().isPlaying)
        {
            lobbyMusic.GetComponent<AudioSource>().Stop();
        }
    }

    void onCurrentInGameStateChangeEvent(AbstractInGameCycleController.InGameState prevInGameState,
        AbstractInGameCycleController.InGameState currentInGameState) {
        if (currentInGameState == AbstractInGameCycleController.InGameState.started) {
            int lvlI = inGameCycleController.CurrentLvl.calcLvlNumber();
            // The clip index wraps by level number; for example, level 5 with three clips uses
            // mainMusics[2]. A negative level number uses the first clip.
            setAudioClipAndPlay(lvlI >= 0 ? mainMusics[lvlI % mainMusics.Length] : mainMusics[0], mainMusicsVolume);
        }
    }

    void onCurrentGameResultChangeEvent(AbstractInGameCycleController.GameResult prevGameResult,
        AbstractInGameCycleController.GameResult currentGameResult) {
        switch (currentGameResult)
        {
            case AbstractInGameCycleController.GameResult.preWin:
                setAudioClipAndPlay(preWinMusic, preWinMusicVolume);
                break;
            case AbstractInGameCycleController.GameResult.win:
                if (!inGameCycleController.ForcedInGameResult)
                {
                    // On a win that was not forced, whatever clip is playing keeps going and only
                    // its volume changes. A forced result leaves the volume alone.
                    GetComponent<AudioSource>().volume = preWinMusicVolume2;
                }
                break;
            case AbstractInGameCycleController.GameResult.preLoss:
            // Losses leave the music unchanged.
            case AbstractInGameCycleController.GameResult.loss:
                break;
        }
    }

    void setAudioClipAndPlay(AudioClip clip, float volume = 1, bool isLoop = true) {
        if (GetComponent<AudioSource>().isPlaying) {
            GetComponent<AudioSource>().Stop();
        }

        GetComponent<AudioSource>().clip = clip;
        GetComponent<AudioSource>().volume = volume;
        GetComponent<AudioSource>().loop = isLoop;
        GetComponent<AudioSource>().Play();
    }
}
