/*
 * Drives a computer player that asks an Adaptivity instance for its best move and plays that move
 * as a swap of two cells. A request can start from the base class's StartStep handler, from
 * NothingHappened or from any game state change, but it only goes out while the game is resumed
 * and no earlier request is pending. The answer arrives through the BestPlayerMoveComputed event,
 * which is subscribed for each request and removed as soon as it fires. A move is dropped if
 * either cell is missing, if a lock or a collapsing block lies near either cell, or if
 * internalLockControl is set; otherwise it is played once generalLockControl clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.scripts.inGame.AdaptiveGameplay;
using Assets.scripts.inGame.boosts;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.shuffle;
using UnityEngine;

namespace Assets.Scripts.inGame.PlayerGridInputController {
    public class AdaptivityBotPlayerGridInputController : BotPlayerGridInputController {

        /// <summary>
        /// Manhattan distance bound for SomethingLockedNear: a radius of 3 covers 25 cells around
        /// the centre cell, the centre included.
        /// </summary>
        private const int NEARBY_LOCK_RADIUS = 3;

        private Adaptivity adaptivity;

        /// <summary>
        /// True from the moment a request is sent until its result arrives, so repeated triggers
        /// don't send duplicate requests or add the handler twice.
        /// </summary>
        private bool isComputing;

        public override void init(InGameGrid grid, BoostSwitcher boostController) {
            base.init(grid, boostController);

            adaptivity = new Adaptivity(inGameCycleController, false);

            inGameCycleController.NothingHappened += OnNothingHappens;
            inGameCycleController.CurrentInGameStateChangeEventHandler += OnInGameStateChanged;
        }

        private void OnInGameStateChanged(AbstractInGameCycleController.InGameState arg1, AbstractInGameCycleController.InGameState arg2) {
            ComputeShuffle();
        }

        private void OnNothingHappens() {
            ComputeShuffle();
        }

        public override void deinit() {
            if (inGameCycleController != null) {
                inGameCycleController.NothingHappened -= OnNothingHappens;
                inGameCycleController.CurrentInGameStateChangeEventHandler -= OnInGameStateChanged;
            }
            adaptivity.BestPlayerMoveComputed -= OnBestPlayerMoveComputed;
            adaptivity = null;
            base.deinit();
        }

        protected override void ComputeShuffle() {
            if (inGameCycleController == null) {
                return;
            }

            if (inGameCycleController.CurrentInGameState != AbstractInGameCycleController.InGameState.resumed) {
                return;
            }

            if (isComputing) {
                return;
            }

            isComputing = true;
            adaptivity.BestPlayerMoveComputed += OnBestPlayerMoveComputed;
            adaptivity.ComputeBestPlayerMove(RandomStepChance);
        }
        
        /////////////////////////////////////////////////////////////////
        /// adaptivity
        private void OnBestPlayerMoveComputed(Adaptivity sender, Move move) {
            // Cleared before any of the early returns below, so an empty or dropped result still
            // lets the next trigger start a new request.
            isComputing = false;

            adaptivity.BestPlayerMoveComputed -= OnBestPlayerMoveComputed;

            if (move == null) {
                DebugConsole.Log("No moves possible", LogType.Warning, false);
                return;
            }

            if (inGameCycleController == null) {
                return;
            }

            CellPosition s = inGameCycleController.Grid[move.c1, move.r1];
            if (s == null) {
                return;
            }

            CellPosition t = inGameCycleController.Grid[move.c2, move.r2];
            if (t == null) {
                return;
            }

            if (SomethingLockedNear(s) || SomethingLockedNear(t) || internalLockControl) {
                return;
            }

            ShuffleDescription d = new ShuffleDescription(s, t, new HashSet<CellPosition>(), false);

            StartCoroutine(WaitAndShuffle(d) );

            // In timed levels the bot asks for its next move at once instead of waiting for a
            // trigger, even though the move just queued may still be waiting on
            // generalLockControl.
            if (inGameCycleController.CurrentLvl.InGame.IsTimed) {
                ComputeShuffle();
            }
        }

        private bool SomethingLockedNear(CellPosition fCellPos) {
            int row = fCellPos.currentSectorLocalRow, col = fCellPos.currentSectorLocalCol;
            for (int cj = col - NEARBY_LOCK_RADIUS; cj <= col + NEARBY_LOCK_RADIUS; cj++) {
                for (int ri = row - NEARBY_LOCK_RADIUS; ri <= row + NEARBY_LOCK_RADIUS; ri++) {
                    // The loops walk a 7 by 7 square, and this check cuts its corners: offset (2,
                    // 2) has distance 4 and is skipped, while (3, 0) is checked.
                    int dist = Math.Abs(col - cj) + Math.Abs(row - ri);
                    if (dist > NEARBY_LOCK_RADIUS) {
                        continue;
                    }
                    CellPosition p = grid.GetCellPositionForced(cj, ri);
                    if (p != null && p.IsLock) {
                        return true;
                    }

                    if (p != null && p.cell != null && p.cell.block != null && p.cell.block.isCollapsing) {
                        return true;
                    }
                }
            }
            return false;
        }

        private IEnumerator WaitAndShuffle(ShuffleDescription shuffle) {
            // Polls once per frame until generalLockControl turns false, then plays the swap.
            while (generalLockControl) {
                yield return null;
            }
            DoShuffle(shuffle);
        }
    }
}
