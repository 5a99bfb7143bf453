/*
 * Shows a hiding block. It picks a sprite for its main element from the blocks it decorates and
 * refreshes whenever neighbouring cells change. SetViews drops all event handlers, subscribes to
 * the eight surrounding cell positions, their cells and blocks, and its own cell, and then
 * redraws. SetViews runs once the grid build is complete, from Start or from a later OnEnable. A
 * change at a neighbour redraws on the next frame. A change of this block's own cell drops the
 * neighbour subscriptions and subscribes again on the next frame, around the new position.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.gridElement.cells.view;
using System.Collections;
using Assets.Modules.utils;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
    public class PlagueBlockView : BlockView
    {
        [SerializeField]
        [Header("Main Element sprite")]
        protected SpriteRenderer mainElementRenderer;

        [SerializeField]
        [Header("Sprite by Decorated Block View map")]
        protected List<viewSpritesPair> spriteViewMap;

        [Header("FX ink animation")]
        [SerializeField] protected GameObject fxInkAnimation;

        /// <summary>
        /// The subscribed neighbour positions are recorded so that UnsubscribeFromNearPos can
        /// remove exactly those handlers.
        /// </summary>
        protected CellPosition thisCellPos;

        protected InGameGrid grid;

        public bool useLifeSelectionRule = false;

        [SerializeField]
        [Header("Default main by life Count")]
        protected List<InGameViewItemPart> lifeCountObjects = new List<InGameViewItemPart>();

        protected List<CellPosition> subscribedCells = new List<CellPosition>();

        private bool started;

        /// <summary>
        /// Unity calls OnEnable before Start. The started flag keeps that first OnEnable from
        /// subscribing, and Start does the subscribing instead.
        /// </summary>
        protected virtual void Start()
        {
            started = true;
            // If the grid is still building, SetViews is deferred to the BuildComplete event.
            if (!grid.isBuildComplete) {
                grid.BuildComplete += SetViews;
            } else {
                SetViews();
            }
        }

        protected new void OnEnable()
        {
            base.OnEnable();
            if (!started || grid == null) return;
            if (grid.isBuildComplete) {
                SetViews();
            } else {
                grid.BuildComplete += SetViews;
            }
        }

        protected override void OnDisable()
        {
            // Removing the BuildComplete handler and all cell handlers on disable keeps a later
            // enable from adding every handler a second time.
            if (grid != null) grid.BuildComplete -= SetViews;
            ReleaseSubscriptions();
            base.OnDisable();
        }

        private void ReleaseSubscriptions()
        {
            UnsubscribeFromNearPos();
            if (block != null && block.cellPosition != null)
            {
                block.cellPosition.CellChanged -= MainCellChanged;
                if (block.cellPosition.cell != null)
                {
                    block.cellPosition.cell.BlockChanged -= MainBlockChanged;
                }
            }
        }

        /// <summary>
        /// Handlers are removed from each recorded position, from that position's current cell and
        /// from that cell's current block. The list is then cleared for the next
        /// SubscribeOnNearPos.
        /// </summary>
        protected void UnsubscribeFromNearPos()
        {
            foreach (CellPosition cp in subscribedCells)
            {
                if (cp != null)
                {
                    cp.CellChanged -= NotMainCellChanged;
                    if (cp.cell != null)
                    {
                        cp.cell.BlockChanged -= NotMainBlockChanged;
                        if (cp.cell.block != null)
                        {
                            cp.cell.block.damageEventHandler -= NotMainBlockDamaged;
                        }
                    }
                }
            }
            subscribedCells.Clear();
        }

        protected void SubscribeOnNearPos()
        {
            if (grid == null) return;
            if (block == null || block.cellPosition == null)
            {
                UnsubscribeFromNearPos();
                return;
            }
            // x runs 1, 0, -1 and y runs -1, 0, 1, and the centre is skipped. That covers the
            // eight surrounding positions, fewer at the grid edge, where a null position is
            // skipped.
            for (int x = 1; x > -2; x--)
            {
                for (int y = -1; y < 2; y++)
                {
                    if (x == 0 && y == 0) continue;
                    CellPosition cp = grid.GlobalGetCellPositionForced(
                        block.cellPosition.globalCol + x, block.cellPosition.globalRow + y);
                    if (cp == null) continue;
                    // The position is recorded before the cell check. Its CellChanged handler is
                    // therefore removed later even when the position had no cell at subscribe
                    // time.
                    subscribedCells.Add(cp);
                    cp.CellChanged += NotMainCellChanged;
                    var cell = cp.cell;
                    if (cell == null) continue;
                    cell.BlockChanged += NotMainBlockChanged;
                    if (cell.block != null)
                    {
                        cell.block.damageEventHandler += NotMainBlockDamaged;
                    }
                }
            }
            // This block's own cell gets the main handlers only after the neighbours are
            // subscribed. The code reads block.cellPosition.cell here without a null check.
            block.cellPosition.cell.BlockChanged += MainBlockChanged;
            block.cellPosition.CellChanged += MainCellChanged;
        }


        
        public override bool IsHidingBlock
        {
            get { return true; }
        }

        protected override void onFellEvent(Block _block)
        {
            base.onFellEvent(_block);
            SetUpView();
        }

        protected override void onDamageEvent(Block _block)
        {
            base.onDamageEvent(_block);
            SetUpView();
        }

        /// <summary>
        /// The view does nothing until the grid is registered and the block sits in a cell
        /// position.
        /// </summary>
        protected void SetUpView()
        {
            if (grid == null)
            {
                return;
            }
            if (block == null || block.cellPosition == null)
                return;

            if (useLifeSelectionRule)
            {
                for (int i = 0; i < lifeCountObjects.Count; i++)
                {
                    lifeCountObjects[i].SetView(this, grid);
                }
            }
            if (fxInkAnimation != null)
            {
                // The ink effect is shown only while the block has exactly one life left.
                fxInkAnimation.SetActive(block.lifeCount == 1);
            }
            if (useLifeSelectionRule)
            {
                // Child i is active when lifeCount - 1 == i. For example, with lifeCount 3 only
                // index 2 is on. Index 0 is never toggled by this loop.
                for (int i = 1; i < lifeCountObjects.Count; i++)
                {
                    lifeCountObjects[i].gameObject.SetActive(block.lifeCount - 1 == i);
                }
            }
            SetMainElementSprite();
            updateLifeCount();
        }

        private void NotMainBlockDamaged(Block whatever)
        {
            SetUpView();
        }

        /// <summary>
        /// Both main handlers are removed after one cell change and are not re-added here.
        /// </summary>
        private void MainCellChanged(CellPosition arg1, Cell arg2)
        {
            arg1.CellChanged -= MainCellChanged;
            arg2.BlockChanged -= MainBlockChanged;
        }

        /// <summary>
        /// Waiting one frame lets the new block settle before subscribing again. The this == null
        /// check catches a destroyed Unity object, because the coroutine runs on the shared runner.
        /// </summary>
        private IEnumerator waitAndSubscribe()
        {
            yield return null;
            if (this == null || !isActiveAndEnabled) yield break;
            SubscribeOnNearPos();
        }

        private void MainBlockChanged(Cell arg1, Block arg2)
        {
            // Neighbour subscriptions are dropped at once, so no stale handlers fire during the
            // frame before waitAndSubscribe subscribes again.
            UnsubscribeFromNearPos();

            arg1.BlockChanged -= MainBlockChanged;
            
            CoroutineRunner.Instance.StartCoroutine(waitAndSubscribe());
        }

        /// <summary>
        /// The block-changed handler moves from arg2 to arg1's current cell. The position itself is
        /// already in subscribedCells, so the list is left as it is.
        /// </summary>
        private void NotMainCellChanged(CellPosition arg1, Cell arg2)
        {
            if (arg2 != null)
            {
                arg2.BlockChanged -= NotMainBlockChanged;
            }
            if (arg1 != null && arg1.cell != null)
            {
                arg1.cell.BlockChanged += NotMainBlockChanged;
            }
        }

        private void NotMainBlockChanged(Cell arg1, Block arg2)
        {
            // The redraw is deferred one frame through the shared runner. WaitAndSetUp therefore
            // checks again that this view still exists and is enabled.
            CoroutineRunner.Instance.StartCoroutine(WaitAndSetUp());
        }

        private IEnumerator WaitAndSetUp()
        {
            yield return null;
            if (this == null || !isActiveAndEnabled) yield break;
            SetUpView();
        }

        public void SetViews()
        {
            ReleaseSubscriptions();
            SubscribeOnNearPos();
            SetUpView();
        }


        /// <summary>
        /// Walks the decorated chain from the first decorated block inward. The last block in the
        /// chain whose view is in spriteViewMap sets the pair. damageBypass ends up set only by the
        /// innermost block, since each step overwrites it. For example, in the chain A (mapped), B
        /// (emerald), C (plain), the pair is A's and damageBypass is false.
        /// </summary>
        private void SetMainElementSprite()
        {
            if (block == null || spriteViewMap == null)
            {
                return;
            }
            Block curr = block.decoratedBlock;
            viewSpritesPair pair = null;
            while (curr != null)
            {
                string view = curr.blockModel.View;
                for (int i = 0; i < spriteViewMap.Count; i++)
                {
                    if (view == spriteViewMap[i].view)
                    {
                        pair = spriteViewMap[i];
                        break;
                    }
                }
                if (view == "emeraldBlockView" || view == "cherryBlockView")
                {
                    block.damageBypass = true;
                }
                else
                {
                    block.damageBypass = false;
                }
                curr = curr.decoratedBlock;
            }
            if (mainElementRenderer != null && pair != null && pair.sprites != null)
            {
                if (!useLifeSelectionRule)
                {
                    // Without the life rule, a random sprite from the pair is picked on every
                    // redraw.
                    mainElementRenderer.sprite = pair.sprites[Random.Range(0, pair.sprites.Count)];

                    mainElementRenderer.gameObject.SetActive(true);
                }
                else
                {
                    // With the life rule, the sprite index is lifeCount - 1. The renderer is
                    // hidden when lifeCount is 0 or above the sprite count. For example, with 2
                    // sprites and lifeCount 3, it is hidden.
                    if (pair.sprites.Count < block.lifeCount || block.lifeCount == 0)
                    {
                        mainElementRenderer.gameObject.SetActive(false);
                    }
                    else
                    {
                        mainElementRenderer.sprite = pair.sprites[block.lifeCount - 1];
                        mainElementRenderer.gameObject.SetActive(true);
                    }
                }
            }
            else if (pair == null)
            {
                // When no view in the chain matches, the sprite is cleared.
                mainElementRenderer.sprite = null;
            }
        }


        protected override void RegisterComponents()
        {
            base.RegisterComponents();

            // The grid comes from the scene provider. SetUpView and SubscribeOnNearPos do nothing
            // while it is null.
            grid = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
        }
    }
};
