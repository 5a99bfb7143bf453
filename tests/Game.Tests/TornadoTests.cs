using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.modules.utils.Json;
using Assets.modules.utils.pool;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.shuffle;
using Assets.Scripts.JewelBay.inGame.gridElement.blocks;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The tornado: a block that jumps to another colour block after each move and leaves a leaf on the cell it left,
    // on a board written into the level data and played in the level scene as LevelTests builds it.
    public class TornadoTests
    {
        // Level 1's board as the game ships it, with a tornado on its middle cell, leaving leaves that live two more moves;
        // a match takes the leaves under its blocks with them; a score target out of reach.
        private static string Board()
        {
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(World.Root, "src", "Assets", "StreamingAssets",
                DBFileNames.AdaptivityLevels) + ";Mode=ReadOnly"))
            {
                db.Open();
                var read = db.CreateCommand();
                read.CommandText = "SELECT data FROM inGameModels WHERE name = $name";
                read.Parameters.AddWithValue("$name", "level_1_fg1");
                var board = JSON.Parse((string)read.ExecuteScalar());
                foreach (JSONNode block in board["blockBank"].Childs)
                    block["damageBypass"].AsBool = true;
                board["blockBank"].Add(JSON.Parse("{\"id\": 4, \"type\": \"tornadoBlock\", \"view\": \"tornado\", \"lifeCount\": 0,"
                    + " \"linkBit\": 0, \"dynamic\": true, \"period\": 0, \"direction\": 0, \"generatedBlock\": 5}"));
                board["blockBank"].Add(JSON.Parse("{\"id\": 5, \"type\": \"unShufflableBlock\", \"view\": \"leaf\", \"lifeCount\": 1,"
                    + " \"linkBit\": 0, \"dynamic\": true, \"damageBypass\": true}"));
                board["cellPositions"][12]["blockStack"].Add(new JSONData(4));
                board["winConditions"][0]["targetScore"].AsInt = 1000000;
                return board.ToString();
            }
        }

        // The level scene's factory of a block type, making its blocks from the prefab.
        private static void AddBlockFactory(PCInGameCycleController cycle, string type, GameObject prefab)
        {
            var factory = World.Add<BlockFactory>(null, "blockFactory " + type);
            factory._blockType = type;
            factory._pool = World.Add<ObjectPoolWrapper>(null, type + " pool");
            World.Set(factory._pool, "pool", new BaseObjectPool(0, a => UnityEngine.Object.Instantiate(prefab).GetComponent<PoolableMonoBehaviour>()));
            cycle.Grid.blockFactory._blockFactories.Add(factory);
        }

        private static IEnumerable<Block> Stack(CellPosition cell)
        {
            for (Block block = cell.cell.block; block != null; block = block.decoratedBlock)
                yield return block;
        }

        // The scene's tornado and leaf blocks: the tornado moves onto the colour blocks and leaves the leaf of the level's
        // bank under the blocks of the cell it left.
        private static void AddTornado(PCInGameCycleController cycle)
        {
            var prefabs = new GameObject("tornado prefabs");
            prefabs.SetActive(false);
            var tornadoPrefab = World.Add<TornadoBlock>(prefabs, "tornadoBlock");
            World.Set(tornadoPrefab, "supportedMovableBlocksViews", new List<string> { "redBlock", "blueBlock", "greenBlock" });
            World.Set(tornadoPrefab, "BlockFactoryController", cycle.Grid.blockFactory);
            var leafModel = World.Add<BlockModelProvider>(null, "leaf model");
            leafModel._baseModel = LobbyToInGamePasser.getInstance().Targetlvl.InGame.BlockBank.Single(b => b.Type == "unShufflableBlock");
            World.Set(tornadoPrefab, "_generatedBlockModelProvider", leafModel);
            World.Set(tornadoPrefab, "DestroyPeriod", 2);
            World.Set(tornadoPrefab, "blockSetter", tornadoPrefab.gameObject.AddComponent<BaseBlockSetter>());
            AddBlockFactory(cycle, "tornadoBlock", tornadoPrefab.gameObject);
            AddBlockFactory(cycle, "unShufflableBlock", World.Add<Block>(prefabs, "unShufflableBlock").gameObject);
        }

        [Fact]
        public void OverTenMovesWithMatchesThatDestroyLeavesTheTornadoLeavesALeafAfterEachOfItsMoves()
        {
            // The draw fixed: the cells the tornado jumps to and the blocks generated, so that a match takes a leaf.
            var cycle = LevelTests.StartLevel(boardData: Board(), extras: c =>
            {
                UnityEngine.Random.InitState(1);
                AddTornado(c);
            });

            // Each leaf made, and those that something other than the tornado destroyed (it destroys its own silently).
            CellPosition left = null;
            Block made = null;
            int matchedLeaves = 0;
            cycle.Grid.blockFactory.onCreateBlockEvent += block =>
            {
                if (block.blockModel.Type != "unShufflableBlock") return;
                made = block;
                Action<Block, bool> gone = null;
                gone = (leaf, silent) =>
                {
                    leaf.destroyEventHandler -= gone;
                    if (!silent) matchedLeaves++;
                };
                block.destroyEventHandler += gone;
            };

            // Once the tornado has made its move after the player's: the leaf it made on the cell it left.
            bool leafLeft = false;
            UnityEngine.Object.FindObjectOfType<TornadoBlock>().MoveAction += (tornado, from, to) => left = from;
            cycle.FinishStepEvent += intervention => leafLeft = left != null && Stack(left).Contains(made);

            for (int move = 0; move < 10; move++)
            {
                var shuffle = LevelTests.NextMove(cycle);
                left = null;
                made = null;
                leafLeft = false;
                LevelTests.Play(shuffle);
                LevelTests.PlayOut(cycle);
                Assert.True(leafLeft, "move " + move);
            }
            Assert.True(matchedLeaves > 0);
            UnityEngine.Random.InitState(Environment.TickCount);
        }
    }
}
