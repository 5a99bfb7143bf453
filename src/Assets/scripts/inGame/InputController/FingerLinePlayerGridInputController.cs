/*
 * Turns finger touches on grid cells into a chain of blocks and sends that chain to a damaging
 * controller when the finger lifts. OnGridSectorChanged subscribes the three touch handlers to the
 * current sector's cells. Touch-down opens a chain through openBlockChain, touch-enter extends or
 * rolls it back through addBlockInChain, and touch-up calls closeBlockChain, which either fires
 * Damage and drops the controller or resets it. The controller is created lazily and exposed to
 * listeners, such as the camera effect, through openBlockChainEventHandler. While highlight is on,
 * unlocked cells that cannot join the chain are blacked out and remembered so they can be restored
 * later.
 */
using System;
using Assets.scripts.inGame.boosts;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.blockChain;
using System.Linq;
using InGame;

namespace Assets.Scripts.inGame.InputController
{
    public class FingerLinePlayerGridInputController : PlayerGridInputController
    {
        /// <summary>
        /// Holds the chain being built. It is null after a successful close until the next
        /// touch-down creates a new one, and it is kept, only reset, after a failed close.
        /// </summary>
        public CellPositionDamagingController CellPosDmgController { get; private set; }
        /// <summary>
        /// Raised only when a new controller is created, so subscribers can attach to its events
        /// before the first cell is added.
        /// </summary>
        public event Action openBlockChainEventHandler;

        /// <summary>
        /// Indexed by chain length minus one and clamped to the last element. Element 0 also plays
        /// on open and when a close is refused, so the array needs at least one entry.
        /// </summary>
        public AudioSource[] addBlockInChainSounds;
        public AudioSource failureChainClosingSound;

        /// <summary>
        /// Copied into each new controller's AdditionalDelayAfterDamage.
        /// </summary>
        public float cellposDmgControllerDamageIterT = 0.1f;
        public CellPositionDamagingControllerFactory cellPosDmgControllerFactory;
        /// <summary>
        /// Rebuilt on every help update from the last block's connected component plus the chain
        /// itself.
        /// </summary>
        private HashSet<CellPosition> availableCellPositions = new HashSet<CellPosition>();
        /// <summary>
        /// The cells that are currently blacked out, kept so hideBlockChainHelp restores exactly
        /// those cells.
        /// </summary>
        private HashSet<CellPosition> notAvailableCellPositions = new HashSet<CellPosition>();

        private GridConnectedComponentFinder ccFinder;

        private bool _highlight = false;
        public bool highlight
        {
            get
            {
                return _highlight;
            }

            set
            {
                if (value == _highlight)
                {
                    return;
                }

                // This must run before _highlight is cleared, because hideBlockChainHelp does
                // nothing once _highlight is false.
                if (value == false)
                {
                    hideBlockChainHelp();
                }

                _highlight = value;

                if (CellPosDmgController != null)
                {
                    (CellPosDmgController as MainCellPositionDamagingController).highlight = value;
                }
            }
        }

        /// <summary>
        /// Un-blacks every remembered cell and empties both sets. It is a no-op while highlighting
        /// is off, since nothing was blacked out.
        /// </summary>
        private void hideBlockChainHelp()
        {
            if (_highlight == false)
            {
                return;
            }

            notAvailableCellPositions.ToList().ForEach((cellPos) => { 
                cellPos.Blackout(false); 
            });

            availableCellPositions.Clear();
            notAvailableCellPositions.Clear();
        }

        /// <summary>
        /// Recomputes which unlocked cells stay lit, based on the chain's last cell. It needs
        /// ccFinder, so init must have run first.
        /// </summary>
        private void updateBlockChainHelp()
        {
            if (this.grid == null || this.grid.currentSector == null)
            {
                return;
            }
            if (_highlight == false)
            {
                return;
            }

            CellPosition lastCellPos = CellPosDmgController.LastCellPosition;
            // If the last cell has no block, there is no component to show, so all blackout is
            // cleared instead.
            if (lastCellPos == null || lastCellPos.cell == null || lastCellPos.cell.block == null)
            {
                hideBlockChainHelp();
                return;
            }

            availableCellPositions.Clear();
            notAvailableCellPositions.Clear();
            CellPosConnectedComponent cellPosCC = ccFinder.GetBlockConnectedComponent(lastCellPos.currentSectorLocalCol, lastCellPos.currentSectorLocalRow, null, null);

            if (cellPosCC.length > 0)
            {
                for (int i = 0; i < cellPosCC.length; ++i)
                {
                    availableCellPositions.Add(cellPosCC.cellPositions[i]);
                }
            }
            foreach (CellPosition chainCP in CellPosDmgController.GetAllCellPositions())
            {
                availableCellPositions.Add(chainCP);
            }

            // Example: chain A,B and a component of {B,C} over unlocked cells {A,B,C,D}. D is
            // blacked out and recorded, while A, B and C get Blackout(false).
            for (int i = this.grid.currentSector.unlockedCellPositionList.Count - 1; i >= 0; --i)
            {
                CellPosition cellPos = this.grid.currentSector.unlockedCellPositionList[i];
                bool isAvailable = availableCellPositions.Contains(cellPos);

                cellPos.Blackout(!isAvailable);
                if (!isAvailable)
                {
                    notAvailableCellPositions.Add(cellPos);
                }
            }
        }

        /// <summary>
        /// Creates the controller with Match3 damage if none exists, then adds the first cell only
        /// if no chain is open and the cell is not locked. Returns true only when the cell was
        /// accepted.
        /// </summary>
        public bool openBlockChain(CellPosition cellPos)
        {
            if (CellPosDmgController == null)
            {
                CellPosDmgController = cellPosDmgControllerFactory.CreateCellPositionDamagingController(DamageType.Match3, 0);
                CellPosDmgController.AdditionalDelayAfterDamage = cellposDmgControllerDamageIterT;
                CellPosDmgController.BonusForLength = true;
                (CellPosDmgController as MainCellPositionDamagingController).highlight = _highlight;

                if (openBlockChainEventHandler != null)
                    openBlockChainEventHandler();
            }

            // The condition rejects a second touch-down while the chain still holds cells, because
            // isBlockChainOpen would then be true.
            if (openBlockChainCondition(cellPos))
            {
                if (CellPosDmgController.AddCellPos(cellPos))
                {
                    addBlockInChainSounds[0].Play();

                    updateBlockChainHelp();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Extends the chain by one neighbouring linkable cell, or rolls it back when the finger
        /// returns to a cell already in the chain.
        /// </summary>
        public bool addBlockInChain(CellPosition cellPos)
        {
            if (CellPosDmgController == null)
            {
                return false;
            }

            // Example: with chain A,B,C,D, entering B removes D and then C. If a removal is
            // refused, the method returns false and leaves the chain only partly rolled back.
            if (CellPosDmgController.CellPositions.Contains(cellPos) == true)
            {
                while (CellPosDmgController.LastCellPosition != cellPos) // возвращаемся назад
                {
                    if (removeBlockFromBlockChain(CellPosDmgController.LastCellPosition) == false)
                    {
                        return false;
                    }
                }
                updateBlockChainHelp();
                return true;
            }

            if (addBlockInChainCondition(cellPos))
            {
                // Captured before AddCellPos so the bridge direction is measured from the previous
                // last cell.
                CellPosition previousCP = CellPosDmgController.LastCellPosition;
                if (CellPosDmgController.AddCellPos(cellPos))
                {
                    if (cellPos != null && cellPos.cell != null && cellPos.cell.block != null)
                    {
                        // Example: previous cell at col 2, row 3 and new cell at col 3, row 3 give
                        // dCol 1 and dRow 0 for drawBridge.
                        int dCol = cellPos.currentSectorLocalCol - previousCP.currentSectorLocalCol;
                        int dRow = cellPos.currentSectorLocalRow - previousCP.currentSectorLocalRow;

                        cellPos.cell.block.drawBridge(dCol, dRow);
                    }

                    // Example: with 5 sounds, a chain of length 3 plays index 2 and a chain of
                    // length 7 plays index 4.
                    addBlockInChainSounds[CellPosDmgController.Count - 1 < addBlockInChainSounds.Length ? CellPosDmgController.Count - 1 : addBlockInChainSounds.Length - 1].Play();

                    updateBlockChainHelp();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hides the help and removes every bridge before deciding. If the chain qualifies and
        /// Damage reports true, the controller is dropped so the next touch-down creates a new one
        /// and raises the open event again. Otherwise the chain is reset.
        /// </summary>
        public bool closeBlockChain()
        {
            if (CellPosDmgController == null)
            {
                return false;
            }

            hideBlockChainHelp();

            var cellWithBlocks = CellPosDmgController.CellPositions.Where(cellPos => cellPos != null && cellPos.cell != null && cellPos.cell.block != null).Select(cellPos => cellPos.cell.block);
            cellWithBlocks.ToList().ForEach(b => b.removeBridge());

            // Short-circuit evaluation means Damage is only called when the length requirement
            // passes.
            if (closeBlockChainCondition() && CellPosDmgController.Damage() == true)
            {
                CellPosDmgController = null;
                return true;
            }

            resetBlockChain();

            return false;
        }

        /// <summary>
        /// Discards the chain without damaging anything. The controller object itself is kept and
        /// only Reset.
        /// </summary>
        public void resetBlockChain()
        {
            if (CellPosDmgController == null) return;
            var cellWithBlocks = CellPosDmgController.CellPositions.Where(cellPos => cellPos != null
                                                                                     && cellPos.cell != null
                                                                                     && cellPos.cell.block != null)
                                                                                     .Select(cellPos => cellPos.cell.block);
            cellWithBlocks.ToList().ForEach(b => b.removeBridge());

            hideBlockChainHelp();
            CellPosDmgController.Reset();
        }

        /// <summary>
        /// An existing but empty controller does not count as open.
        /// </summary>
        public bool isBlockChainOpen
        {
            get
            {
                return CellPosDmgController != null && CellPosDmgController.CellPositions.Count > 0;
            }
        }

        public override void init(InGameGrid grid, BoostSwitcher boostController)
        {
            base.init(grid, boostController);
            ccFinder = new GridConnectedComponentFinder(grid);
        }

        /// <summary>
        /// Unsubscribes from every position in the grid, not just the current sector. In C#,
        /// removing a handler that was never added does nothing.
        /// </summary>
        public override void deinit()
        {
            List<CellPosition> CellPosList = base.grid.globalCellPositionList;
            for (var i = CellPosList.Count - 1; i >= 0; --i)
            {
                CellPosition cellPos = CellPosList[i];

                cellPos.onTouchDownEvent -= OnTouchDown;
                cellPos.onTouchUpEvent -= OnTouchUp;
                cellPos.onTouchEnterEvent -= OnTouchEnter;
            }

            base.deinit();
        }

        protected override void onChangeLockControl()
        {
            base.onChangeLockControl();

            // Locking the controls while a chain is open throws the chain away without dealing
            // damage.
            if (generalLockControl && isBlockChainOpen)
            {
                resetBlockChain();
            }
        }

        protected override void OnGridSectorChanged()
        {
            // Every position is unsubscribed first so handlers neither stack up nor stay attached
            // to the previous sector's cells. Only the current sector's cells are subscribed
            // afterwards.
            List<CellPosition> CellPosList = base.grid.globalCellPositionList;
            for (var i = CellPosList.Count - 1; i >= 0; --i)
            {
                CellPosition cellPos = CellPosList[i];

                cellPos.onTouchDownEvent -= OnTouchDown;
                cellPos.onTouchUpEvent -= OnTouchUp;
                cellPos.onTouchEnterEvent -= OnTouchEnter;
            }
            
            CellPosList = base.grid.currentSector.allCellPositionList;
            for (var i = CellPosList.Count - 1; i >= 0; --i)
            {
                CellPosition cellPos = CellPosList[i];

                cellPos.onTouchDownEvent += OnTouchDown;
                cellPos.onTouchUpEvent += OnTouchUp;
                cellPos.onTouchEnterEvent += OnTouchEnter;
            }
        }

        private void OnTouchDown(CellPosition cellPos)
        {
            if (generalLockControl == true) return;
            openBlockChain(cellPos);
        }

        private void OnTouchUp(CellPosition cellPos)
        {
            if (generalLockControl == true) return;
            // Any touch-up closes the chain, whichever cell it comes from.
            closeBlockChain();
        }

        private void OnTouchEnter(CellPosition cellPos)
        {
            if (generalLockControl == true) return;
            if (isBlockChainOpen == false) return;
            addBlockInChain(cellPos);
        }

        private bool openBlockChainCondition(CellPosition cellPos)
        {
            return cellPos != null
                   && cellPos.cell != null
                   && cellPos.cell.block != null
                   && isBlockChainOpen == false
                   && isLock(cellPos) == false;
        }

        private bool addBlockInChainCondition(CellPosition cellPos)
        {
            // The isBlockChainOpen check comes before LastCellPosition is dereferenced. The new
            // cell must link by block type, be a grid neighbour, link at position level, and not
            // be locked.
            return cellPos != null 
                   && cellPos.cell != null 
                   && cellPos.cell.block != null 
                   && isBlockChainOpen
                   && CellPosDmgController.LastCellPosition.cell.block.willLink(cellPos.cell.block)
                   && grid.isNaighborCellPositions(cellPos, CellPosDmgController.LastCellPosition)
                   && CellPosDmgController.LastCellPosition.WillLink(cellPos) 
                   && isLock(cellPos) == false;
        }

        /// <summary>
        /// Refuses the close when any chained block needs a longer chain. Example: a chain of 3
        /// that contains a block with minBlockInBlockChain 4 plays sound 0 and returns false, and
        /// closeBlockChain then resets the chain.
        /// </summary>
        private bool closeBlockChainCondition()
        {
            if(!isBlockChainOpen) return false;

            int needToAddBlocksCount = CellPosDmgController.CellPositions.Where(
                cellPos => cellPos != null && cellPos.cell != null && cellPos.cell.block != null && cellPos.cell.block.minBlockInBlockChain > CellPosDmgController.Count).Count();
            if (needToAddBlocksCount > 0)
            {
                addBlockInChainSounds[0].Play();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes one cell from the chain and its block's bridge. Returns false if the condition
        /// or the controller refuses the removal.
        /// </summary>
        private bool removeBlockFromBlockChain(CellPosition cellPos)
        {
            if (removeBlockFromBlockChainCondition(cellPos))
            {
                if (CellPosDmgController.RemoveCellPos(cellPos))
                {
                    if (cellPos != null && cellPos.cell != null && cellPos.cell.block != null)
                    {
                        cellPos.cell.block.removeBridge();
                    }
                    return true;
                }
            }        
            return false;
        }

        private bool removeBlockFromBlockChainCondition(CellPosition cellPos)
        {
            return cellPos != null && cellPos.cell != null && cellPos.cell.block != null && isBlockChainOpen;
        }
    }
}
