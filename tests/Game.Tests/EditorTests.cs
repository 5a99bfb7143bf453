/*
 * Tests that drive the level editor from start to finish. Each test starts a fresh World, and most
 * also start a game server with one editor user. They log in through the editor's first scene,
 * load into the InGameEditor4 scene, add or change models and save them through the save widget.
 * Later runs call World.Start again with the persistent folder an earlier run returned, then log
 * in again to read what the server kept. Helpers build by hand the scene objects the tests touch:
 * the first scene, the editor scene, the bot runner popup, the toggle prefabs and an export
 * project folder. Every test that starts a server stops it in finally, even when the test has
 * already stopped it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.scripts.inGame;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.scripts.Match3Editor.Loader;
using Assets.Scripts.Match3Editor.Loader;
using Assets.Scripts.Match3Editor.Popup;
using Assets.Modules.PopupManager;
using LevelCloning;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using CrashReporterNS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The level editor and its crash reporter, built as the editor's scenes hold them, against the game-server stand-in.
    public class EditorTests
    {
        /// <summary>
        /// Three runs share one persistent folder and one server. The first saves a season, an
        /// episode and a level made locally. The second finds exactly one of each on the server and
        /// narrows the board. The third reads the narrower board back, along with the win
        /// condition's float array.
        /// </summary>
        [Fact]
        public void TheEditorLogsInLoadsTheTreeSavesAChangedLevelAndReadsItBack()
        {
            string persistent = World.Start();
            var server = World.StartServer();
            server.AddEditorUser("ed", "pw");
            try
            {
                // The first run makes the tree on the empty server.
                var models = OpenEditor("ed", "pw");
                var season = new SeasonModel(1, "main_season") { IsMain = true };
                var episode = new EpisodeModel(1, "episode1") { Season = season };
                var inGame = new InGameModel { ApiVersion = "2.0", GridWidth = 9, GridHeight = 9 };
                // These progress values are compared again in the third run, so this checks that a
                // float array survives a save and a load from the server.
                inGame.WinConditionModels.Add(new ScoreWinConditionModel { Type = "winConditionScoresOnStars", TargetScore = 100, MaxTargetProgress = new[] { 0.5f, 1f } });
                var level = new LvlModel(1, "1") { Episode = episode, InGame = inGame };
                models.AddModel(typeof(SeasonModel), season);
                models.AddModel(typeof(EpisodeModel), episode);
                models.AddModel(typeof(LvlModel), level);
                // Save returns the text of the save widget's result label, read only after the
                // widget has released its lock.
                Assert.Equal("success", Save());

                // The next run loads the tree from the server and changes the level.
                World.Start(persistent);
                // The world was reset but the folder kept, so this login reads the tree the server
                // now holds and not the models still in memory.
                models = OpenEditor("ed", "pw");
                Assert.Single(models.getModels(typeof(SeasonModel)));
                Assert.Single(models.getModels(typeof(EpisodeModel)));
                level = (LvlModel)Assert.Single(models.getModels(typeof(LvlModel)));
                Assert.Equal("episode1", level.Episode.Name);
                // The board is loaded apart from the level through LoadInGameModel. The test marks
                // the level Modified itself after editing the board and before saving.
                LoadInGame(models, level).GridWidth = 7;
                level.status = GEModel.GEMStatus.Modified;
                Assert.Equal("success", Save());

                // A third run reads the changed level back.
                World.Start(persistent);
                models = OpenEditor("ed", "pw");
                level = (LvlModel)Assert.Single(models.getModels(typeof(LvlModel)));
                inGame = LoadInGame(models, level);
                Assert.Equal(7, inGame.GridWidth);
                Assert.Equal(new[] { 0.5f, 1f }, Assert.Single(inGame.WinConditionModels).MaxTargetProgress);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// A level saved to the server is exported into a copied project's StreamingAssets. A later
        /// run then loads those files as the local databases and finds the level's 7-wide board for
        /// focus group 1.
        /// </summary>
        [Fact]
        public void TheExportWritesTheGamesDatabasesAndTheGameLoadsALevelFromThem()
        {
            string project = ProjectCopy();
            string assets = Path.Combine(project, "Assets");
            // The assets folder points at the project copy, so both the export and the later local
            // load use its StreamingAssets.
            string persistent = World.Start(null, assets);
            var server = World.StartServer();
            server.AddEditorUser("ed", "pw");
            // The export runs with the current directory set to the project copy. The original is
            // restored in finally so later tests resolve relative paths as before.
            string workingDirectory = Directory.GetCurrentDirectory();
            try
            {
                // A level whose board for the default focus group is 7 wide.
                var models = OpenEditor("ed", "pw");
                var season = new SeasonModel(1, "main_season") { IsMain = true };
                var episode = new EpisodeModel(1, "episode1") { Season = season };
                var level = new LvlModel(1, "1") { Episode = episode };
                // The board hangs on a selector whose condition is focus group 1, not on the level
                // itself. That is why the final load asks for group 1.
                var selector = new InGameSelectorModel(1, "fg1")
                {
                    Level = level, Condition = InGameSelectorModel.ConditionType.focusGroup, ConditionArgs = 1,
                    InGame = new InGameModel { ApiVersion = "2.0", GridWidth = 7, GridHeight = 9 }
                };
                models.AddModel(typeof(SeasonModel), season);
                models.AddModel(typeof(EpisodeModel), episode);
                models.AddModel(typeof(LvlModel), level);
                models.AddModel(typeof(InGameSelectorModel), selector);
                Assert.Equal("success", Save());

                // The export scene, the editor run in its project folder: the first episode of the main season, no chest season.
                World.Start(persistent, assets);
                // Set before the editor loads, so the export scene resolves its paths against the
                // project copy.
                Directory.SetCurrentDirectory(project);
                var first = FirstScene();
                Assert.True(LogIn(first, "ed", "pw"));
                // The value chosen in the scenes list decides which scene the load opens: here the
                // export scene instead of the editor.
                first.Scenes.value = "ServerToMobile";
                Program.TapEditorLoad(first, "mobile dev");
                Assert.True(World.RunUntil(() => SceneManager.GetActiveScene().name == "ServerToMobile", 15));
                // The export controller is built on an inactive object, so all its labels and
                // inputs are assigned before it is enabled and reads them.
                var scene = new GameObject("export");
                scene.SetActive(false);
                var export = scene.AddComponent<MobileSaverLoadingController>();
                var labels = new UILabel[5];
                // The first label goes in the field logsLabel and the others in logsLabel1 to
                // logsLabel4.
                for (int i = 0; i < labels.Length; i++)
                    World.Set(export, i == 0 ? "logsLabel" : "logsLabel" + i, labels[i] = World.Add<UILabel>(scene, "logs" + i));
                // One episode of the main season is exported, and the chest season, named chest,
                // gets zero episodes.
                foreach (var (field, value) in new[] { ("episodeCountInput", "1"), ("chestSeasonNameInput", "chest"), ("chestEpisodeCountInput", "0") })
                {
                    var input = World.Add<UIInput>(scene, field);
                    input.value = value;
                    World.Set(export, field, input);
                }
                scene.SetActive(true);
                export.saveModels();
                // The export counts as done when the second and fourth log labels have text. On a
                // timeout the message shows the first label's log.
                Assert.True(World.RunUntil(() => labels[1].text != "" && labels[3].text != "", 15), labels[0].text);

                // The exported files read as the local databases (game "Local"): the level and its board.
                World.Start(null, assets);
                // A fresh world with no persistent folder given but over the same assets, so the
                // level can only come from what the export wrote.
                first = FirstScene();
                Assert.True(LogIn(first, "ed", "pw"));
                Program.TapEditorLoad(first, "local");
                Assert.True(World.RunUntil(() => SceneManager.GetActiveScene().name == "InGameEditor4", 15), first.Logs.text);
                models = (EditorJBGEModelManager)first.Manager.getModelManager();
                InGameModel board = null;
                // The 1 passed with the level selects the focus group, whose board was saved 7
                // wide.
                models.LoadInGameModel((LvlModel)Assert.Single(models.getModels(typeof(LvlModel))), 1, loaded => board = loaded);
                Assert.True(World.RunUntil(() => board != null, 10));
                Assert.Equal(7, board.GridWidth);
            }
            finally
            {
                Directory.SetCurrentDirectory(workingDirectory);
                server.Stop();
            }
        }

        /// <summary>
        /// Two chained levels are saved. On the next run the editor shows the second level's board.
        /// In the bot runner popup every toggle is ticked, and OK then starts the game scene in bot
        /// mode.
        /// </summary>
        [Fact]
        public void TheEditorShowsABoardAndTheBotRunnerStartsOnTwoTickedLevelsOfTheServersDefaultFocusGroup()
        {
            string persistent = World.Start();
            var server = World.StartServer();
            server.AddEditorUser("ed", "pw");
            try
            {
                var models = OpenEditor("ed", "pw");
                var season = new SeasonModel(1, "main_season") { IsMain = true };
                var episode = new EpisodeModel(1, "episode1") { Season = season };
                var first = new LvlModel(1, "1") { Episode = episode, InGame = new InGameModel { ApiVersion = "2.0", GridWidth = 7, GridHeight = 9 } };
                // PrevLvl links the second level after the first, so the two form an ordered chain
                // in the episode.
                var second = new LvlModel(2, "2") { Episode = episode, PrevLvl = first, InGame = new InGameModel { ApiVersion = "2.0", GridWidth = 6, GridHeight = 9 } };
                models.AddModel(typeof(SeasonModel), season);
                models.AddModel(typeof(EpisodeModel), episode);
                models.AddModel(typeof(LvlModel), first);
                models.AddModel(typeof(LvlModel), second);
                Assert.Equal("success", Save());

                // The next run, on what the stand-in holds: the editor scene shows the second level's board.
                World.Start(persistent);
                models = OpenEditor("ed", "pw");
                // The editor scene is built by reflection, not loaded. One frame runs so its
                // components start before a level is loaded into it.
                var editor = EditorScene();
                Engine.RunFrames(1);
                editor.LoadLevel((LvlModel)models.getModelByName(typeof(LvlModel), "2"));
                // IsLocked stays true while the level loads, so waiting for it to clear means the
                // board is in place.
                Assert.True(World.RunUntil(() => !editor.IsLocked, 10));
                // The second level's board is 6 wide and the first is 7, so the width shows which
                // level's board is displayed.
                Assert.Equal(6, editor.inGameEditor.grid.Width);

                // The user opens the bot runner, ticks the season, its episode and both levels, and taps OK.
                var popups = World.Popups();
                // The hand-built prefab is registered with the popups before OpenPopup asks for it
                // by name.
                BotRunnerPrefab(popups);
                BotRunnerPopup popup = null;
                PopupManager.Instance.OpenPopup("BotRunnerPopup", p => popup = (BotRunnerPopup)p);
                Assert.True(World.RunUntil(() => popup != null, 5));
                // A frame runs before each grid is read, then every toggle found in that grid is
                // clicked: seasons first, then episodes, then levels.
                foreach (string grid in new[] { "seasons", "episodes", "levels" })
                {
                    Engine.RunFrames(1);
                    foreach (Transform toggle in popup.transform.Find("window/" + grid).GetComponent<UIGrid>().GetChildList())
                        UICamera.Click(toggle.gameObject);
                }
                // Both levels are ticked, and only they count as selected.
                Assert.Equal(2, popup.SelectedLevels.Count());
                popup.OnOkButtonClick();

                Assert.True(World.RunUntil(() => SceneManager.GetActiveScene().name == "jb_inGame", 10));
                var passer = LobbyToInGamePasser.getInstance();
                Assert.True(passer.IsRunBot);
                // The queue holds the two ticked levels, and the target is the first level, whose
                // board is 7 wide.
                Assert.Equal(1, passer.BotState.FocusGroupID);
                Assert.Equal(2, passer.BotState.LevelPassQueue.Count);
                Assert.Equal(7, passer.Targetlvl.InGame.GridWidth);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// With a wrong password the login form stays up. With the right one it hides, and the
        /// lists show only the games and the servers granted to this login.
        /// </summary>
        [Fact]
        public void TheEditorAdminRefusesAWrongPasswordAndListsOnlyTheLoginsServers()
        {
            World.Start();
            var server = World.StartServer();
            // The third argument names the only server this login may use; without it the user
            // gets the server the other tests load from.
            server.AddEditorUser("ed", "pw", "mobile release");
            try
            {
                var first = FirstScene();
                Assert.False(LogIn(first, "ed", "wrong"));
                Assert.True(first.Form.activeSelf);

                Assert.True(LogIn(first, "ed", "pw"));
                Assert.False(first.Form.activeSelf);
                Assert.Equal(new[] { "Tropical Forest", "Any" }, first.Games.items);
                Assert.Equal(new[] { "mobile release (http://app.game-backend.example:5171)" }, first.Servers.items);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// The refused password is a distinctive string, so the log can be searched for it. The
        /// login request's path must be logged, but the password must not.
        /// </summary>
        [Fact]
        public void ARefusedLoginIsLoggedWithoutThePassword()
        {
            World.Start();
            var server = World.StartServer();
            server.AddEditorUser("ed", "pw");
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            Application.logMessageReceived += (message, stack, type) => log.Enqueue(message);
            try
            {
                Assert.False(LogIn(FirstScene(), "ed", "pw-5218"));
                Assert.Contains(log, m => m.Contains("/editor/login"));
                Assert.DoesNotContain(log, m => m.Contains("pw-5218"));
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// Program.Main gets --editor with login, password and server name, plus --data with the
        /// folder. It returns 1 for a server the login is not granted, logs the servers that are
        /// granted and never taps Load.
        /// </summary>
        [Fact]
        public void TheEditorsStartWithAServerItDoesNotListSaysSoAndExitsWithoutLoading()
        {
            string persistent = World.Start();
            var server = World.StartServer();
            server.AddEditorUser("ed", "pw", "mobile release");
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The callback is kept in a variable so the same delegate can be removed from
            // logMessageReceived in finally.
            Application.LogCallback keep = (message, stack, type) => log.Enqueue(message);
            Application.logMessageReceived += keep;
            string workingDirectory = Directory.GetCurrentDirectory();
            try
            {
                Assert.Equal(1, Program.Main(new[] { "--editor", "ed", "pw", "nosuch", "--data", persistent }));
                Assert.Contains("Editor: the editor lists no server nosuch; it lists: mobile release", log);
                Assert.DoesNotContain(log, m => m.Contains("taps Load"));
            }
            finally
            {
                Application.logMessageReceived -= keep;
                Directory.SetCurrentDirectory(workingDirectory);
                server.Stop();
            }
        }

        /// <summary>
        /// The server stops after a login that succeeded, so the load request gets no answer. The
        /// first scene's log must show the failed result, and two more frames give any scene switch
        /// time to happen.
        /// </summary>
        [Fact]
        public void ALoadTheServerDoesNotAnswerIsReportedAndStaysOnTheFirstScene()
        {
            World.Start();
            var server = World.StartServer();
            server.AddEditorUser("ed", "pw");
            try
            {
                var first = FirstScene();
                Assert.True(LogIn(first, "ed", "pw"));
                server.Stop();

                Program.TapEditorLoad(first, "mobile dev");

                Assert.True(World.RunUntil(() => first.Logs.text == "loading complete! result: failed", 10), first.Logs.text);
                Engine.RunFrames(2);
                Assert.NotEqual("InGameEditor4", SceneManager.GetActiveScene().name);
            }
            finally
            {
                // Stop runs a second time here, on a server the test already stopped.
                server.Stop();
            }
        }

        /// <summary>
        /// A season created in the editor is saved while the server is down. The label shows fail
        /// and the season stays Created, so it is still pending for a later save.
        /// </summary>
        [Fact]
        public void ASaveTheServerDoesNotAnswerShowsFailUnlocksTheEditorAndKeepsTheChange()
        {
            World.Start();
            var server = World.StartServer();
            server.AddEditorUser("ed", "pw");
            try
            {
                var models = OpenEditor("ed", "pw");
                var season = new SeasonModel(1, "main_season") { IsMain = true };
                models.AddModel(typeof(SeasonModel), season);
                server.Stop();

                Assert.Equal("fail", Save());
                Assert.Equal(GEModel.GEMStatus.Created, season.status);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// The log handler is added only after the server stops, so it captures the messages of the
        /// failing save and not those of the login.
        /// </summary>
        [Fact]
        public void ASaveTheServerDoesNotAnswerIsLoggedWithoutThePassword()
        {
            World.Start();
            var server = World.StartServer();
            server.AddEditorUser("ed", "pw-7342");
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            try
            {
                var models = OpenEditor("ed", "pw-7342");
                models.AddModel(typeof(SeasonModel), new SeasonModel(1, "main_season") { IsMain = true });
                server.Stop();
                // The request path for seasons must show up in the log, but the login's password
                // must not.
                Application.logMessageReceived += (message, stack, type) => log.Enqueue(message);

                Assert.Equal("fail", Save());
                Assert.Contains(log, m => m.Contains("/editor-api/season"));
                Assert.DoesNotContain(log, m => m.Contains("pw-7342"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AnExceptionBecomesACrashReport()
        {
            // The crash reporter's report file lands in this persistent folder.
            string persistent = World.Start();
            // The environment and code version passed here, test and 1.0, must appear in the
            // report.
            new CrashReporter("YOUR_CRASH_REPORTER_ACCESS_TOKEN", "test", "1.0", null, null);
            new GameObject("thrower").AddComponent<Thrower>();
            // One frame runs the thrower's Update once, and its exception is written as the last
            // report.
            Engine.RunFrames(1);

            string report = File.ReadAllText(Path.Combine(persistent, CrashReporter.LAST_REPORT_FILE_NAME));
            Assert.Contains("environment: test", report);
            Assert.Contains("code version: 1.0", report);
            Assert.Contains("type: Exception", report);
            Assert.Contains("thrown in Update", report);
            Assert.Contains("Thrower.Update", report);
        }

        /// <summary>
        /// The game's reporter writes no file for an error log or for an exception logged on a
        /// worker thread. The editor's reporter writes an error to the file at once, then within
        /// two frames opens CrashWindow and deletes the file.
        /// </summary>
        [Fact]
        public void TheGamesReporterTakesMainThreadExceptionsOnlyAndTheEditorsShowsErrorsAndClearsItsFile()
        {
            string persistent = World.Start();
            string file = Path.Combine(persistent, CrashReporter.LAST_REPORT_FILE_NAME);
            new CrashReporter("YOUR_CRASH_REPORTER_ACCESS_TOKEN", "test", "1.0", null, null);
            Debug.LogError("an error");
            // The exception is logged from a separate thread, joined before the check, to show
            // that only main-thread exceptions reach the game's reporter.
            var worker = new Thread(() => Debug.LogException(new InvalidOperationException("off the main thread")));
            worker.Start();
            worker.Join();
            Assert.False(File.Exists(file));

            new EditorCrashReporter();
            Debug.LogError("an editor error");
            // The editor reporter writes the file while handling the log call, before any frame
            // runs.
            Assert.Contains("an editor error", File.ReadAllText(file));
            Engine.RunFrames(2);
            Assert.NotNull(GameObject.Find("CrashWindow").GetComponent<EditorCrashReporterWindow>());
            Assert.False(File.Exists(file));
        }

        // The editor's first scene as the editor's start builds it, a frame run.
        private static Program.EditorPreloader FirstScene()
        {
            // Program.LoadEditorPreloader builds the first scene. One frame lets its components
            // start before the tests tap on it.
            var first = Program.LoadEditorPreloader();
            Engine.RunFrames(1);
            return first;
        }

        // True when the editor admin let the login in: the form gives way to the server selector.
        private static bool LogIn(Program.EditorPreloader first, string login, string password)
        {
            Program.TapEditorLogIn(first, login, password);
            // False when the selector is still hidden after three seconds, which is how a refused
            // login shows.
            return World.RunUntil(() => first.Selector.gameObject.activeSelf, 3);
        }

        // The editor scene, InGameEditor4: the scene controller with its board editor (grid, brushes, settings,
        // targets, hints, events, tunnel, bears, sectors, crabs) and widgets. Its scene file is not here: a script's
        // unset reference to a component is a new object with that component (the board editor's parts one of each type).
        private static InGameEditorScene EditorScene()
        {
            // The root stays inactive while the tree is built, so no component starts until every
            // reference is filled. Activating the root turns them all on together.
            var root = new GameObject("InGameEditor4");
            root.SetActive(false);
            var scene = (InGameEditorScene)SceneObject(root, typeof(InGameEditorScene), new Dictionary<Type, Component>());
            root.SetActive(true);
            return scene;
        }

        /// <summary>
        /// Returns an object for the given type as a new child of root. Component types in the
        /// editor scene's namespace are kept in made, so each exists once and every field pointing
        /// at that type shares it. Any other component type gets a new object per field. Each new
        /// component's null Component or GameObject fields are then filled by recursion.
        /// </summary>
        private static UnityEngine.Object SceneObject(GameObject root, Type type, Dictionary<Type, Component> made)
        {
            Component component;
            if (made.TryGetValue(type, out component)) return component;
            var go = new GameObject(type.Name);
            go.transform.SetParent(root.transform);
            // An object the scene points at (a locker, a marker prefab) is off until the scene turns it on.
            go.SetActive(type != typeof(GameObject));
            // A GameObject field gets the new, inactive object itself, and a Transform field gets
            // its transform; neither adds a component.
            if (type == typeof(GameObject)) return go;
            if (type == typeof(Transform)) return go.transform;
            component = go.AddComponent(type);
            // Stored before its fields are filled, so a field that points back at this type gets
            // this same component and the recursion ends.
            if (type.Namespace == typeof(InGameEditorScene).Namespace) made[type] = component;
            // Walks the type and its base types, stopping at the first type from GameObject's
            // assembly. Only fields declared by the game's own classes are filled, and only those
            // the inspector would show.
            for (Type t = type; t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.FieldType.IsAbstract
                        && (typeof(Component).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(GameObject))
                        && field.GetValue(component) as UnityEngine.Object == null)
                        field.SetValue(component, SceneObject(root, field.FieldType, made));
            return component;
        }

        // The bot runner popup prefab: the level selector (the season, episode and level toggle prefabs and their
        // grids), the pass settings (fixed passes) and the focus group list.
        private static void BotRunnerPrefab(World.PopupPrefabs popups)
        {
            // World.PopupPrefab makes the prefab root with its BotRunnerPopup; the widgets hang
            // under its first child, the window.
            var root = World.PopupPrefab<BotRunnerPopup>(popups, "popups/BotRunnerPopup");
            var window = root.transform.GetChild(0).gameObject;
            var popup = root.GetComponent<BotRunnerPopup>();
            var selector = World.Add<LevelSelectorWidget>(window, "selector");
            var prefabs = new GameObject("toggle prefabs");
            // The toggle prefabs sit under an inactive holder, so they never run as live objects
            // in the scene.
            prefabs.SetActive(false);
            World.Set(selector, "seasonTogglePrefab", TogglePrefab<SeasonToggle>(prefabs));
            World.Set(selector, "episodeTogglePrefab", TogglePrefab<EpisodeToggle>(prefabs));
            World.Set(selector, "lvlTogglePrefab", TogglePrefab<LevelToggle>(prefabs));
            World.Set(selector, "seasonGrid", World.Add<UIGrid>(window, "seasons"));
            World.Set(selector, "episodeGrid", World.Add<UIGrid>(window, "episodes"));
            World.Set(selector, "lvlGrid", World.Add<UIGrid>(window, "levels"));
            World.Set(popup, "levelSelector", selector);
            var fixedPasses = World.Add<UIToggle>(window, "fixed passes");
            // The fixed passes toggle starts ticked.
            fixedPasses.startsActive = true;
            World.Set(popup, "isFixedPassesToggle", fixedPasses);
            foreach (string input in new[] { "levelPassesInput", "stupidChanceInput", "playersCountInput", "maxPlayerPassesInput" })
                World.Set(popup, input, World.Add<UIInput>(window, input));
            World.Set(popup, "fgList", World.Add<UIPopupList>(window, "focus groups"));
        }

        // A toggle prefab of the level selector: its toggle tells the map toggle of a change.
        private static T TogglePrefab<T>(GameObject holder) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(holder.transform);
            var mapToggle = go.AddComponent<T>();
            var toggle = go.AddComponent<UIToggle>();
            // OnToggleValueChanged is bound by name on the map toggle, so a change of the UIToggle
            // reaches it. CreateDelegate throws if T has no such method matching the callback.
            toggle.onChange.Add(new EventDelegate((EventDelegate.Callback)Delegate.CreateDelegate(typeof(EventDelegate.Callback), mapToggle, "OnToggleValueChanged")));
            World.Set(mapToggle, "toggle", toggle);
            World.Set(mapToggle, "label", go.AddComponent<UILabel>());
            return mapToggle;
        }

        // The editor's project folder, into whose StreamingAssets the export writes: a copy of the shipped files
        // (links to the bundles, the resources and the export's templates).
        private static string ProjectCopy()
        {
            // Each call makes a new, uniquely named folder under the temp folder.
            string project = Path.Combine(Path.GetTempPath(), "match3-tests", Guid.NewGuid().ToString("N"));
            string source = Path.Combine(World.Root, "src");
            string streaming = Path.Combine(project, "Assets", "StreamingAssets");
            Directory.CreateDirectory(streaming);
            // Only the top-level StreamingAssets files are copied. The bundles, the resources and
            // Stuff are symbolic links to the source tree.
            foreach (string file in Directory.GetFiles(Path.Combine(source, "Assets", "StreamingAssets")))
                File.Copy(file, Path.Combine(streaming, Path.GetFileName(file)));
            Directory.CreateSymbolicLink(Path.Combine(streaming, "bundles"), Path.Combine(source, "Assets", "StreamingAssets", "bundles"));
            Directory.CreateSymbolicLink(Path.Combine(project, "Assets", "Resources"), Path.Combine(source, "Assets", "Resources"));
            Directory.CreateSymbolicLink(Path.Combine(project, "Stuff"), Path.Combine(source, "Stuff"));
            return project;
        }

        // Logs in, loads from the server of that name and waits for the editor scene. Its model manager.
        internal static EditorJBGEModelManager OpenEditor(string login, string password, string server = "mobile dev")
        {
            // The server name defaults to mobile dev, the server the other tests load from.
            var first = FirstScene();
            Assert.True(LogIn(first, login, password));
            Program.TapEditorLoad(first, server);
            // Waits for both the editor scene to be active and the load button to be enabled
            // again, so the loading has fully finished.
            Assert.True(World.RunUntil(() => first.LoadButton.isEnabled && SceneManager.GetActiveScene().name == "InGameEditor4", 15));
            return (EditorJBGEModelManager)first.Manager.getModelManager();
        }

        // The editor scene's save button; the result its label shows.
        internal static string Save()
        {
            // A fresh save widget is built on each call, with its own locker and result label.
            var saverObject = new GameObject("saver");
            var saver = saverObject.AddComponent<ModelsSaverWidget>();
            var locker = new GameObject("locker");
            var result = World.Add<UILabel>(saverObject, "result");
            World.Set(saver, "guiLocker", locker);
            World.Set(saver, "saveResultLabel", result);
            saver._OnSaveButtonClick();
            // A new GameObject starts active, so the wait ends only once the widget has
            // deactivated the locker at the end of the save.
            Assert.True(World.RunUntil(() => !locker.activeSelf, 15));
            return result.text;
        }

        /// <summary>
        /// Loads a level's board through the model manager's callback and waits up to ten seconds
        /// for it.
        /// </summary>
        private static InGameModel LoadInGame(EditorJBGEModelManager models, LvlModel level)
        {
            InGameModel loaded = null;
            models.LoadInGameModel(level, inGame => loaded = inGame);
            Assert.True(World.RunUntil(() => loaded != null, 10));
            return loaded;
        }

        /// <summary>
        /// Throws on every frame it is updated.
        /// </summary>
        public class Thrower : MonoBehaviour
        {
            private void Update()
            {
                throw new InvalidOperationException("thrown in Update");
            }
        }
    }
}
