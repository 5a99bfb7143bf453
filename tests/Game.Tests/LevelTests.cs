using System;
using System.Collections.Generic;
using System.Linq;
using Assets.modules.utils.pool;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blob;
using Assets.scripts.inGame.blob.concreteBlob;
using Assets.scripts.inGame.blockGenerator;
using Assets.scripts.inGame.blockOnFieldViews.winConditions;
using Assets.scripts.inGame.boosts;
using Assets.scripts.inGame.boosts.concreteBoosts;
using Assets.scripts.inGame.grid.GridDataProviders;
using Assets.scripts.inGame.grid.GridDataStrategies;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.gridElement.cells.view;
using Assets.scripts.inGame.Helpers;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.shuffle;
using Assets.scripts.inGame.shuffle.shuffleCombo;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.gridElement.blocks.view;
using Assets.Scripts.inGame.gridElement.cells.behaviours;
using Assets.Scripts.inGame.InputController;
using Assets.Scripts.inGame.scoreManager;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using Assets.Scripts.inGame.winCondition.scoresOnStars;
using Assets.subProjects.PlushCrush.Ingame;
using Assets.scripts.inGame.scenarios;
using Assets.scripts.JewelBay.lobby;
using Assets.scripts.JewelBay.inGame.Scenarios;
using Assets.scripts.JewelBay.popups.LevelTargets;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.Modules.PopupManager;
using Assets.Scripts.lobby.popups;
using Assets.scripts.JewelBay.popups.preExitPopup;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using GEM;
using InGame;
using Tweeners;
using UnityEngine;
using Xunit;
using Result = Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult;

namespace Game.Tests
{
    // A level: the board of level 1 or 2 as the game reads it (its adaptivity variant in adaptivity_levels.db), played
    // in the level scene's objects through the game's scenarios, cycle controller, grid, input and collapse solver.
    public class LevelTests
    {
        // The level scene's objects, woken at once as a scene load wakes them; prefabs under an inactive holder.
        internal static PCInGameCycleController LevelScene(string[] blockViews, bool hints)
        {
            var scene = new GameObject("pc_inGame");
            scene.SetActive(false);
            var prefabs = new GameObject("prefabs");
            prefabs.SetActive(false);
            Func<string, Type, GameObject> prefab = (name, type) =>
            {
                var go = new GameObject(name);
                go.transform.SetParent(prefabs.transform);
                go.AddComponent(type);
                return go;
            };
            Func<GameObject, ObjectPoolWrapper> pool = p =>
            {
                var wrapper = World.Add<ObjectPoolWrapper>(scene, p.name + " pool");
                World.Set(wrapper, "pool", new BaseObjectPool(0, a => UnityEngine.Object.Instantiate(p).GetComponent<PoolableMonoBehaviour>()));
                return wrapper;
            };

            var cam = World.Add<Camera>(scene, "Main Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 0, -10);
            var cameras = World.Add<InGameCameraManager>(scene, "cameras");
            cameras.mainCamera = cameras.mainUICamera = cameras.inGameAccentCamera = cam;
            World.Add<ExplosionsStorageParent>(scene, "explosions");
            World.Add<PoolStorageParent>(scene, "pool");
            var collapseTween = World.Add<CollapseTweenParams>(scene, "collapseTween");
            collapseTween.fallingTime = 0.05f;
            collapseTween.fallingStartWayTime = 1;
            collapseTween.fallingStartCurve = collapseTween.fallingLinearCurve = AnimationCurve.Linear(0, 0, 1, 1);
            var shuffleTween = World.Add<ShuffleTweenController>(scene, "shuffleTween");
            shuffleTween.shuffleDuration = 0.2f;
            shuffleTween.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
            World.Add<CellPositionDamagingControllerParams>(scene, "dmgParams");
            World.Add<BonusCellPositionDamagingControllerParams>(scene, "bonusDmgParams");
            World.Add<BlockModelBankProvider>(scene, "blockBank");
            World.Add<GenerationRulesModelBankProvider>(scene, "rulesBank");
            var cellBank = World.Add<CellModelBankProvider>(scene, "cellBank");

            var cellViews = World.Add<CellViewFactoryController>(scene, "cellViews");
            cellViews._cellViewFactories = new List<CellViewFactory>();
            var cellFactories = World.Add<CellFactoryController>(scene, "cellFactories");
            cellFactories._cellFactories = new List<CellFactory>();
            foreach (var cell in new[] { Tuple.Create("simpleCell", "simpleCell", typeof(SimpleCell)),
                Tuple.Create("block generator cell", "blockGeneratorCell", typeof(BlockGeneratorCell)) })
            {
                var viewFactory = World.Add<CellViewFactory>(scene, "cellViewFactory " + cell.Item2);
                viewFactory._cellViewType = cell.Item2;
                viewFactory._cellViewPrefab = prefab(cell.Item2 + " view", typeof(CellView)).GetComponent<CellView>();
                cellViews._cellViewFactories.Add(viewFactory);
                var factory = World.Add<CellFactory>(scene, "cellFactory " + cell.Item1);
                World.Set(factory, "_cellType", cell.Item1);
                factory._cellViewFactoryController = cellViews;
                factory._cellPrefab = (Cell)prefab(cell.Item1, cell.Item3).GetComponent(cell.Item3);
                cellFactories._cellFactories.Add(factory);
            }

            var blockFactory = World.Add<BlockFactory>(scene, "blockFactory colorBlock");
            blockFactory._blockType = "colorBlock";
            blockFactory._pool = pool(prefab("colorBlock", typeof(Block)));
            // The tunnel's character, made by the tunnel with its view.
            var characterFactory = World.Add<BlockFactory>(scene, "blockFactory characterBlock");
            characterFactory._blockType = "characterBlock";
            characterFactory._pool = pool(prefab("characterBlock", typeof(CharacterBlock)));
            var blockFactories = World.Add<BlockFactoryController>(scene, "blockFactories");
            blockFactories._blockFactories = new List<BlockFactory> { blockFactory, characterFactory };
            var blockViewFactories = World.Add<BlockViewFactoryController>(scene, "blockViews");
            blockViewFactories._blockViewFactories = new List<BlockViewFactory>();
            foreach (string view in blockViews.Append("characterBlockView"))
            {
                // A block view shows its picture, child 0.
                var viewPrefab = prefab(view, view == "characterBlockView" ? typeof(CharacterBlockView) : typeof(BlockView));
                var picture = new GameObject("picture");
                picture.transform.SetParent(viewPrefab.transform);
                viewPrefab.GetComponent<BlockView>().mainObject = picture.transform;
                var viewFactory = World.Add<BlockViewFactory>(scene, "blockViewFactory " + view);
                viewFactory._blockViewType = view;
                viewFactory._pool = pool(viewPrefab);
                blockViewFactories._blockViewFactories.Add(viewFactory);
            }

            var cellPosition = prefab("cellPosition", typeof(PollingGridInputReceiver)).AddComponent<CellPosition>();
            cellPosition.inputReceiver = cellPosition.GetComponent<PollingGridInputReceiver>();
            var grid = World.Add<InGameGrid>(scene, "grid");
            var generator = grid.gameObject.AddComponent<BlockGeneratorCellStrategy>();
            generator.blockGeneratorCellFactory = cellFactories._cellFactories[1];
            generator.blockFactory = blockFactories;
            generator.blockSetter = grid.gameObject.AddComponent<BaseBlockSetter>();
            grid.cellPositionPrefab = cellPosition;
            grid.cellWidth = grid.cellHeight = 1;
            grid._cellModelBankProvider = cellBank;
            grid._gridElementStrategies = new List<GridElementStrategy> { generator };
            grid.builderExtensions = new GridBuilderExtension[0];
            grid.blockFactory = blockFactories;
            World.Add<LineRenderer>(scene, "moveHint").gameObject.AddComponent<CellPositionMoveHintManager>();

            // The search for moves, and the shuffle of a board that has none, after each move.
            var shuffles = World.Add<GridShuffleDataProvider>(scene, "shuffleData");
            shuffles.shuffleSearchStrategies = new BaseShuffleSearchStrategy[] { shuffles.gameObject.AddComponent<ShuffleSearchStrategy>() };
            shuffles.gridShuffleOperation = shuffles.gameObject.AddComponent<GridShuffleOperations>();
            var shuffleData = World.Add<ShuffleGridDataBehaviourStrategy>(scene, "shuffleStrategy");
            shuffleData.shuffleGridDataProvider = shuffles;
            shuffleData.shuffleBoost = shuffleData.gameObject.AddComponent<ShuffleBoost>();
            World.Add<GridDataManager>(scene, "gridData").gridDataStrategies.Add(shuffleData);

            var collapse = World.Add<CollapseSolver>(scene, "collapse");
            collapse.flyThroughBlockers = false;
            World.Add<CellPositionDamagingControllerFactory>(scene, "dmgFactory");
            World.Add<InGameGridCameraController>(scene, "gridCamera").gridCamera = cam;
            var input = World.Add<ShufflePlayerGridInputController>(scene, "input");
            var score = World.Add<ScoreManager>(scene, "score");

            var winConditions = new GameObject("winConditions");
            winConditions.transform.SetParent(scene.transform);
            var wcFactory = World.Add<WinConditionFactory>(scene, "wcFactory scores");
            World.Set(wcFactory, "_winConditionType", "winConditionScoresOnStars");
            wcFactory._winConditionPrefab = prefab("star", typeof(WinConditionScoresOnStars));
            wcFactory._winConditionParent = winConditions.transform;
            // Blocks to collect: the count, the anchor showing the block, the complete tick, the block views.
            var collectFactory = World.Add<WinConditionFactory>(scene, "wcFactory blocks");
            World.Set(collectFactory, "_winConditionType", "get some block");
            collectFactory._winConditionPrefab = prefab("blocks", typeof(WinConditionGetSomeBlock));
            collectFactory._winConditionParent = winConditions.transform;
            var collect = collectFactory._winConditionPrefab.GetComponent<WinConditionGetSomeBlock>();
            collect.counter = World.Add<UILabel>(collect.gameObject, "count");
            collect.blockAnchor = new GameObject("anchor").transform;
            collect.blockAnchor.SetParent(collect.transform);
            collect.isCompleteToggle = World.Add<UIToggle>(collect.gameObject, "complete");
            collect.blockViewFactory = blockViewFactories;
            // The tunnel to pass: the distance left, the complete tick, the anchor showing the character.
            var tunnelFactory = World.Add<WinConditionFactory>(scene, "wcFactory tunnel");
            World.Set(tunnelFactory, "_winConditionType", "passTheTunnel");
            tunnelFactory._winConditionPrefab = prefab("tunnel", typeof(WinConditionPassTheTunnel));
            tunnelFactory._winConditionParent = winConditions.transform;
            var tunnel = tunnelFactory._winConditionPrefab.GetComponent<WinConditionPassTheTunnel>();
            tunnel.distanceLabel = World.Add<UILabel>(tunnel.gameObject, "distance");
            tunnel.completeToggle = World.Add<UIToggle>(tunnel.gameObject, "complete");
            tunnel.blockAnchor = tunnel.transform;
            tunnel.blockViewFactory = blockViewFactories;
            var wcFactories = World.Add<WinConditionFactoryController>(scene, "wcFactories");
            World.Set(wcFactories, "wcFactories", new List<WinConditionFactory> { wcFactory, collectFactory, tunnelFactory });
            World.Set(wcFactories, "exceptWinConditions", new List<string>());

            var resources = new GameObject("resources");
            resources.transform.SetParent(scene.transform);
            var resFactory = World.Add<InGameResourceFactory>(scene, "resFactory steps");
            World.Set(resFactory, "_inGameResourceType", "inGameResourceStepType");
            // A resource is shown (enabled) by the cycle controller once it is set up.
            resFactory._inGameResourcePrefab = prefab("steps", typeof(InGameResourceStep));
            resFactory._inGameResourcePrefab.SetActive(false);
            resFactory._inGameResourceParent = resources.transform;
            World.Add<InGameResourceFactoryController>(scene, "resFactories")._inGameResourceFactories = new List<InGameResourceFactory> { resFactory };

            var combos = World.Add<BaseShuffleComboFactoryController>(scene, "combos");
            combos.factorySelectors = new List<AbstractShuffleComboSelector>();
            var boosts = World.Add<BoostSwitcher>(scene, "boosts");
            boosts.boosts = new List<Boost>();
            boosts.boostButtons = new List<UIButton>();

            var cycle = World.Add<PCInGameCycleController>(scene, "inGameCycle");
            World.Set(cycle, "collapseSolver", collapse);
            World.Set(cycle, "scoreManager", score);
            World.Set(cycle, "_cellModelBankProvider", cellBank);
            World.Set(cycle, "_blockModelBankExtension", new List<Assets.modules.Match3InGameModels.Providers.GridElements.blocks.BlockModelProvider>());
            World.Set(cycle, "_cellModelBankExtension", new List<CellModelProvider>());
            World.Set(cycle, "_blockGenerationRuleModelBankExtension", new List<CellModelProvider>());
            World.Set(cycle, "boostController", boosts);
            cycle.shuffleInputController = input;
            cycle._shuffleComboFactory = combos;
            cycle._shuffleGridData = shuffleData;
            World.Add<Damaging.DamagingManager>(scene, "damaging");
            // The level's scenarios: its start (the passer's level, with the boost of the targets popup that adds five
            // moves), its loss and its win.
            var extraMoves = World.Add<BoostAddStep>(boosts.gameObject, "extra moves");
            extraMoves.skillModelName = "additionalMoves";
            extraMoves.addAmount = 5;
            boosts.boosts.Add(extraMoves);
            // The level's boost panel: the gun, which hits a cell and its neighbours.
            var gun = World.Add<BoostGun>(boosts.gameObject, "boostGun");
            gun.skillModelName = "boostGun";
            gun.grid = grid;
            boosts.boosts.Add(gun);
            // The regular and the bonus level's scenarios, one set switched on by the scene's selector.
            Func<string, Type, Type, Type, GameObject> scenarios = (name, start, lose, win) =>
            {
                var go = new GameObject(name);
                go.SetActive(false);
                go.transform.SetParent(scene.transform);
                World.Set(go.AddComponent(start), "targetPopupBoosters",
                    new List<BaseStartScenario.BoostUsingSettings> { new BaseStartScenario.BoostUsingSettings { Boost = extraMoves, UseAmount = 1 } });
                go.AddComponent(lose);
                go.AddComponent(win);
                return go;
            };
            var selector = World.Add<ScenariosSelector>(scene, "scenarios");
            selector.RegularScenarioObject = scenarios("regular", typeof(CatsStartScenario), typeof(PCLoseScenario), typeof(PCWinScenario));
            World.Set(selector.RegularScenarioObject.GetComponent<PCWinScenario>(), "preWinPopupAnimations", World.Add<BasePreWinAnimation>(scene, "preWin"));
            selector.BonusScenarioObject = scenarios("bonus", typeof(PCStartBonusScenario), typeof(PCLoseBonusScenario), typeof(PCWinBonusScenario));
            if (hints)
            {
                // The level's tutorial hints: the blob manager, and the hint controller making its blob (a message label)
                // from the prefab; the blob goes when it is hidden.
                World.Add<BlobManager>(scene, "blobs");
                var hintPrefab = prefab("hint", typeof(InGameHintBlob));
                World.Set(hintPrefab.GetComponent<InGameHintBlob>(), "_hintMessageLabel", World.Add<UILabel>(hintPrefab, "message"));
                World.Set(hintPrefab.GetComponent<InGameHintBlob>(), "destroyAfterHide", true);
                var hintFactory = World.Add<BlobFactory>(scene, "hintFactory");
                World.Set(hintFactory, "blobPrefab", hintPrefab.GetComponent<Blob>());
                World.Set(hintFactory.gameObject.AddComponent<InGameHintBlobController>(), "blobFactory", hintFactory);
            }
            scene.SetActive(true);
            return cycle;
        }

        // A new game (or a restart on the given persistent folder) with its data loaded; the level (1 unless given), with
        // the board the game reads for it (or the given board data, written into the test's own level data: the row of its
        // variant in the persistent adaptivity_levels.db), in the level scene, whose start scenario loads, starts and
        // resumes it as the lobby passed it; with the board's moves or the given number, the board changed as given, and
        // the extra scene objects.
        internal static PCInGameCycleController StartLevel(int steps = 0, bool hints = false, string level = "1", Action<InGameModel> board = null,
            string boardData = null, Action<PCInGameCycleController> extras = null, string persistent = null)
        {
            World.Start(persistent);
            var gem = World.LoadGame();
            var lvl = (LvlModel)gem.getModelManager().getModelByName(typeof(LvlModel), level);
            if (boardData != null)
                using (var db = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + System.IO.Path.Combine(Application.persistentDataPath, DBFileNames.AdaptivityLevels)))
                {
                    db.Open();
                    var update = db.CreateCommand();
                    update.CommandText = "UPDATE inGameModels SET data = $data WHERE name = $name";
                    update.Parameters.AddWithValue("$data", boardData);
                    update.Parameters.AddWithValue("$name", "level_" + lvl.Id + "_fg1");
                    Assert.Equal(1, update.ExecuteNonQuery());
                }
            InGameSelectorModel variant = null;
            ((CommonGEModelManager)gem.getModelManager()).loadLvlInGameData(lvl, (l, selector) => variant = selector);
            Assert.True(World.RunUntil(() => variant != null, 5));
            Assert.Equal("level_" + lvl.Id + "_fg1", variant.Name);
            if (steps > 0)
                ((StepsInGameResourceModel)lvl.InGame.GameResourceModels[0]).StepCount = steps;
            if (board != null)
                board(lvl.InGame);

            LobbyTests.SceneLoading();
            World.Popups();
            LobbyToInGamePasser.getInstance().Targetlvl = lvl;
            var cycle = LevelScene(lvl.InGame.BlockBank.Select(b => b.View).Distinct().ToArray(), hints);
            if (extras != null)
                extras(cycle);
            Assert.True(World.RunUntil(() => cycle.CurrentInGameState == AbstractInGameCycleController.InGameState.resumed, 20));
            return cycle;
        }

        private static int TargetScore(PCInGameCycleController cycle)
        {
            return cycle.CurrentLvl.InGame.WinConditionModels.Where(m => m.Required).Cast<ScoreWinConditionModel>().Single().TargetScore;
        }

        // A swap that makes a match, as the game's own move search reports it for the calm board that waits for a move.
        internal static ShuffleDescription NextMove(PCInGameCycleController cycle)
        {
            ShuffleDescription move = null;
            Action<List<ShuffleDescription>> found = shuffles =>
            {
                if (Calm(cycle) && shuffles.Count > 0)
                    move = shuffles[0];
            };
            var search = cycle.ShuffleGridData.shuffleGridDataProvider;
            search.AvailableShufflesChanged += found;
            bool ok = World.RunUntil(() => move != null, 20);
            search.AvailableShufflesChanged -= found;
            Assert.True(ok, "no move found");
            return move;
        }

        // The player's taps on the two cells of the move, as the input controller receives them.
        internal static void Play(ShuffleDescription move)
        {
            foreach (var cell in new[] { move.SourceCellPosition, move.TargetCellPosition })
            {
                var touch = new PollingPlayerGridInputController.KnownTouch { isActive = true, currentWorldPosition = cell.transform.position };
                cell.inputReceiver.ReceiveMouseDown(touch);
                cell.inputReceiver.ReceiveMouseUp(touch);
            }
        }

        // Until the move is played out: the board is calm and can change no more, and waits for the next move, or the
        // result is decided.
        internal static void PlayOut(PCInGameCycleController cycle)
        {
            Assert.True(World.RunUntil(() => cycle.CurrentGameResult != Result.unknown ? !cycle.IsSomethingHappening() : Calm(cycle), 30),
                "the board did not settle");
        }

        // The board waits for a move and can change no more: nothing happens, not even a block generated after the cycle
        // controller's update in the frame just run (which it counts as activity from its next update on), and no hole
        // is left to fill.
        internal static bool Calm(PCInGameCycleController cycle)
        {
            return cycle.IsUserInterventionAwating && !cycle.IsSomethingHappening() && !cycle.CollapseSolver.IsCollapsing
                && !cycle.CanSomethingHappen;
        }

        private static Dictionary<Block, CellPosition> Blocks(PCInGameCycleController cycle)
        {
            return cycle.Grid.currentSector.allCellPositionList.Where(cp => cp.cell != null && cp.cell.block != null)
                .ToDictionary(cp => cp.cell.block, cp => cp);
        }

        [Fact]
        public void AMoveRemovesAMatchTheBlocksFallAndAreGeneratedAndTheScoreTargetWinsTheLevel()
        {
            var cycle = StartLevel();
            var moves = (InGameResourceStep)cycle.CurrentInGameResources[0];
            int target = TargetScore(cycle);
            int stepCount = moves.Amount;
            Assert.Equal(0, cycle.CurrentScore);

            var move = NextMove(cycle);
            var before = Blocks(cycle);
            var swapped = new[] { move.SourceCellPosition.cell.block, move.TargetCellPosition.cell.block };
            var destroyed = new HashSet<Block>();
            foreach (var block in before.Keys)
                block.destroyEventHandler += (b, silent) => destroyed.Add(b);
            var generated = new List<Block>();
            cycle.Grid.blockFactory.onCreateBlockEvent += generated.Add;
            Play(move);
            PlayOut(cycle);

            // The match (one of the swapped blocks and at least two more) is gone, blocks above it fell, the generators
            // made new ones (the board is full again if the level goes on), and the move was counted and scored.
            Assert.True(destroyed.Count >= 3 && swapped.Any(destroyed.Contains), "destroyed " + destroyed.Count);
            var after = Blocks(cycle);
            Assert.Contains(after, b => before.ContainsKey(b.Key) && !destroyed.Contains(b.Key)
                && b.Value.currentSectorLocalRow < before[b.Key].currentSectorLocalRow);
            Assert.NotEmpty(generated);
            if (cycle.CurrentGameResult == Result.unknown)
                Assert.Equal(before.Count, after.Count);
            Assert.Equal(stepCount - 1, moves.Amount);
            Assert.True(cycle.CurrentScore > 0);

            // Each move scores a match: the level goes on while the score is under the target, and ends with a win once
            // it reaches it, before the moves run out.
            int played = 1;
            while (cycle.CurrentGameResult == Result.unknown)
            {
                Assert.True(cycle.CurrentScore < target);
                int score = cycle.CurrentScore;
                Play(NextMove(cycle));
                PlayOut(cycle);
                played++;
                Assert.Equal(stepCount - played, moves.Amount);
                Assert.True(cycle.CurrentScore > score);
            }
            Assert.True(cycle.CurrentScore >= target);
            Assert.True(World.RunUntil(() => cycle.CurrentGameResult == Result.win, 30), "result " + cycle.CurrentGameResult);
        }

        [Fact]
        public void CollectingTheLevelsBlocksWinsItAndTheWinIsSaved()
        {
            // The draw fixed: the blocks generated, of which the moves collect the red ones.
            var cycle = StartLevel(level: "2", extras: c => UnityEngine.Random.InitState(1));
            string persistent = Application.persistentDataPath;
            var collect = (WinConditionGetSomeBlock)cycle.CurrentWinConditions.Single(c => c.winConditionModel.Required);
            Assert.Equal(10, collect.RequiredValue);
            while (!collect.isComplete)
            {
                Assert.Equal(Result.unknown, cycle.CurrentGameResult);
                Play(NextMove(cycle));
                PlayOut(cycle);
            }
            Assert.True(World.RunUntil(() => cycle.CurrentGameResult == Result.win, 20), "result " + cycle.CurrentGameResult);
            Assert.True(collect.isComplete);
            World.RunUntilSaved();

            World.Start(persistent);
            var lvl = (LvlModel)World.LoadGame().getModelManager().getModelByName(typeof(LvlModel), "2");
            Assert.True(lvl.lvlUD.isComplete);
            UnityEngine.Random.InitState(Environment.TickCount);
        }

        [Fact]
        public void ATunnelLevelIsWonOnlyOnceTheCharacterHasPassedTheTunnel()
        {
            // Level 1's board with a tunnel along its bottom row, start (0, 0), path (1, 0) and (2, 0), finish (3, 0):
            // start and finish empty, no block falls into it, and passing it is the level's target.
            var cycle = StartLevel(board: inGame =>
            {
                inGame.Tunnel = new InGameTunnelModel { StartCol = 0, StartRow = 0, FinishCol = 3, FinishRow = 0,
                    PathCols = new List<int> { 1, 2 }, PathRows = new List<int> { 0, 0 }, ForbidFallIntoTunnel = true };
                inGame.GetCellPositionByCoordinates(0, 0).BlockStack.Clear();
                inGame.GetCellPositionByCoordinates(3, 0).BlockStack.Clear();
                inGame.WinConditionModels = new List<WinConditionModel> { new TunnelWinConditionModel { Type = "passTheTunnel", Required = true } };
            });
            var tunnel = cycle.ActualTunnelController;
            var goal = (WinConditionPassTheTunnel)cycle.CurrentWinConditions.Single();
            var passed = new List<string>();
            tunnel.CharacterMoved += character => passed.Add(goal.CurrentValue + "/" + goal.RequiredValue);

            // The character appears at the start and waits while blocks fill the path: the level goes on, the goal
            // showing the whole distance still to go.
            World.RunUntil(() => false, 2);
            Assert.Equal(Result.unknown, cycle.CurrentGameResult);
            Assert.Equal("0/3", goal.CurrentValue + "/" + goal.RequiredValue);
            Assert.Equal("3", goal.distanceLabel.text);
            Assert.Same(tunnel.StartCellPosition, UnityEngine.Object.FindObjectOfType<CharacterBlock>().CurrentCellPosition);

            // The path's blocks go: the character walks the tunnel to the finish, and only then is the level won.
            int distanceAtResult = -1;
            cycle.CurrentGameResultChangeEventHandler += (before, now) =>
            {
                if (distanceAtResult < 0) distanceAtResult = tunnel.GetCharacterDistance();
            };
            foreach (var cell in tunnel.PathCellPositions)
                cell.cell.block.destroySelf();
            Assert.True(World.RunUntil(() => cycle.CurrentGameResult == Result.win, 20), "result " + cycle.CurrentGameResult);
            Assert.Equal(new[] { "1/3", "2/3", "3/3" }, passed);
            Assert.Equal(0, distanceAtResult);
        }

        // A level run, then the profile saved as the game going to the background saves it: the session names the level.
        [Fact]
        public void AProfileSaveAfterALevelRunKeepsTheLevelAsTheSessionsExitLevel()
        {
            var cycle = StartLevel();
            var profile = Assets.Modules.utils.singletone.Singleton<Assets.scripts.Controllers.UserProfileControllers.UserProfileController>.Instance;
            profile.OnSave();
            Assert.NotEmpty(cycle.CurrentLvl.Title);
            Assert.Equal(cycle.CurrentLvl.Title, profile.UserProfile.SessionModels.Last().ExitLevel);
        }

        // The lose and pre-exit popup prefabs of the level scene's popup manager.
        internal static void LosePopups(World.PopupPrefabs popups)
        {
            World.PopupPrefab<LosePopup>(popups, "popups/PrelosePopup/LosePopup");
            World.PopupPrefab<JbPreExitPopup>(popups, "popups/ExitPopup/jb_exitPopup");
        }

        [Fact]
        public void OutOfMovesTheLosePopupsReplayLoadsTheLevelAgainAndThePreExitPopupsExitGoesToTheLobby()
        {
            // One move and a score no move reaches.
            var cycle = StartLevel(1);
            LosePopups(UnityEngine.Object.FindObjectOfType<World.PopupPrefabs>());
            var lvl = cycle.CurrentLvl;
            lvl.InGame.WinConditionModels.OfType<ScoreWinConditionModel>().Single(m => m.Required).TargetScore = 1000000;
            Play(NextMove(cycle));
            LosePopup lose = null;
            Assert.True(World.RunUntil(() => (lose = PopupManager.Instance.ActivePopup as LosePopup) != null, 30), "result " + cycle.CurrentGameResult);
            Assert.Equal(Result.loss, cycle.CurrentGameResult);
            Assert.Equal(0, ((InGameResourceStep)cycle.CurrentInGameResources[0]).Amount);

            // Replay: the level scene loads again for the same level.
            Engine.RunFrames(2);
            lose.onReplayButton();
            string inGame = GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.InGame];
            Assert.True(World.RunUntil(() => SceneManager.GetActiveScene().name == inGame, 10));
            Assert.Same(lvl, LobbyToInGamePasser.getInstance().Targetlvl);

            // In the level played again, the player leaves it through the pre-exit popup: a forced loss, to the lobby.
            new GameObject("UI Root").AddComponent<PopupParentRegistrator>();
            cycle = LevelScene(lvl.InGame.BlockBank.Select(b => b.View).Distinct().ToArray(), false);
            Assert.True(World.RunUntil(() => cycle.CurrentInGameState == AbstractInGameCycleController.InGameState.resumed, 20));
            UnityEngine.Object.FindObjectOfType<LoseScenario>().displayPreExitPopup();
            JbPreExitPopup exit = null;
            Assert.True(World.RunUntil(() => (exit = PopupManager.Instance.ActivePopup as JbPreExitPopup) != null, 5));
            Engine.RunFrames(2);
            exit.onExitButton();
            Assert.True(cycle.ForcedInGameResult && cycle.CurrentGameResult == Result.loss);
            string lobby = GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Lobby];
            Assert.True(World.RunUntil(() => SceneManager.GetActiveScene().name == lobby, 10));
        }

        [Fact]
        public void ALevelPlayedFromTheTargetsPopupWithABoostOnStartsWithTheBoostAndResumesWithTimeRunning()
        {
            World.Start();
            var gem = World.LoadGame();
            var models = (CommonGEModelManager)gem.getModelManager();
            var extraMoves = (ResourceModel)models.getModelByName(typeof(ResourceModel), "additionalMoves");
            gem.getUserDataManager().applayUDModifications(extraMoves.ResourceUserData.CreateModificationByValue(1));
            var lvl = (LvlModel)models.getModelByName(typeof(LvlModel), "1");
            LobbyTests.SceneLoading();
            var popups = World.Popups();
            // The targets popup with its extra-moves toggle (its count and button).
            var prefab = LobbyTests.TargetsPopupPrefab(popups);
            var toggle = World.Add<PreingameBoostController>(prefab.gameObject, "extra moves");
            toggle._resourceName = "additionalMoves";
            var count = World.Add<NGUIResourceView>(toggle.gameObject, "count");
            World.Set(count, "countLabel", World.Add<UILabel>(count.gameObject, "label"));
            World.Set(toggle, "_resourceView", count);
            World.Set(toggle, "_resourceBackground", toggle.gameObject.AddComponent<UIButton>());
            World.Set(prefab, "preingameBoosts", new List<PreingameBoostController> { toggle });
            // The level's own targets popup, which closes itself.
            var targets = World.PopupPrefab<JbWinConditionsPopup>(popups, "popups/LevelTargets/jb_WinConditionsPopup");
            World.Set(targets.GetComponent<JbWinConditionsPopup>(), "_grid", World.Add<UIGrid>(targets, "targets"));
            World.Set(targets.GetComponent<JbWinConditionsPopup>(), "_winConditionViewProvider", targets.AddComponent<LevelWinConditionViewFactory>());

            CatsLevelTargetsPopup popup = null;
            PopupManager.Instance.OpenPopup(CatsLevelTargetsPopup.prefabName, p => ((CatsLevelTargetsPopup)p).Setup(lvl));
            Assert.True(World.RunUntil(() => (popup = PopupManager.Instance.ActivePopup as CatsLevelTargetsPopup) != null
                && popup.CurrentPopupState == Popup.PopupState.Resumed, 5));
            popup.GetComponentInChildren<PreingameBoostController>().OnEnableClick();
            popup.OnPlayButton();
            string inGame = GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.InGame];
            Assert.True(World.RunUntil(() => SceneManager.GetActiveScene().name == inGame, 10));

            // The level scene, whose start scenario uses the boost switched on: five more moves.
            new GameObject("UI Root").AddComponent<PopupParentRegistrator>();
            var cycle = LevelScene(lvl.InGame.BlockBank.Select(b => b.View).Distinct().ToArray(), false);
            World.Set(UnityEngine.Object.FindObjectOfType<CatsStartScenario>(), "targetsPopupResource", "LevelTargets/jb_WinConditionsPopup");
            Assert.True(World.RunUntil(() => cycle.CurrentInGameState == AbstractInGameCycleController.InGameState.resumed, 20),
                "state " + cycle.CurrentInGameState + ", time scale " + Time.timeScale);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(((StepsInGameResourceModel)lvl.InGame.GameResourceModels[0]).StepCount + 5, ((InGameResourceStep)cycle.CurrentInGameResources[0]).Amount);
        }

        [Fact]
        public void TheFirstLevelsTutorialHintShowsAtItsStartAndOnlyItsMoveCanBePlayedUntilItCloses()
        {
            var cycle = StartLevel(hints: true);
            var hint = Assert.Single(cycle.CurrentLvl.InGame.Hints);
            Assert.True(World.RunUntil(() => UnityEngine.Object.FindObjectOfType<InGameHintBlob>() != null
                && UnityEngine.Object.FindObjectOfType<UILabel>().gameObject.activeInHierarchy, 20), "no hint shown");
            var blob = UnityEngine.Object.FindObjectOfType<InGameHintBlob>();
            Assert.Same(hint, blob.inGameHintModel);
            Assert.Equal(Localization.Get("gs_hint1_1"), UnityEngine.Object.FindObjectOfType<UILabel>().text);
            Assert.NotEqual("gs_hint1_1", UnityEngine.Object.FindObjectOfType<UILabel>().text);

            // Only the hint's two cells take a tap; a move elsewhere is not played.
            var input = cycle.GridInputController;
            Func<int, int, CellPosition> cell = (column, row) => cycle.Grid.GlobalGetCellPositionForced(column, row);
            Assert.False(input.isLock(cell(1, 1)) || input.isLock(cell(2, 1)));
            Assert.True(input.isLock(cell(4, 1)) && input.isLock(cell(4, 2)));
            Play(new ShuffleDescription(cell(4, 1), cell(4, 2), null));
            World.RunUntil(() => false, 0.5);
            Assert.Equal(0, cycle.CurrentStep);

            // The hint's move is played; the hint closes and every cell takes a tap again.
            Play(new ShuffleDescription(cell(1, 1), cell(2, 1), null));
            Assert.True(World.RunUntil(() => blob == null, 20), "the hint did not close");
            Assert.Equal(1, cycle.CurrentStep);
            Assert.False(input.isLock(cell(4, 1)));
        }
    }
}
