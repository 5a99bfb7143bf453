/*
 * Runs one scene load at a time and reports its progress. loadScene sets the loading flag, locks
 * the GUI, and raises SceneLoadStart plus a SceneLoadingStarted game event while the old scene is
 * still active. It then asks a factory for a SceneLoader and, in the callback, wires the loader's
 * events and starts it. The loader's Destroyed event ends the load: its handler clears the loader,
 * unlocks the GUI, resets the flag, and raises SceneLoaded plus a SceneLoaded game event.
 * HoldLoader and StopHoldingLoader toggle IsHold on the loader of the load in progress.
 */
using System;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityUtils.GameEventModule;

namespace SceneLoader
{
    public class SceneLoaderManager : MonoBehaviour
    {
        public event System.Action SceneLoaded;
        public event Action<string> SceneLoadStart;
        public event Action<string, string> TmpSceneLoadStart;
        public event Action<string, string> TmpSceneLoaded;

        [SerializeField]
        private SceneLoaderFactory sceneLoaderFactory;
        private bool sceneLoading = false;
        private SceneLoader currentSceneLoader;

        public string CurrentSceneName => SceneManager.GetActiveScene().name;
        private IsoIdleManager IdleManager => SceneComponentProvider.GetComponent(typeof(IsoIdleManager)) as IsoIdleManager;

        public bool IsLoading => sceneLoading;

        public void loadScene(string sceneName, bool hint = false, bool waitForSync = false, SceneLoaderFactory sceneLoaderFactory = null)
        {
            // A second request during a load is logged as an exception and dropped, not queued.
            if (sceneLoading)
            {
                DebugConsole.Log(new Exception("multiply scene loading requests"), false, null, LogType.Exception);
                return;
            }

            sceneLoading = true;
            Singleton<PopupManager>.Instance.LockGui(true);

            // The parameter shadows the serialized field; passing null falls back to the field's
            // factory.
            if (sceneLoaderFactory == null)
                sceneLoaderFactory = this.sceneLoaderFactory;

            // Raised before any loader exists, so listeners still see the outgoing scene as
            // active.
            if (SceneLoadStart != null)
                SceneLoadStart(sceneName);

            SendStartSceneLoadingEvent(sceneName);

            sceneLoaderFactory
            .CreateSceneLoader(
                sceneName,
                (sceneLoader) =>
                {
                    // Any running conversation is stopped before the old scene is left.
                    DialogueManager.StopConversation();
                    currentSceneLoader = sceneLoader;
                    sceneLoader.TmpSceneLoaded += OnTmpSceneLoaded;
                    sceneLoader.TmpSceneLoadingBegan += OnTmpSceneLoadStart;

                    sceneLoader.Destroyed += onScenLoaderDestroyEvent;

                    RegisterSceneLoad(sceneName);
                    var isoIdle = IdleManager;
                    if (isoIdle != null)
                        isoIdle.Deinit();
                    // The idle manager is deinitialized and the unloading notice is sent before
                    // Init starts the new scene.
                    SceneComponentProvider.NotifyOnSceneUnloading();
                    sceneLoader.Init(sceneName, hint, waitForSync);
                }
            );

        }

        private void SendStartSceneLoadingEvent(string sceneName)
        {
            GameEventManager gameEventManager = (GameEventManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg("Category", "Scene");
            args.SetArg("sceneName", sceneName);
            // Read before the loader runs, so this names the scene being left.
            args.SetArg("prevSceneName", SceneManager.GetActiveScene().name);
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("SceneLoaderManager.SceneLoadingStarted"), args);
        }

        public void HoldLoader()
        {
            // Between loads there is no loader, so the call is only logged.
            if (currentSceneLoader == null)
            {
                Debug.LogError("Loader is null");
                return;
            }
            currentSceneLoader.IsHold = true;
        }

        public void StopHoldingLoader()
        {
            if (currentSceneLoader == null)
            {
                Debug.LogError("Loader is null");
                return;
            }
            currentSceneLoader.IsHold = false;
        }

        private void OnTmpSceneLoadStart(SceneLoader sender)
        {
            // Each temporary-scene handler unsubscribes itself, so it reports at most once per
            // loader.
            sender.TmpSceneLoadingBegan -= OnTmpSceneLoadStart;
            if (TmpSceneLoadStart != null)
                TmpSceneLoadStart(sender.SceneName, sender.PrevSceneName);
        }

        private void OnTmpSceneLoaded(SceneLoader sender)
        {
            sender.TmpSceneLoaded -= OnTmpSceneLoaded;
            if (TmpSceneLoaded != null)
                TmpSceneLoaded(sender.SceneName, sender.PrevSceneName);
        }


        private void onScenLoaderDestroyEvent(SceneLoader sender)
        {
            currentSceneLoader = null;
            sender.Destroyed -= onScenLoaderDestroyEvent;
            Singleton<PopupManager>.Instance.UnlockGui(true);
            // The flag is cleared and the GUI unlocked before SceneLoaded is raised, so a handler
            // can start the next load without being rejected.
            sceneLoading = false;
            
            if (SceneLoaded != null)
                SceneLoaded();

            GameEventManager gameEventManager = (GameEventManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg("Category", "Scene");
            args.SetArg("sceneName", sender.SceneName);
            args.SetArg("prevSceneName", sender.PrevSceneName);
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("SceneLoaderManager.SceneLoaded"), args);
        }

        private void RegisterSceneLoad(string sceneName)
        {
            // Counts one opening per request that reached the factory callback, not per finished
            // load.
            GameSettingsModule.SceneGameSettings.Instance.CountSceneOpening(sceneName);
        }
    }
}
