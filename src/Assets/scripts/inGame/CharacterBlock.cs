/*
 * Moves a character block step by step through a tunnel of grid cells. ActivateCharacter resolves
 * the grid and tunnel controller, locks the start cell and starts the appear animation on the
 * view. When the view reports the appearance, the block watches its orthogonal tunnel neighbours
 * and moves into one as soon as it is empty and the tunnel controller allows the step. A move
 * unsubscribes, locks the target and raises CharacterReadyToMove for the view to animate. The view
 * then calls OnMoveCompleted, which transfers the block, unlocks the target and subscribes again
 * from the new cell, so one move can start the next.
 */
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.scripts.inGame
{


    public class CharacterBlock : Block
    {

        /// <summary>
        /// Both are set only in ActivateCharacter, so every method that uses them needs the block
        /// to have been activated first.
        /// </summary>
        protected InGameGrid grid;
        protected TunnelController tunnelController;

        protected CellPosition currentCellPos;
        protected CellPosition currentTargetCellPos;

        /// <summary>
        /// Positions whose CellChanged, lock or cell BlockChanged events this block may be
        /// subscribed to. UnSubscribeFromNearbyCells walks and clears it. It stays null until
        /// ActivateCharacter runs, which destroySelf checks.
        /// </summary>
        protected List<CellPosition> neighbours;

        #region event declaration
        public event Action<CharacterBlock, CellPosition> CharacterAppeared;
        public event Action<CharacterBlock, CellPosition> CharacterReadyToMove;
        #endregion event declaration

        #region accessors
        public CellPosition CurrentCellPosition
        {
            get
            {
                return currentCellPos;
            }
        }

        /// <summary>
        /// Resolved from the scene provider on every access, not cached.
        /// </summary>
        public BaseInGameCycleController ingameCycleController
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
            }
        }
        #endregion accessors

        #region public methods
        public override void setBlockModel(BlockModel blockModel)
        {
            base.setBlockModel(blockModel);
        }

        /// <summary>
        /// The grid, the tunnel controller and the neighbour list are set before MakeAppearance,
        /// because the appearance ends in SubscribeToNearbyCells, which uses all three.
        /// </summary>
        public void ActivateCharacter(CellPosition startCellPos)
        {
            grid = SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
            tunnelController = ingameCycleController.ActualTunnelController;

            neighbours = new List<CellPosition>();

            currentCellPos = startCellPos;
            MakeAppearance();
        }

        public void DisableCharacter()
        {
            UnSubscribeFromNearbyCells();
            // With both positions null, a move completion that arrives later stops at the first
            // guard in OnMoveCompleted.
            currentCellPos = null;
            currentTargetCellPos = null;
        }

        /// <summary>
        /// The event is raised before the cell is unlocked and the neighbours are examined, so the
        /// tunnel controller has already put this block into the start cell. Subscribing may start
        /// a move immediately.
        /// </summary>
        public void OnCharacterAppeared()
        {

            if (CharacterAppeared != null)
            {
                CharacterAppeared(this, currentCellPos);
            }
            currentCellPos.IsLock = false;
            SubscribeToNearbyCells();
        }

        public void OnMoveCompleted(CellPosition newCurrentCellPos)
        {
            if (currentCellPos == null && currentTargetCellPos == null)
            {
                return;
            }

            // A null position means the view refused the move. The reserved target is released and
            // the neighbours are watched again from the unchanged current cell.
            if (newCurrentCellPos == null)
            {
                currentTargetCellPos.IsLock = false;
                currentTargetCellPos = null;
                SubscribeToNearbyCells();
                return;
            }

            // A mismatch is only logged; the move is still applied to newCurrentCellPos.
            if (newCurrentCellPos != currentTargetCellPos)
            {
                Debug.LogErrorFormat("newCurrentCellPos != currentTargetCellPos, something is very wrong");
            }

            PostMoveActions(newCurrentCellPos);

        }
        #endregion public methods

        #region protected methods
        /// <summary>
        /// For each orthogonal neighbour inside the tunnel, an empty cell triggers a move attempt
        /// at once. On success it returns, since MoveToAnotherCell has already unsubscribed
        /// everything. Otherwise the block watches the cell for its block leaving and the position
        /// for its cell being replaced. A position without a cell gets only the CellChanged
        /// handler.
        /// </summary>
        protected void SubscribeToNearbyCells()
        {
            if (currentCellPos == null)
            {
                Debug.LogErrorFormat("currentCellPos of characterBlock is not set");
                return;
            }

            int myNeighborsCount;
            // The loop is bounded by myNeighborsCount, not by the length of the returned array.
            var globalNeighbours = grid.GetOrthogonalNeighbourCellPositionsForced(currentCellPos, out myNeighborsCount);

            for (int i = 0; i < myNeighborsCount; i++)
            {
                if (globalNeighbours[i] == null || globalNeighbours[i] == currentCellPos)
                {
                    continue;
                }
                if (!tunnelController.CheckTunnelForCellPosition(globalNeighbours[i]))
                {
                    continue;
                }

                if (globalNeighbours[i].cell != null)
                {

                    if (globalNeighbours[i].cell.block == null)
                    {
                        if (TryMoveToAnotherCell(globalNeighbours[i]))
                        {
                            return;
                        }
                    }

                    // A neighbour whose move attempt was refused is still watched, so a later
                    // change to it can retry the move.
                    globalNeighbours[i].cell.BlockChanged += OnNeighbourBlockChanged;
                }
                globalNeighbours[i].CellChanged += OnCellChanged;
                neighbours.Add(globalNeighbours[i]);
            }
        }

        protected void UnSubscribeFromNearbyCells()
        {
            for (int i = 0; i < neighbours.Count; i++)
            {
                if (neighbours[i] != null)
                {
                    neighbours[i].CellChanged -= OnCellChanged;
                    // Also removes the lock handlers that TryMoveToAnotherCell adds to locked
                    // targets.
                    neighbours[i].lockChangeEvent -= OnNeighbourLockChange;
                    if (neighbours[i].cell != null)
                    {
                        neighbours[i].cell.BlockChanged -= OnNeighbourBlockChanged;
                    }
                }
            }
            neighbours.Clear();
        }

        /// <summary>
        /// When a watched position swaps its cell, the BlockChanged handler moves from the old cell
        /// to the new one. A position no longer in neighbours drops this handler instead.
        /// </summary>
        protected void OnCellChanged(CellPosition cp, Cell prevCell)
        {
            if (prevCell != null)
            {
                prevCell.BlockChanged -= OnNeighbourBlockChanged;
            }

            if (cp == null)
            {
                return;
            }

            if (!neighbours.Contains(cp))
            {
                cp.CellChanged -= OnCellChanged;
                return;
            }

            if (cp.cell != null)
            {
                cp.cell.BlockChanged += OnNeighbourBlockChanged;
            }
        }

        /// <summary>
        /// Only a change that leaves the cell empty matters. The cell is mapped back to its watched
        /// position before a move is attempted.
        /// </summary>
        protected void OnNeighbourBlockChanged(Cell cell, Block prevBlock)
        {
            if (cell.block != null)
            {
                return;
            }

            CellPosition targetCellPos = GetNeighbourCellPositionForCell(cell);
            if (targetCellPos == null)
            {
                Debug.LogError("changed cell is not in neighboors");
                return;
            }

            TryMoveToAnotherCell(targetCellPos);

        }

        /// <summary>
        /// One-shot: the handler removes itself before retrying, and TryMoveToAnotherCell re-adds
        /// it if the cell is still locked.
        /// </summary>
        protected void OnNeighbourLockChange(CellPosition cp)
        {
            cp.lockChangeEvent -= OnNeighbourLockChange;
            TryMoveToAnotherCell(cp);
        }

        /// <summary>
        /// Returns true only when a move has started. The tunnel rule is checked first; a locked
        /// but allowed target defers the attempt through lockChangeEvent.
        /// </summary>
        protected bool TryMoveToAnotherCell(CellPosition targetCellPos)
        {
            bool canMove = tunnelController.CanCharacterMove(currentCellPos, targetCellPos);
            if (!canMove)
            {
                return false;
            }


            if (targetCellPos.IsLock)
            {
                targetCellPos.lockChangeEvent += OnNeighbourLockChange;
                return false;
            }

            MoveToAnotherCell(targetCellPos);
            return true;

        }

        protected void MoveToAnotherCell(CellPosition targetCellPos)
        {
            // Unsubscribing before the target is locked means no neighbour event during the
            // animation can start a second move. The lock keeps other movers out until
            // PostMoveActions releases it.
            UnSubscribeFromNearbyCells();

            currentTargetCellPos = targetCellPos;
            currentTargetCellPos.IsLock = true;
            if (CharacterReadyToMove != null)
            {
                CharacterReadyToMove(this, targetCellPos);
            }
            else
            {
                Debug.LogError("No one is subscribed to CharacterReadyToMove, there should be atleast characterBlockView");
            }
        }

        protected void MakeAppearance()
        {
            // The start cell stays locked while the appear animation runs; OnCharacterAppeared
            // releases it. The cast requires the view to be a CharacterBlockView.
            currentCellPos.IsLock = true;
            ((CharacterBlockView)view).StartAppAnim(currentCellPos);
        }

        /// <summary>
        /// Matches by cell instance and returns null when no watched position holds that cell.
        /// </summary>
        protected CellPosition GetNeighbourCellPositionForCell(Cell cell)
        {
            for (int i = 0; i < neighbours.Count; i++)
            {
                if (neighbours[i].cell == cell)
                {
                    return neighbours[i];
                }
            }
            return null;
        }

        protected void PostMoveActions(CellPosition newCurrentCellPos)
        {
            // Both checks only log; the transfer below runs regardless.
            if (currentCellPos.cell.block != this)
            {
                Debug.LogErrorFormat("Current cell c: {0} ({1}) r: {2} ({3}) doesnt contain this character",
                    currentCellPos.currentSectorLocalCol, currentCellPos.globalCol,
                    currentCellPos.currentSectorLocalRow, currentCellPos.globalRow);
            }

            if (newCurrentCellPos.cell.block != null)
            {
                Debug.LogErrorFormat("Target cell c: {0} ({1}) r: {2} ({3}) is not empty",
                    newCurrentCellPos.currentSectorLocalCol, newCurrentCellPos.globalCol,
                    newCurrentCellPos.currentSectorLocalRow, newCurrentCellPos.globalRow);
            }

            // The value returned by clearing the old cell's block is passed straight into the
            // target cell's SetBlock.
            newCurrentCellPos.cell.SetBlock(currentCellPos.cell.SetBlock(null));

            currentTargetCellPos.IsLock = false;
            currentCellPos = newCurrentCellPos;

            // Tunnel listeners are notified before the new neighbours are examined, so they see
            // the new position before any follow-up move.
            tunnelController.OnCharacterMove(this);

            SubscribeToNearbyCells();
        }

        public override void destroySelf(bool isSilent = false)
        {
            // neighbours is null when the block was never activated, so there is nothing to
            // unsubscribe.
            if (neighbours != null)
            {
                UnSubscribeFromNearbyCells();
            }
            base.destroySelf(isSilent);
        }
        #endregion protected methods


    }
}
