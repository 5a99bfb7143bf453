using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.scripts.inGame.boosts.concreteBoosts;
using Assets.scripts.inGame.InGameCycleController;
using InGame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // Boosts and cascades on a board played in the level scene that LevelTests builds (the game's cycle controller,
    // grid, input, damaging and collapse solver).
    public class BoardTests
    {
        // LevelTests' level 1, loaded, started and resumed in its level scene.
        private static PCInGameCycleController StartLevel()
        {
            var start = typeof(LevelTests).GetMethod("StartLevel", BindingFlags.NonPublic | BindingFlags.Static);
            return (PCInGameCycleController)start.Invoke(null, new object[] { 0, false });
        }

        // A new game whose level 1 has the board (the test's own level data: the row of its variant in the persistent
        // adaptivity_levels.db), loaded in LevelTests' level scene, started and resumed.
        private static PCInGameCycleController StartLevel(string board)
        {
            World.Start();
            var gem = World.LoadGame();
            using (var db = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(Application.persistentDataPath, DBFileNames.AdaptivityLevels)))
            {
                db.Open();
                var update = db.CreateCommand();
                update.CommandText = "UPDATE inGameModels SET data = $data WHERE name = 'level_1_fg1'";
                update.Parameters.AddWithValue("$data", board);
                Assert.Equal(1, update.ExecuteNonQuery());
            }
            var lvl = (LvlModel)gem.getModelManager().getModelByName(typeof(LvlModel), "1");
            bool loaded = false;
            ((GEM.CommonGEModelManager)gem.getModelManager()).loadLvlInGameData(lvl, (l, selector) => loaded = true);
            Assert.True(World.RunUntil(() => loaded, 5));
            var scene = typeof(LevelTests).GetMethod("LevelScene", BindingFlags.NonPublic | BindingFlags.Static);
            var cycle = (PCInGameCycleController)scene.Invoke(null, new object[] { lvl.InGame.BlockBank.Select(b => b.View).Distinct().ToArray(), false });
            cycle.loadLvl(lvl);
            Assert.True(World.RunUntil(() => cycle.CurrentInGameState == AbstractInGameCycleController.InGameState.loaded, 20));
            cycle.startGame();
            Assert.True(World.RunUntil(() => cycle.CurrentInGameState == AbstractInGameCycleController.InGameState.started, 20));
            cycle.resume();
            return cycle;
        }

        // A square board of simple cells with generators on the top row, three colours (bank ids 1-3, generated) and the
        // extra blocks of the bank; block(column, row) is the bank id of each cell's block.
        private static string Board(int size, Func<int, int, int> block, string extraBlocks, string resources, string winConditions)
        {
            var cells = new StringBuilder();
            for (int row = 0; row < size; row++)
                for (int column = 0; column < size; column++)
                    cells.Append(cells.Length > 0 ? ", " : "").Append("{\"id\": " + (row * size + column) + ", \"cellStack\": "
                        + (row == size - 1 ? "[1, 2]" : "[1]") + ", \"blockStack\": [" + block(column, row) + "], \"column\": " + column
                        + ", \"row\": " + row + ", \"sectorIDs\": [], \"gravityDir\": 0}");
            Func<int, string, int, string> colour = (id, view, bit) => "{\"id\": " + id + ", \"type\": \"colorBlock\", \"view\": \"" + view
                + "\", \"lifeCount\": 1, \"linkBit\": " + bit + ", \"dynamic\": true, \"damageBypass\": false, \"minBlockInBlockChain\": 3}";
            Func<int, string> rule = id => "{\"id\": " + id + ", \"layerId\": 1, \"chance\": 0.3333, \"maxOnGrid\": -1, \"minOnGrid\": -1, \"blocks\": ["
                + id + "], \"blockCompatibilityMask\": 1}";
            return "{\"id\": 0, \"name\": \"level_1_fg1\", \"apiVersion\": \"2.0\", \"gridWidth\": " + size + ", \"gridHeight\": " + size
                + ", \"difficultLevel\": 0, \"cellPositions\": [" + cells + "], \"cellBank\": [{\"id\": 1, \"type\": \"simpleCell\", "
                + "\"view\": \"simpleCell\", \"lifeCount\": 0, \"lockBit\": 0}, {\"id\": 2, \"type\": \"block generator cell\", "
                + "\"view\": \"blockGeneratorCell\", \"lifeCount\": 0, \"lockBit\": 0, \"generationRules\": [1, 2, 3], \"sectorList\": []}], "
                + "\"blockBank\": [" + colour(1, "redBlock", 1) + ", " + colour(2, "blueBlock", 2) + ", " + colour(3, "greenBlock", 4) + extraBlocks
                + "], \"blockGenerationRulesBank\": [" + rule(1) + ", " + rule(2) + ", " + rule(3) + "], \"inGameResources\": [" + resources
                + "], \"winConditions\": [" + winConditions + "]}";
        }

        // Still: a move is awaited, nothing moves or can, no cell is locked or empty.
        private static bool Still(PCInGameCycleController cycle)
        {
            return cycle.IsUserInterventionAwating && !cycle.IsSomethingHappening() && !cycle.CanSomethingHappen
                && !cycle.CollapseSolver.IsCollapsing && cycle.Grid.currentSector.allCellPositionList.All(cp => !cp.IsLock && cp.cell.block != null);
        }

        // The player's tap on a cell while a boost is active: the pointer enters the cell, presses and lifts.
        private static void Tap(CellPosition cell)
        {
            var touch = new PollingPlayerGridInputController.KnownTouch { isActive = true, currentWorldPosition = cell.transform.position };
            cell.inputReceiver.ReceiveMouseEnter(touch);
            InputState.SetMouseButton(0, true);
            cell.inputReceiver.ReceiveMouseDown(touch);
            Engine.RunFrames(1);
            InputState.SetMouseButton(0, false);
            cell.inputReceiver.ReceiveMouseUp(touch);
            Engine.RunFrames(1);
        }

        [Fact]
        public void TheBossTutorialLiftsTheBossOntoItsLayerLocksTheBoardAndPutsTheBossBackWhenItEnds()
        {
            // A 5x5 board of the three colours in diagonal stripes, the boss in its middle (shuffled, as it has no move).
            string boss = ", {\"id\": 4, \"type\": \"colorBlock\", \"view\": \"cats_octopus\", \"lifeCount\": 1, \"linkBit\": 8, "
                + "\"dynamic\": true, \"damageBypass\": false, \"minBlockInBlockChain\": 3}";
            var cycle = StartLevel(Board(5, (column, row) => column == 2 && row == 2 ? 4 : (column + 2 * row) % 3 + 1, boss,
                "{\"id\": 1, \"type\": \"inGameResourceStepType\", \"stepCount\": 20}",
                "{\"id\": 1, \"type\": \"winConditionScoresOnStars\", \"required\": true, \"udModifications\": [], \"targetScore\": 300}"));
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");
            var bossBlock = cycle.Grid.currentSector.allCellPositionList.Select(cp => cp.cell.block).Single(b => b.blockModel.View == "cats_octopus");
            var board = bossBlock.transform.parent;
            int layer = bossBlock.gameObject.layer;

            // The tutorial shows on its own layer: the boss is lifted onto it and the board takes no move.
            var tutorial = new GameObject("boss tutorial");
            tutorial.layer = 9;
            tutorial.SetActive(false);
            var bossTutorial = tutorial.AddComponent<BossInGameTutorial>();
            tutorial.SetActive(true);
            Engine.RunFrames(1);
            Assert.Same(tutorial.transform, bossBlock.transform.parent);
            Assert.Equal(9, bossBlock.view.gameObject.layer);
            Assert.True(cycle.GridInputController.LockControl);

            // Its animation ends: the tutorial goes, the boss is back on the board as it was, and the board takes moves.
            bossTutorial.AnimationEnd();
            Assert.False(tutorial.activeSelf);
            Assert.Same(board, bossBlock.transform.parent);
            Assert.Equal(layer, bossBlock.view.gameObject.layer);
            Assert.True(bossBlock.gameObject.activeInHierarchy);
            Assert.False(cycle.GridInputController.LockControl);
        }

        [Fact]
        public void AGunShotOnAStillBoardClearsTheTappedCellAndItsFourNeighbours()
        {
            var cycle = StartLevel();
            LobbyToInGamePasser.getInstance().LastRunnedLvl = cycle.CurrentLvl;
            // The gun on the scene's boost switcher (which takes up its boosts when it wakes), held once more.
            var gun = World.Add<BoostGun>(null, "boostGun");
            gun.skillModelName = "boostGun";
            gun.grid = cycle.Grid;
            var switcher = cycle.BoostController;
            switcher.boosts.Add(gun);
            typeof(Assets.scripts.inGame.boosts.BoostSwitcher).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(switcher, null);
            var held = gun.skill.ResourceUserData;
            UnityEngine.Object.FindObjectOfType<PCGEManager>().getUserDataManager().applayUDModifications(held.CreateModificationByValue(1));
            int count = held.Value;
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");

            Func<int, int, CellPosition> cell = (column, row) => cycle.Grid.GlobalGetCellPositionForced(column, row);
            var hit = new[] { cell(2, 2), cell(1, 2), cell(3, 2), cell(2, 1), cell(2, 3) }.Select(cp => cp.cell.block).ToList();
            var destroyed = new HashSet<Block>();
            foreach (var block in hit)
                block.destroyEventHandler += (b, silent) => destroyed.Add(b);
            switcher.activateBoost(gun);
            Assert.True(gun.isActive);
            Tap(cell(2, 2));
            Assert.True(World.RunUntil(() => hit.All(destroyed.Contains), 10), "destroyed " + hit.Count(destroyed.Contains));
            Assert.Equal(count - 1, held.Value);
        }
    }
}
