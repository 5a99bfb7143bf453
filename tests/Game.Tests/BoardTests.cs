using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.modules.utils.Json;
using Assets.modules.utils.pool;
using Assets.scripts.inGame;
using Assets.scripts.inGame.AdaptiveGameplay;
using Assets.scripts.inGame.AdaptiveGameplay.GameStateFactory;
using Assets.scripts.inGame.boosts;
using Assets.scripts.inGame.boosts.concreteBoosts;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.shuffle;
using Assets.scripts.JewelBay.inGame.gridElement.cells;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.inGameResource;
using InGame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Result = Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult;

namespace Game.Tests
{
    // Boosts, tutorials, specials, a firefly jar and a conveyor belt on boards of the test's own level data, played in the
    // level scene that LevelTests builds (the game's cycle controller, grid, input, damaging and collapse solver); and the
    // snapshot of such a board that the adaptive play simulates.
    public class BoardTests
    {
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

        private const string Moves = "{\"id\": 1, \"type\": \"inGameResourceStepType\", \"stepCount\": 20}";
        private const string Score = "{\"id\": 1, \"type\": \"winConditionScoresOnStars\", \"required\": true, \"udModifications\": [], \"targetScore\": 100000}";

        // The goal of the given number of blocks of a bank id.
        private static string Goal(int block, int count)
        {
            return "{\"id\": 1, \"type\": \"get some block\", \"required\": true, \"udModifications\": [], \"targetBlock\": " + block
                + ", \"targetBlocks\": [" + block + "], \"targetBlockCount\": " + count + "}";
        }

        // The three colours in diagonal stripes: no match and no move (the game shuffles it).
        private static int Stripes(int column, int row)
        {
            return (column + 2 * row) % 3 + 1;
        }

        // A block factory of the level scene for another block type, its blocks pooled from a prefab with the block class.
        private static T BlockFactory<T>(string type) where T : Block
        {
            var prefab = new GameObject(type);
            prefab.SetActive(false);
            var block = prefab.AddComponent<T>();
            var factory = World.Add<BlockFactory>(null, "blockFactory " + type);
            factory._blockType = type;
            factory._pool = World.Add<ObjectPoolWrapper>(null, type + " pool");
            World.Set(factory._pool, "pool", new BaseObjectPool(0, a => UnityEngine.Object.Instantiate(block.gameObject).GetComponent<PoolableMonoBehaviour>()));
            UnityEngine.Object.FindObjectOfType<BlockFactoryController>()._blockFactories.Add(factory);
            return block;
        }

        // Still: a move is awaited, nothing moves or can, no cell is locked or empty, and the game's move search (run on
        // another thread once the board is calm; a board it finds no move on is shuffled) is over and found moves.
        private static bool Still(PCInGameCycleController cycle)
        {
            return LevelTests.Calm(cycle) && cycle.Grid.currentSector.allCellPositionList.All(cp => !cp.IsLock && cp.cell.block != null)
                && !cycle.GridDataManager.IsExecuting && cycle.ShuffleGridData.ExistsShuffles.Count > 0;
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
            // A 5x5 board of the three colours in diagonal stripes, the boss in its middle (shuffled, as it has no move); the
            // draw fixed, one whose mix leaves a match: its holes are filled before the board is searched and shuffled again.
            UnityEngine.Random.InitState(20);
            string boss = ", {\"id\": 4, \"type\": \"colorBlock\", \"view\": \"cats_octopus\", \"lifeCount\": 1, \"linkBit\": 8, "
                + "\"dynamic\": true, \"damageBypass\": false, \"minBlockInBlockChain\": 3}";
            var cycle = LevelTests.StartLevel(boardData: Board(5, (column, row) => column == 2 && row == 2 ? 4 : Stripes(column, row), boss, Moves, Score));
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");
            UnityEngine.Random.InitState(Environment.TickCount);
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

        // The gun of the level's boost panel, held once more.
        private static BoostGun Gun(PCInGameCycleController cycle)
        {
            var gun = cycle.BoostController.boosts.OfType<BoostGun>().Single();
            LobbyToInGamePasser.getInstance().LastRunnedLvl = cycle.CurrentLvl;
            UnityEngine.Object.FindObjectOfType<PCGEManager>().getUserDataManager().applayUDModifications(gun.skill.ResourceUserData.CreateModificationByValue(1));
            return gun;
        }

        [Fact]
        public void AGunShotOnAStillBoardClearsTheTappedCellAndItsFourNeighbours()
        {
            var cycle = LevelTests.StartLevel(boardData: Board(5, Stripes, "", Moves, Score));
            var gun = Gun(cycle);
            var held = gun.skill.ResourceUserData;
            int count = held.Value;
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");

            Func<int, int, CellPosition> cell = (column, row) => cycle.Grid.GlobalGetCellPositionForced(column, row);
            var hit = new[] { cell(2, 2), cell(1, 2), cell(3, 2), cell(2, 1), cell(2, 3) }.Select(cp => cp.cell.block).ToList();
            var destroyed = new HashSet<Block>();
            foreach (var block in hit)
                block.destroyEventHandler += (b, silent) => destroyed.Add(b);
            cycle.BoostController.activateBoost(gun);
            Assert.True(gun.isActive);
            Tap(cell(2, 2));
            Assert.True(World.RunUntil(() => hit.All(destroyed.Contains), 10), "destroyed " + hit.Count(destroyed.Contains));
            Assert.Equal(count - 1, held.Value);
        }

        [Fact]
        public void AGunShotOnACellLayerUnderAGeneratorDestroysItAndTheCellBeneathTakesThePosition()
        {
            // The middle cell of the top row, under its generator, has a layer of one life (cell bank id 3) over its simple cell.
            var data = JSON.Parse(Board(5, (column, row) => (column / 2 + row) % 3 + 1, "", Moves, Score));
            data["cellBank"].Add(JSON.Parse("{\"id\": 3, \"type\": \"simpleCell\", \"view\": \"simpleCell\", \"lifeCount\": 1, \"lockBit\": 0}"));
            data["cellPositions"][4 * 5 + 2]["cellStack"] = JSON.Parse("[3, 1, 2]");
            var cycle = LevelTests.StartLevel(boardData: data.ToString());
            var gun = Gun(cycle);
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");
            var position = cycle.Grid.GlobalGetCellPositionForced(2, 4);
            var layer = position.cell;
            var beneath = layer.decoratedCell;
            Assert.Equal(1, layer.lifeCount);
            Assert.NotNull(beneath);

            // The gun hits it: the layer is destroyed and the simple cell beneath holds the position and its new block.
            cycle.BoostController.activateBoost(gun);
            Tap(position);
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");
            Assert.Same(beneath, position.cell);
        }

        [Fact]
        public void AStripedBlockHoldingItsStripDamageIsNotDestroyedByASecondDestroyWhileThatDamageIsPending()
        {
            // A red striped block that holds its strip's damage back at (2,1), a red under it; the swap of the bottom row's
            // red (1,0) with the blue beside it makes a column of three reds with it.
            string strip = ", {\"id\": 4, \"type\": \"stripBlock\", \"view\": \"redHStrip\", \"lifeCount\": 1, \"linkBit\": 1, \"dynamic\": true, "
                + "\"damageBypass\": false, \"minBlockInBlockChain\": 3, \"stripWidth\": 0, \"isVertical\": false}";
            var cycle = LevelTests.StartLevel(boardData: Board(5, (column, row) => column == 2 && row == 1 ? 4 : (column / 2 + row) % 3 + 1, strip, Moves, Score),
                extras: c => BlockFactory<StripMagicCandyBlock>("stripBlock").delaySubCellPositionsDamage = true);
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");
            var block = (StripMagicCandyBlock)cycle.Grid.GlobalGetCellPositionForced(2, 1).cell.block;

            // The match hits it: its strip's damage is held and its destroy waits. A second destroy while that damage is still
            // held is ignored as well.
            LevelTests.Play(new ShuffleDescription(cycle.Grid.GlobalGetCellPositionForced(1, 0), cycle.Grid.GlobalGetCellPositionForced(2, 0), null));
            Assert.True(World.RunUntil(() => block.lifeCount == 0, 10), "the match did not hit it");
            Assert.False(block.Destroyed);
            block.destroySelf();
            Assert.False(block.Destroyed);
        }

        [Fact]
        public void ASecondTapOnASelectedStripedBlockSecondsLaterKeepsItSelectedAndOnlyAQuickOneFiresIt()
        {
            // A red striped block at (2,1) on a board with moves; the player taps it and it is selected.
            string strip = ", {\"id\": 4, \"type\": \"stripBlock\", \"view\": \"redHStrip\", \"lifeCount\": 1, \"linkBit\": 1, \"dynamic\": true, "
                + "\"damageBypass\": false, \"minBlockInBlockChain\": 3, \"stripWidth\": 0, \"isVertical\": false}";
            var cycle = LevelTests.StartLevel(boardData: Board(5, (column, row) => column == 2 && row == 1 ? 4 : (column / 2 + row) % 3 + 1, strip, Moves, Score),
                extras: c => BlockFactory<StripMagicCandyBlock>("stripBlock"));
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");
            var position = cycle.Grid.GlobalGetCellPositionForced(2, 1);
            var block = position.cell.block;
            Action tap = () =>
            {
                var touch = new PollingPlayerGridInputController.KnownTouch { isActive = true, currentWorldPosition = position.transform.position };
                position.inputReceiver.ReceiveMouseDown(touch);
                position.inputReceiver.ReceiveMouseUp(touch);
            };
            tap();
            Assert.Same(position, cycle.shuffleInputController.firstCell);

            // Two seconds later it is tapped again: that is no double tap, the block stays and stays selected.
            Engine.RunFrames(120);
            tap();
            Engine.RunFrames(2);
            Assert.Equal(1, block.lifeCount);
            Assert.Same(position, cycle.shuffleInputController.firstCell);

            // A tap right after that one is a double tap: it fires the block.
            tap();
            Assert.True(World.RunUntil(() => block.lifeCount == 0, 10), "the double tap did not hit it");
        }

        // A dozen draws of the board.
        public static readonly IEnumerable<object[]> Seeds = Enumerable.Range(1, 12).Select(seed => new object[] { seed }).ToList();

        [Theory]
        [MemberData(nameof(Seeds))]
        public void An8x8BoardWithTntOfThreeAndFiveMovesAndStripedAndBombSpecialsPlaysOnToAResultWithNoCellLocked(int seed)
        {
            // TNT of 3 and 5 moves at (3,5) and (5,2), its block factory and the TNT resource that ends the level when one
            // explodes; a match of five in a cross makes a round bomb of radius 1 of its colour (bank ids 6-8), a match of four
            // a striped block (9-14); the board's draw from the seed.
            UnityEngine.Random.InitState(seed);
            string blocks = ", {\"id\": 4, \"type\": \"tntBlock\", \"view\": \"tntBlockView\", \"lifeCount\": 1, \"linkBit\": 0, \"dynamic\": true, "
                + "\"damageBypass\": false, \"minBlockInBlockChain\": 3, \"stepCount\": 3}, {\"id\": 5, \"type\": \"tntBlock\", \"view\": \"tntBlockView\", "
                + "\"lifeCount\": 1, \"linkBit\": 0, \"dynamic\": true, \"damageBypass\": false, \"minBlockInBlockChain\": 3, \"stepCount\": 5}";
            int id = 6;
            foreach (var kind in new[] { "Bomb", "HStrip", "VStrip" })
                foreach (var colour in new[] { Tuple.Create("red", 1), Tuple.Create("blue", 2), Tuple.Create("green", 4) })
                    blocks += ", {\"id\": " + id++ + ", \"type\": \"" + (kind == "Bomb" ? "bombBlock" : "stripBlock") + "\", \"view\": \"" + colour.Item1 + kind
                        + "\", \"lifeCount\": 1, \"linkBit\": " + colour.Item2 + ", \"dynamic\": true, \"damageBypass\": false, \"minBlockInBlockChain\": 3, "
                        + "\"radius\": 1, \"stripWidth\": 1, \"isVertical\": " + (kind == "VStrip").ToString().ToLower() + "}";
            var cycle = LevelTests.StartLevel(boardData: Board(8, (column, row) => column == 3 && row == 5 ? 4 : column == 5 && row == 2 ? 5 : (column / 2 + row) % 3 + 1, blocks,
                Moves + ", {\"id\": 2, \"type\": \"tntInGameResource\", \"stepCount\": 0}", Score), extras: c =>
            {
                BlockFactory<TNTBlock>("tntBlock");
                BlockFactory<StripMagicCandyBlock>("stripBlock");
                var bomb = BlockFactory<BombBlock>("bombBlock");
                bomb.radius = bomb.startingLifeCount = 1;
                bomb.delays = new[] { 0.1f };
                bomb.isRadiusRound = true;
                var prefabs = new GameObject("tnt resource");
                prefabs.SetActive(false);
                var tnt = World.Add<TNTInGameResource>(prefabs, "tnt");
                tnt._blockFactory = UnityEngine.Object.FindObjectOfType<BlockFactoryController>();
                tnt._grid = c.Grid;
                tnt.gameObject.SetActive(false);
                var tntFactory = World.Add<InGameResourceFactory>(null, "resFactory tnt");
                World.Set(tntFactory, "_inGameResourceType", "tntInGameResource");
                tntFactory._inGameResourcePrefab = tnt.gameObject;
                tntFactory._inGameResourceParent = new GameObject("tnt resources").transform;
                UnityEngine.Object.FindObjectOfType<InGameResourceFactoryController>()._inGameResourceFactories.Add(tntFactory);
                var rules = new GameObject("special rules");
                Func<string, BaseBlockGenerationRule> rule = kind =>
                {
                    var byColour = rules.AddComponent<BlockGenerationRuleOnLinkBit>();
                    byColour.blockViews = new List<string> { "red" + kind, "blue" + kind, "green" + kind };
                    var special = rules.AddComponent<BaseBlockGenerationRule>();
                    special.blockGeneratorRuleDecorated = byColour;
                    return special;
                };
                c.hBlockGenerationRule = rule("HStrip");
                c.vBlockGenerationRule = rule("VStrip");
                c.crossBlockGenerationRule = rule("Bomb");
                c.insertBlockSetter = rules.AddComponent<BaseBlockSetter>();
            });

            // The player plays the moves the game finds until the level is decided: each move settles (a bomb's damage taken
            // again from its pool finishes as a new one does), and the TNT or the moves run out (or the score is reached), with
            // no cell left locked.
            for (int move = 0; move < 20 && cycle.CurrentGameResult == Result.unknown; move++)
            {
                LevelTests.Play(LevelTests.NextMove(cycle));
                LevelTests.PlayOut(cycle);
            }
            Assert.True(World.RunUntil(() => cycle.CurrentGameResult != Result.unknown, 30), "result " + cycle.CurrentGameResult);
            Assert.True(cycle.Grid.isAllCellPositionsUnlocked);
            // The tests after this one draw as a new start does, not on from the seed.
            UnityEngine.Random.InitState(Environment.TickCount);
        }

        [Fact]
        public void PlagueSpreadsBesideItsBlocksAfterEachMoveAndNotAfterAStepThatHitIt()
        {
            // A 6x6 board with plague blocks (bank id 4: they stay put and link with no colour) at (1,1) and (4,2), and the
            // plague generator cell (cell bank id 3) over the simple cell at (3,3), spreading the plague over the colours.
            var data = JSON.Parse(Board(6, (column, row) => column == 1 && row == 1 || column == 4 && row == 2 ? 4 : (column / 2 + row) % 3 + 1,
                ", {\"id\": 4, \"type\": \"colorBlock\", \"view\": \"plague\", \"lifeCount\": 1, \"linkBit\": 0, \"dynamic\": false, "
                + "\"damageBypass\": false, \"minBlockInBlockChain\": 3}", Moves, Score));
            data["cellBank"].Add(JSON.Parse("{\"id\": 3, \"type\": \"plagueGeneratorCell\", \"view\": \"simpleCell\", \"lifeCount\": 0, "
                + "\"lockBit\": 0, \"staticTriggerBlocks\": [], \"dynamicTriggerBlocks\": [4], \"plagueBlockStack\": [4]}"));
            data["cellPositions"][3 * 6 + 3]["cellStack"].Add(new JSONData(3));
            var cycle = LevelTests.StartLevel(boardData: data.ToString(), extras: c =>
            {
                var prefabs = new GameObject("plague prefabs");
                prefabs.SetActive(false);
                var plagueCell = World.Add<PlagueGeneratorCell>(prefabs, "plagueGeneratorCell");
                World.Set(plagueCell, "supportedBlocksViews", new List<string> { "redBlock", "blueBlock", "greenBlock" });
                var factory = World.Add<CellFactory>(null, "cellFactory plagueGeneratorCell");
                World.Set(factory, "_cellType", "plagueGeneratorCell");
                factory._cellViewFactoryController = UnityEngine.Object.FindObjectOfType<CellViewFactoryController>();
                factory._cellPrefab = plagueCell;
                UnityEngine.Object.FindObjectOfType<CellFactoryController>()._cellFactories.Add(factory);
            });
            Func<int> plague = () => cycle.Grid.currentSector.allCellPositionList.Count(cp => cp.cell.block != null && cp.cell.block.blockModel.Id == 4);
            Assert.Equal(2, plague());

            // Each move that leaves the plague unhurt covers one more colour block beside it.
            foreach (int expected in new[] { 3, 4 })
            {
                LevelTests.Play(LevelTests.NextMove(cycle));
                LevelTests.PlayOut(cycle);
                Assert.Equal(expected, plague());
            }

            // The gun hits a plague block: the move after that spreads nothing.
            var gun = Gun(cycle);
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");
            cycle.BoostController.activateBoost(gun);
            Tap(cycle.Grid.GlobalGetCellPositionForced(1, 1));
            Assert.True(World.RunUntil(() => Still(cycle), 30), "the board did not settle");
            int left = plague();
            Assert.True(left < 4, "plague " + left);
            LevelTests.Play(LevelTests.NextMove(cycle));
            LevelTests.PlayOut(cycle);
            Assert.Equal(left, plague());
        }

        [Fact]
        public void EachMatchBesideAFireflyJarTakesOneLifeAndMakesOneFireflyAndTheJarGoesAtItsLast()
        {
            // A red jar of three lives in the middle of the bottom row, the firefly it makes and their block factories;
            // moves enough for three matches beside it, the board's draw fixed.
            string blocks = ", {\"id\": 4, \"type\": \"fireflyJarBlock\", \"view\": \"fireflyJar\", \"lifeCount\": 3, \"linkBit\": 1, "
                + "\"dynamic\": false, \"damageBypass\": false, \"minBlockInBlockChain\": 3}, {\"id\": 5, \"type\": \"fireflyBlock\", "
                + "\"view\": \"fireflyBlockView\", \"lifeCount\": 1, \"linkBit\": 0, \"dynamic\": true, \"damageBypass\": false, \"minBlockInBlockChain\": 3}";
            var cycle = LevelTests.StartLevel(60, boardData: Board(5, (column, row) => row == 0 && column == 2 ? 4 : (column / 2 + row) % 3 + 1,
                blocks, Moves, Score), extras: c =>
            {
                UnityEngine.Random.InitState(1);
                BlockFactory<FireflyJarBlock>("fireflyJarBlock");
                BlockFactory<FireflyBlock>("fireflyBlock");
            });
            var jar = cycle.Grid.GlobalGetCellPositionForced(2, 0).cell.block;

            // The jar's life at each hit, each firefly it makes and that firefly's end (it is damaged at once), the jar's end.
            var seen = new List<string>();
            jar.damageEventHandler += b => seen.Add("life " + b.lifeCount);
            jar.destroyEventHandler += (b, silent) => seen.Add("jar gone");
            cycle.Grid.blockFactory.onCreateBlockEvent += block =>
            {
                if (!(block is FireflyBlock)) return;
                seen.Add("firefly");
                Action<Block, bool> gone = null;
                gone = (firefly, silent) =>
                {
                    firefly.destroyEventHandler -= gone;
                    seen.Add("firefly gone");
                };
                block.destroyEventHandler += gone;
            };
            for (int move = 0; move < 60 && !jar.Destroyed; move++)
            {
                LevelTests.Play(LevelTests.NextMove(cycle));
                LevelTests.PlayOut(cycle);
            }
            Assert.Equal(new[] { "life 2", "firefly", "firefly gone", "life 1", "firefly", "firefly gone", "jar gone" }, seen);
        }

        [Fact]
        public void AConveyorBeltCarriesTheBlocksOnItOneCellOnAfterEachMove()
        {
            // The bottom row is a belt from left to right, its last cell carried round to the first.
            string board = Board(8, (column, row) => (column / 2 + row) % 3 + 1, "", Moves, Score);
            board = board.Insert(board.Length - 1, ", \"conveyers\": [{\"conveyerName\": \"belt\", \"conveyerColor\": 0, \"conveyerNodes\": ["
                + string.Join(", ", Enumerable.Range(0, 8).Select(column => "{\"nodeRow\": 0, \"nodeCol\": " + column + "}")) + "]}]");
            var cycle = LevelTests.StartLevel(boardData: board, extras: c =>
                c.Grid.builderExtensions = new GridBuilderExtension[] { World.Add<ConveyerController>(null, "conveyers") });
            var belt = Enumerable.Range(0, 8).Select(column => cycle.Grid.GlobalGetCellPositionForced(column, 0)).ToList();

            // The belt's cells at the end of a move: once the belt has moved its last cell, each is on the next one with
            // the block it holds.
            List<Cell> carried = null;
            bool moved = false;
            cycle.FinishStepEvent += intervention => carried = belt.Select(cp => cp.cell).ToList();
            belt[0].CellChanged += (cp, old) => moved = true;
            for (int move = 0; move < 2; move++)
            {
                moved = false;
                LevelTests.Play(LevelTests.NextMove(cycle));
                Assert.True(World.RunUntil(() => moved, 10), "move " + move);
                Assert.Equal(carried, belt.Skip(1).Append(belt[0]).Select(cp => cp.cell));
                Assert.All(carried.Where(cell => cell.block != null), cell => Assert.Same(cell.cellPosition, cell.block.cellPosition));
                LevelTests.PlayOut(cycle);
            }
        }

        // The game's snapshot of the still board for its adaptive play, as its generator takes it, once the generator's own
        // search on its snapshots (another thread, sharing the simulation's work tables) is over.
        private static GameState Snapshot(PCInGameCycleController cycle)
        {
            var searching = typeof(Adaptivity).GetField("taskRunning", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.True(World.RunUntil(() => Still(cycle) && !(bool)searching.GetValue(null), 30), "the board did not settle");
            return new InGameGameStateFactory(cycle, () => 0f).CreateGameState();
        }

        [Fact]
        public void TheAdaptiveSimulationFillsACellFedByAWallFromOneDiagonalAndLosesNoBlock()
        {
            // Level 1's snapshot: its middle cell emptied, a wall in the cell that feeds it, colour blocks in its two diagonal
            // feeders.
            var state = Snapshot(LevelTests.StartLevel());
            int dir = GameState.gravityFallDirections[2, 2];
            state.blockType[2, 2] = GameState.NO_BLOCK;
            state.blockType[2 + GameState.gravityToFallDir[dir].y, 2 + GameState.gravityToFallDir[dir].x] = GameState.WALL_BLOCK;
            foreach (int side in new[] { dir * 2, dir * 2 + 1 })
                state.blockType[2 + GameState.gravityToDiagonalFallDir[side].y, 2 + GameState.gravityToDiagonalFallDir[side].x] = GameState.COLORED_MIN;
            Func<int> blocks = () => state.blockType.Cast<byte>().Count(type => type != GameState.NO_BLOCK);
            int before = blocks();

            // The fall fills the cell from one diagonal and keeps every block.
            state.Collapse();
            Assert.NotEqual(GameState.NO_BLOCK, state.blockType[2, 2]);
            Assert.Equal(before, blocks());
        }

        [Fact]
        public void InTheAdaptiveSimulationAHelperInAMatchHitsExactlyOneOfTheGoalsTargets()
        {
            // A board whose goal is two pearls (bank id 4); its snapshot in colours with no match but a red row of three at the
            // left of row 2 whose middle block is a helper, and the two pearls at the right end of rows 3 and 4.
            string pearl = ", {\"id\": 4, \"type\": \"pearlBlock\", \"view\": \"pearl\", \"lifeCount\": 1, \"linkBit\": 0, \"dynamic\": true, "
                + "\"damageBypass\": false, \"minBlockInBlockChain\": 3}";
            var state = Snapshot(LevelTests.StartLevel(boardData: Board(5, Stripes, pearl, Moves, "{\"id\": 1, \"type\": \"get some block\", "
                + "\"required\": true, \"udModifications\": [], \"targetBlock\": 4, \"targetBlocks\": [4], \"targetBlockCount\": 2}")));
            for (int row = 0; row < 5; row++)
                for (int column = 0; column < 5; column++)
                    state.blockType[row, column] = (byte)(row == 2 && column < 3 ? 1 : (column + 2 * row) % 3 + 1);
            state.blockDecorator[2, 1] = GameState.HELPER_DECORATOR;
            foreach (int row in new[] { 3, 4 })
            {
                state.blockType[row, 4] = GameState.PEARL;
                state.movesToAction[row, 4] = 1;
            }

            // The match goes, and its helper takes exactly one pearl.
            state.Blow();
            Assert.Equal(GameState.NO_BLOCK, state.blockType[2, 1]);
            Assert.Single(new[] { 3, 4 }, row => state.blockType[row, 4] == GameState.NO_BLOCK);
            Assert.Equal(0.5f, state.winConditionProgresses[0]);
        }

        [Fact]
        public void TheAdaptiveSimulationFillsACellThatFallsSidewaysFromAHoleAtTheBoardsEdge()
        {
            // A board's snapshot whose middle row falls sideways from the left edge (gravity 1: each cell is fed from the one
            // on its left): the edge cell of that row a hole, the cell beside it emptied, and the block below the hole, at the
            // edge too, its only diagonal feeder.
            var state = Snapshot(LevelTests.StartLevel(boardData: Board(5, Stripes, "", Moves, Score)));
            GameState.cellType[2, 0] = GameState.HOLE;
            state.blockType[2, 0] = GameState.NO_BLOCK;
            state.blockType[2, 1] = GameState.NO_BLOCK;
            GameState.gravityFallDirections[2, 0] = GameState.gravityFallDirections[2, 1] = GameState.gravityFallDirections[3, 0] = 1;
            Func<int> blocks = () => state.blockType.Cast<byte>().Count(type => type != GameState.NO_BLOCK);
            int before = blocks();

            // The look through the hole ends at the edge, and the cell takes the block from its diagonal.
            state.Collapse();
            Assert.NotEqual(GameState.NO_BLOCK, state.blockType[2, 1]);
            Assert.Equal(before, blocks());
        }

        [Fact]
        public void InTheAdaptiveSimulationAMulticolourHitBesideAMatchTakesTheColourWithFewestBlocksWhenTheFirstColourIsAbsent()
        {
            // A board's snapshot in colours 2 to 4 with no match but a row of three of colour 2 at the left of row 2 whose middle
            // block is a bomb, a multicolour block beside that bomb, and only two blocks of colour 6; no block of colour 1.
            var state = Snapshot(LevelTests.StartLevel(boardData: Board(5, Stripes, "", Moves, Score)));
            for (int row = 0; row < 5; row++)
                for (int column = 0; column < 5; column++)
                    state.blockType[row, column] = (byte)(row == 2 && column < 3 ? 2 : (column + 2 * row) % 3 + 2);
            state.blockDecorator[2, 1] = GameState.BOMB2_DECORATOR;
            state.blockType[3, 1] = GameState.MULTICOLOR_BLOCK;
            state.blockType[0, 4] = state.blockType[4, 4] = 6;

            // The bomb hits the multicolour block, which takes every block of colour 6.
            state.Blow();
            Assert.Equal(GameState.NO_BLOCK, state.blockType[3, 1]);
            Assert.DoesNotContain(state.blockType.Cast<byte>(), type => type == 6);
        }

        [Fact]
        public void InTheAdaptiveSimulationAVortexTurnsItsBlockIntoEachOfItsAllowedColoursAndNoOther()
        {
            // A board's snapshot with a vortex allowing colours 2 and 4 on each block: a block of colour 2 in the middle, the
            // others of colour 1, which the vortex does not allow.
            var state = Snapshot(LevelTests.StartLevel(boardData: Board(5, Stripes, "", Moves, Score)));
            var moving = typeof(GameState).GetMethod("ProcessMovingElements", BindingFlags.NonPublic | BindingFlags.Instance);
            var turned = new HashSet<byte>();
            for (int round = 0; round < 8; round++)
            {
                for (int row = 0; row < 5; row++)
                    for (int column = 0; column < 5; column++)
                    {
                        state.blockType[row, column] = (byte)(row == 2 && column == 2 ? 2 : 1);
                        state.blockDecorator[row, column] = 1 << (2 - GameState.COLORED_MIN + GameState.COLOR_BASE)
                            | 1 << (4 - GameState.COLORED_MIN + GameState.COLOR_BASE);
                    }

                // The moves' end turns the block of colour 2 into 4, and the others into 2 or 4, both coming up.
                moving.Invoke(state, null);
                Assert.Equal(4, state.blockType[2, 2]);
                for (int row = 0; row < 5; row++)
                    for (int column = 0; column < 5; column++)
                        if (row != 2 || column != 2)
                            turned.Add(state.blockType[row, column]);
            }
            Assert.Equal(new byte[] { 2, 4 }, turned.OrderBy(type => type));
        }

        [Fact]
        public void InTheAdaptiveSimulationACellIsATargetOfAColourGoalOnlyIfItHoldsABlockOfThatColourWithNoHelper()
        {
            // A board whose goal is a thousand reds (bank id 1); its snapshot in blues and greens.
            var state = Snapshot(LevelTests.StartLevel(boardData: Board(5, Stripes, "", Moves, Goal(1, 1000))));
            for (int row = 0; row < 5; row++)
                for (int column = 0; column < 5; column++)
                    state.blockType[row, column] = (byte)((column + row) % 2 + 2);
            Assert.False(state.HaveTargets());

            // A red is a target; a red helper or a red timed bomb is not.
            state.blockType[2, 2] = 1;
            Assert.True(state.HaveTargets());
            state.blockDecorator[2, 2] = GameState.HELPER_DECORATOR;
            Assert.False(state.HaveTargets());
            state.blockDecorator[2, 2] = GameState.BOMB_DECORATOR;
            Assert.False(state.HaveTargets());
        }

        // A snapshot of a board whose goal is the bank's block 4 (of the given view, on no cell), in colours with no match but
        // a red row of three at the left of row 2, its middle block with the given decorator.
        private static GameState RedRow(string view, int decorator)
        {
            string block = ", {\"id\": 4, \"type\": \"colorBlock\", \"view\": \"" + view + "\", \"lifeCount\": 1, \"linkBit\": 0, "
                + "\"dynamic\": false, \"damageBypass\": false, \"minBlockInBlockChain\": 3}";
            var state = Snapshot(LevelTests.StartLevel(boardData: Board(5, Stripes, block, Moves, Goal(4, 1))));
            for (int row = 0; row < 5; row++)
                for (int column = 0; column < 5; column++)
                    state.blockType[row, column] = (byte)(row == 2 && column < 3 ? 1 : (column + 2 * row) % 3 + 1);
            state.blockDecorator[2, 1] = decorator;
            return state;
        }

        [Fact]
        public void InTheAdaptiveSimulationAMarkedBlockInAMatchGoesAndCountsForTheMarkGoal()
        {
            // The goal is a black label; the middle red carries it.
            var state = RedRow("jb_blackLabel", 1 << GameState.MARK_DECORATOR_BASE);

            // The match takes the red and its label.
            state.Blow();
            Assert.Equal(GameState.NO_BLOCK, state.blockType[2, 1]);
            Assert.Equal(0, state.blockDecorator[2, 1]);
            Assert.Equal(1f, state.winConditionProgresses[0]);
        }

        [Fact]
        public void InTheAdaptiveSimulationAJellyOfTwoLivesOnABlockInAMatchTakesTheHitAndKeepsTheBlock()
        {
            // A jelly of two lives (the bank's block 4) over a block; the snapshot in colours 2 to 4 with no match but a red row
            // of three through the jelly's cell.
            string jelly = ", {\"id\": 4, \"type\": \"colorBlock\", \"view\": \"jellyBlockView\", \"lifeCount\": 2, \"linkBit\": 0, "
                + "\"dynamic\": false, \"damageBypass\": false, \"minBlockInBlockChain\": 3}";
            var data = JSON.Parse(Board(5, Stripes, jelly, Moves, Score));
            data["cellPositions"][2 * 5 + 2]["blockStack"].Add(new JSONData(4));
            var state = Snapshot(LevelTests.StartLevel(boardData: data.ToString()));
            int jellyCell = Enumerable.Range(0, 25).Single(cell => state.cellDecorator[cell / 5, cell % 5] != 0);
            int jellyRow = jellyCell / 5, jellyColumn = jellyCell % 5, first = Math.Min(Math.Max(jellyColumn - 1, 0), 2);
            for (int row = 0; row < 5; row++)
                for (int column = 0; column < 5; column++)
                    state.blockType[row, column] = (byte)(row == jellyRow && column >= first && column < first + 3 ? 1 : (column + 2 * row) % 3 + 2);

            // The match takes one life of the jelly, and the block under it stays.
            state.Blow();
            Assert.Equal(1, state.blockType[jellyRow, jellyColumn]);
            Assert.Equal(1 << GameState.JELLY_BASE, state.cellDecorator[jellyRow, jellyColumn]);
        }

        [Fact]
        public void InTheAdaptiveSimulationARedTimedBombInAMatchCountsForTheRedBombGoal()
        {
            // The goal is a red timed bomb; the middle red is one, five moves from going off.
            var state = RedRow("redTnt", GameState.BOMB_DECORATOR);
            state.movesToAction[2, 1] = 5;

            // The match takes it and counts it.
            state.Blow();
            Assert.Equal(GameState.NO_BLOCK, state.blockType[2, 1]);
            Assert.Equal(1f, state.winConditionProgresses[0]);
        }

        [Fact]
        public void TheAdaptiveSimulationsSnapshotTurnsBoxesOfOneAndFiveLivesIntoBoxBlocksOfThoseLevels()
        {
            // Boxes of one and five lives (bank ids 4 and 5) at (1,1) and (3,3).
            string boxes = ", {\"id\": 4, \"type\": \"colorBlock\", \"view\": \"jb_box1\", \"lifeCount\": 1, \"linkBit\": 0, \"dynamic\": false, "
                + "\"damageBypass\": false, \"minBlockInBlockChain\": 3}, {\"id\": 5, \"type\": \"colorBlock\", \"view\": \"jb_box5\", "
                + "\"lifeCount\": 5, \"linkBit\": 0, \"dynamic\": false, \"damageBypass\": false, \"minBlockInBlockChain\": 3}";
            var state = Snapshot(LevelTests.StartLevel(boardData: Board(5, (column, row) => column == 1 && row == 1 ? 4 : column == 3 && row == 3 ? 5
                : (column / 2 + row) % 3 + 1, boxes, Moves, Score)));
            Assert.Equal(GameState.BOX1_BLOCK, state.blockType[1, 1]);
            Assert.Equal(GameState.BOX5_BLOCK, state.blockType[3, 3]);
            Assert.Equal(0, state.blockDecorator[1, 1] | state.blockDecorator[3, 3]);
        }

        [Fact]
        public void ABlockSwappedIntoAnEmptyCellIsPlayedOutAndTheBoardTakesMovesAgain()
        {
            // The top left cell is empty and has no generator: nothing falls into it.
            var data = JSON.Parse(Board(5, (column, row) => (column / 2 + row) % 3 + 1, "", Moves, Score));
            data["cellPositions"][4 * 5]["cellStack"] = JSON.Parse("[1]");
            data["cellPositions"][4 * 5]["blockStack"] = new JSONArray();
            var cycle = LevelTests.StartLevel(boardData: data.ToString());
            var empty = cycle.Grid.GlobalGetCellPositionForced(0, 4);
            Assert.True(World.RunUntil(() => LevelTests.Calm(cycle), 30), "the board did not settle");
            Assert.Null(empty.cell.block);

            // The block beside it is swapped into it, as the input allows: the swap plays out and input is free again.
            LevelTests.Play(new ShuffleDescription(cycle.Grid.GlobalGetCellPositionForced(1, 4), empty, null));
            Assert.True(World.RunUntil(() => LevelTests.Calm(cycle) && !cycle.GridInputController.LockControl, 20), "input stays locked");
        }
    }
}
