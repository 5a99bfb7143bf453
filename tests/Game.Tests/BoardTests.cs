using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
