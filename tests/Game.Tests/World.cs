using System;
using System.IO;
using AssetBundles;
using Assets.Modules.PopupManager;
using Assets.modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.moduleImplementations.ServerApi;
using GEM;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.StandIn;
using UnityUtils.GameEventModule;
using Xunit;

// The engine stand-in is one world per process: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // A fresh world as the player makes it: data under src/Assets, persistent data in a new temp folder.
    internal static class World
    {
        public static readonly string Root = FindRoot();

        public static string Start(string persistent = null, string assets = null)
        {
            persistent = persistent ?? Path.Combine(Path.GetTempPath(), "match3-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(persistent);
            Engine.Init(assets ?? Path.Combine(Root, "src", "Assets"), persistent);
            // A start is a new process of the game: its process-wide database manager (a plain static) opens the files
            // of this world's folder, not those of the test before.
            typeof(SQLite.SqliteDatabaseManager).GetField("instance", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // Nor does it wait for the level generator's search of the test before (a plain static flag, cleared by
            // that search's callback, which went with that test's objects).
            typeof(Assets.scripts.inGame.AdaptiveGameplay.Adaptivity).GetField("taskRunning", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Static).SetValue(null, false);
            // Nor do the log's listeners of the test before (plain static events: a loader's crash reporter, which opens its
            // report popup through whatever popup manager it finds) hear this world's log.
            var statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            typeof(Application).GetField("logMessageReceived", statics).SetValue(null, null);
            typeof(Application).GetField("logMessageReceivedThreaded", statics).SetValue(null, null);
            typeof(DebugConsole).GetField("LogMessageReceivedThreaded", statics).SetValue(null, null);
            return persistent;
        }

        // Frames until done or the wall-clock limit: the game's storage and web work runs on other threads, so
        // frames take a little real time as on a device.
        public static bool RunUntil(Func<bool> done, double seconds = 20)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds || Engine.QuitRequested) return false;
                Engine.Frame(1f / 60f);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        // Frames until the game's user data manager has saved what was applied (a frame for the saves asked for to the
        // frame's end, the iso field's), so that a restart reads it back.
        public static void RunUntilSaved()
        {
            var userData = UnityEngine.Object.FindObjectOfType<PCGEManager>().getUserDataManager();
            var syncing = typeof(BaseGEUserDataManger).GetField("isSyncing", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance);
            Engine.Frame(1f / 60f);
            Assert.True(RunUntil(() => !(bool)syncing.GetValue(userData)), "the user data was not saved");
        }

        // The game-server stand-in on a free loopback port, with every server name of the game pointed at it.
        public static GameServer.Server StartServer()
        {
            var server = new GameServer.Server();
            server.Start(0);
            Environment.SetEnvironmentVariable("UNITY_HOSTS", server.UnityHosts);
            return server;
        }

        // The loader scene's services as the game data loads, kept across scene loads: the event manager, the
        // dialogue manager holding the game's dialogue database (the quest models link to its quests as they load) and its bark UI,
        // the GE manager, the user data binder and the user profile (loaded first); then the GE manager loads the
        // shipped data with the factories and server APIs the loader registers.
        public static PCGEManager LoadGame()
        {
            var services = new GameObject("Services");
            UnityEngine.Object.DontDestroyOnLoad(services);
            ComponentProvider.RegisterInSingleScope(typeof(GameEventManager));
            var dialogue = new GameObject("Dialogue Manager");
            dialogue.SetActive(false);
            dialogue.transform.SetParent(services.transform);
            dialogue.AddComponent<DialogueSystemController>().initialDatabase = (DialogueDatabase)Singleton<CommonAssetBundleManager>.Instance
                .LoadAssetFromBundle("res", "Assets/_iso_common/DialogueDatabase/DialogueDatabase.asset", typeof(DialogueDatabase));
            Add<PixelCrushers.DialogueSystem.NGUI.NGUIBarkConversationUI>(dialogue, "Bark UI");
            dialogue.SetActive(true);
            var factories = new ModelFactoryProvider();
            factories.AddFactory(typeof(ProductModel), new ProductModelFactory());
            ComponentProvider.RegisterComponent(typeof(ModelFactoryProvider), factories);
            ComponentProvider.RegisterComponent(typeof(BaseServerApiManager), new PCServerApiManager(DeviceIDHelper.Get()));
            var gem = Add<PCGEManager>(services, "GEManager");
            gem.init();
            services.AddComponent<UserDataBinder>();
            var profile = services.AddComponent<UserProfileController>();
            Assert.True(RunUntil(() => profile.IsInitialized));

            var state = AbstractGEManager.LoadingEventArgs.LoadingState.inProgress;
            gem.loadingEventHandler += (sender, args) => state = args.state;
            gem.Load(null);
            Assert.True(RunUntil(() => state != AbstractGEManager.LoadingEventArgs.LoadingState.inProgress));
            Assert.Equal(AbstractGEManager.LoadingEventArgs.LoadingState.complete, state);
            return gem;
        }

        // A serialized reference or value of a scene or prefab object, as the scene file sets it.
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        // An object of the scene or prefab under parent, with the component.
        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        // The popup prefabs, which are not here: built in code and kept inactive as prefabs are; the game's popup
        // factory instantiates them instead of loading them from Resources.
        public class PopupPrefabs : NGUIPopupFactory
        {
            public readonly System.Collections.Generic.Dictionary<string, GameObject> Prefabs = new System.Collections.Generic.Dictionary<string, GameObject>();

            protected override System.Collections.IEnumerator LoadAsset(string name)
            {
                GameObject prefab;
                Prefabs.TryGetValue(name, out prefab);
                yield return prefab;
            }
        }

        // The popup manager with its factory, kept across scene loads as the services are, and the scene's UI root
        // popups open under (each scene registers its own).
        public static PopupPrefabs Popups()
        {
            var go = new GameObject("Popups");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.SetActive(false);
            var popups = go.AddComponent<PopupPrefabs>();
            Set(go.AddComponent<PopupManager>(), "_popupFactory", popups);
            go.SetActive(true);
            new GameObject("UI Root").AddComponent<PopupParentRegistrator>();
            return popups;
        }

        // A popup prefab of that full name (popup folder included): the popup and its window, the first child; an asset,
        // not an object of a scene.
        public static GameObject PopupPrefab<T>(PopupPrefabs popups, string name) where T : Popup
        {
            var root = new GameObject(name);
            UnityEngine.Object.DontDestroyOnLoad(root);
            root.SetActive(false);
            root.AddComponent<T>();
            new GameObject("window").transform.SetParent(root.transform);
            popups.Prefabs[name] = root;
            return root;
        }

        // Above the test binaries, or above this source file when the binaries are built elsewhere (--artifacts-path).
        private static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source) })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets")))
                        return dir.FullName;
            throw new InvalidOperationException("no src/Assets above the test binaries");
        }
    }
}
