/*
 * Draws a block's outline from its eight neighbours and switches borders, outer corners and inner
 * corners on or off from the pattern it finds. A neighbour counts as joined when its block, or a
 * block that block decorates, has the same view. When the grid raises BuildComplete, SetViews
 * subscribes to the neighbour positions and their cells, then draws once. A neighbour's block
 * change redraws one frame later through the shared coroutine runner. A change of the block in
 * this view's own cell drops every subscription and rebuilds them a frame later. Falling and
 * damage redraw at once, and each redraw also refreshes the life count and the main sprite chosen
 * from the decorator chain.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.scripts.inGame.gridElement.blocks.view

{
    public class BlockViewWithCornersNBorders : BlockView
    {
        /// <summary>
        /// Hidden whenever no sprite applies to the block's current life count.
        /// </summary>
        [SerializeField, Header("Main Element sprite")]
        protected SpriteRenderer mainElementRenderer;

        /// <summary>
        /// Indexed by lifeCount - 1: a life count of 1 takes the first sprite, and a count of 0 or
        /// one beyond the list hides the main element.
        /// </summary>
        [SerializeField, Header("Default main by life Count")]
        protected List<Sprite> defaultMain = new List<Sprite>();

        /// <summary>
        /// SetUpView reads indexes 0 to 3 of Borders, InnerCorners and OuterCorners directly, so
        /// each list needs at least four entries; a null entry is skipped. Border 0 faces row + 1,
        /// 1 faces column + 1, 2 faces row - 1 and 3 faces column - 1.
        /// </summary>
        [SerializeField, Header("Borders in clockWiseOrder")]
        protected List<GameObject> Borders;

        [SerializeField, Header("Inner corners in clockWiseOrder")]
        protected List<GameObject> InnerCorners;

        [SerializeField, Header("Outer corners in clockWiseOrder")]
        protected List<GameObject> OuterCorners;

        /// <summary>
        /// Looked up by a decorator's view name; when several entries share a name, the first one
        /// in the list is used.
        /// </summary>
        [SerializeField, Header("Sprite by Decorated Block View map")]
        protected List<viewSpritesPair> spriteViewMap;

        protected CellPosition thisCellPos;
        /// <summary>
        /// Neighbour positions that carry this view's CellChanged handler; UnsubscribeFromNearPos
        /// walks this list and clears it.
        /// </summary>
        protected List<CellPosition> subscribedCells = new List<CellPosition>();



        /// <summary>
        /// A block in a neighbour's decorator chain whose view equals this value ends the search
        /// before the view comparison, so that neighbour keeps its current value. With the default
        /// null, a block whose view is null also ends the search.
        /// </summary>
        protected virtual string EXCEPTION_BLOCK_VIEW => null;
        
        public override bool IsHidingBlock => true;

        /// <summary>
        /// Set in RegisterComponents; the subscribe and redraw methods return early while it is
        /// null, but Start does not check it.
        /// </summary>
        protected InGameGrid grid;

        /// <summary>
        /// grid is dereferenced without a check, so a null grid throws here.
        /// </summary>
        protected virtual void Start()
        {
            grid.BuildComplete += SetViews;
        }

        /// <summary>
        /// Removes the neighbour handlers from each recorded position and from the cell it holds
        /// now; a cell that left a position was already detached by NotMainCellChanged.
        /// </summary>
        protected void UnsubscribeFromNearPos()
        {
            foreach (var cellPos in subscribedCells)
            {
                if (cellPos != null)
                {
                    cellPos.CellChanged -= NotMainCellChanged;
                    if (cellPos.cell != null)
                    {
                        cellPos.cell.BlockChanged -= NotMainBlockChanged;
                    }
                }
            }
            subscribedCells.Clear();
        }
        
        /// <summary>
        /// With no block or no position, this only clears the old neighbour subscriptions.
        /// </summary>
        protected void SubscribeOnNearPos()
        {
            if (grid == null)
            {
                return;
            }
            if (block == null || block.cellPosition == null)
            {
                UnsubscribeFromNearPos();
                return;
            }
            // Visits the eight surrounding offsets; y shifts the column and x the row, the same
            // offsets SetUpView uses.
            for (var y = 1; y > -2 ; --y)
            {
                for (var x = -1 ; x < 2; ++x)
                {
                    if (y == 0 && x == 0)
                    {
                        continue;
                    }
                    // A position the grid returns as null is not recorded.
                    var pos = grid.GlobalGetCellPositionForced(block.cellPosition.globalCol + y, block.cellPosition.globalRow + x);
                    if (pos == null)
                    {
                        continue;
                    }
                    // The position is recorded and watched even when it holds no cell yet, so a
                    // cell that arrives later is picked up by NotMainCellChanged.
                    subscribedCells.Add(pos);
                    pos.CellChanged += NotMainCellChanged;
                    var cell = pos.cell;
                    if (cell == null)
                    {
                        continue;
                    }
                    cell.BlockChanged += NotMainBlockChanged;
                }
            }
            // The own-position handlers are added last; when they fire, they tear down and replace
            // this whole set.
            block.cellPosition.cell.BlockChanged += MainBlockChanged;
            block.cellPosition.CellChanged += MainCellChanged;
        }

        /// <summary>
        /// A fall or damage redraws at once, without the one-frame delay used for neighbour
        /// changes.
        /// </summary>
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
        /// Builds a 3x3 match map, then toggles each piece from it. The map is indexed [row offset
        /// + 1, 1 - column offset], so [2,1] is the neighbour at row + 1 and [1,0] the one at
        /// column + 1. The centre starts at 1, and 0 means the neighbour does not match.
        /// </summary>
        protected void SetUpView()
        {
            if (grid == null)
            {
                return;               
            }
            if (block == null || block.cellPosition == null)
            {
                return;
            }
            var pos = block.cellPosition;
            var neighbourGrid = new[,]
            {
                {0, 0, 0},
                {0, 1, 0},
                {0, 0, 0}
            };
            for (var y = 1 ; y > -2 ; --y)
            {
                for (var x = -1 ; x < 2 ; ++x)
                {
                    // Unlike SubscribeOnNearPos, this loop also visits the centre.
                    var neighbourPos = grid.GlobalGetCellPositionForced(pos.globalCol + y, pos.globalRow + x);
                    if (neighbourPos == null || neighbourPos.cell == null || neighbourPos.cell.block == null)
                    {
                        neighbourGrid[x + 1, -(y - 1)] = 0;
                        continue;
                    }


                    var tempBlock = neighbourPos.cell.block;

                    // Walks the decorator chain from the neighbour's top block, so the neighbour
                    // matches when any layer has this view, unless a layer with
                    // EXCEPTION_BLOCK_VIEW comes first.
                    while (tempBlock != null)
                    {
                         if (tempBlock.blockModel.View == EXCEPTION_BLOCK_VIEW)
                         {
                             break;
                         }
                         
                         if (tempBlock.blockModel.View == block.blockModel.View)
                         {
                             neighbourGrid[x + 1, -(y -1)] = 1;
                             break;
                         }

                         tempBlock = tempBlock.decoratedBlock;
                    }
                }
            }

            // A border shows on each side whose neighbour does not match.
            if (Borders[0] != null)
            {
                if (neighbourGrid[2, 1] == 0)
                {
                    Borders[0].SetActive(true);
                }
                else
                {
                    Borders[0].SetActive(false);
                }
            }

            if (Borders[1] != null)
            {
                if (neighbourGrid[1, 0] == 0)
                {
                    Borders[1].SetActive(true);
                }
                else
                {
                    Borders[1].SetActive(false);
                }
            }

            if (Borders[2] != null)
            {
                if (neighbourGrid[0, 1] == 0)
                {
                    Borders[2].SetActive(true);
                }
                else
                {
                    Borders[2].SetActive(false);
                }
            }

            if (Borders[3] != null)
            {
                if (neighbourGrid[1, 2] == 0)
                {
                    Borders[3].SetActive(true);
                }
                else
                {
                    Borders[3].SetActive(false);
                }
            }


            // An outer corner shows only when both sides it joins are open; for example, index 2
            // needs row - 1 ([0,1]) and column + 1 ([1,0]) both at 0.
            if (OuterCorners[2] != null)
            {
                if (neighbourGrid[0, 1] == 0 && neighbourGrid[1, 0] == 0)
                {
                    OuterCorners[2].SetActive(true);
                }
                else
                {
                    OuterCorners[2].SetActive(false);
                }
            }

            if (OuterCorners[3] != null)
            {
                if (neighbourGrid[0, 1] == 0 && neighbourGrid[1, 2] == 0)
                {
                    OuterCorners[3].SetActive(true);
                }
                else
                {
                    OuterCorners[3].SetActive(false);
                }
            }

            if (OuterCorners[0] != null)
            {
                if (neighbourGrid[2, 1] == 0 && neighbourGrid[1, 2] == 0)
                {
                    OuterCorners[0].SetActive(true);
                }
                else
                {
                    OuterCorners[0].SetActive(false);
                }
            }

            if (OuterCorners[1] != null)
            {
                if (neighbourGrid[1, 0] == 0 && neighbourGrid[2, 1] == 0)
                {
                    OuterCorners[1].SetActive(true);
                }
                else
                {
                    OuterCorners[1].SetActive(false);
                }
            }


            // An inner corner shows where both sides match but the diagonal between them does not.
            // Index 2 needs [0,0], the neighbour at row - 1 and column + 1, at 0, with its sides
            // [0,1] and [1,0] at 1.
            if (InnerCorners[2] != null)
            {
                if (neighbourGrid[0, 0] == 0 && neighbourGrid[0, 1] == 1 && neighbourGrid[1, 0] == 1)
                {
                    InnerCorners[2].SetActive(true);
                }
                else
                {
                    InnerCorners[2].SetActive(false);
                }
            }

            if (InnerCorners[3] != null)
            {
                if (neighbourGrid[0, 2] == 0 && neighbourGrid[0, 1] == 1 && neighbourGrid[1, 2] == 1)
                {
                    InnerCorners[3].SetActive(true);
                }
                else
                {
                    InnerCorners[3].SetActive(false);
                }
            }

            if (InnerCorners[0] != null)
            {
                if (neighbourGrid[2, 2] == 0 && neighbourGrid[2, 1] == 1 && neighbourGrid[1, 2] == 1)
                {
                    InnerCorners[0].SetActive(true);
                }
                else
                {
                    InnerCorners[0].SetActive(false);
                }
            }

            if (InnerCorners[1] != null)
            {
                if (neighbourGrid[2, 0] == 0 && neighbourGrid[1, 0] == 1 && neighbourGrid[2, 1] == 1)
                {
                    InnerCorners[1].SetActive(true);
                }
                else
                {
                    InnerCorners[1].SetActive(false);
                }
            }
            // Life count and main sprite are refreshed on every redraw, including redraws caused
            // by neighbour changes.
            updateLifeCount();
            SetMainElementSprite();
        }

        /// <summary>
        /// When a different cell takes this block's position, both own handlers are removed: one
        /// from the position and one from the cell that left it.
        /// </summary>
        private void MainCellChanged(CellPosition cellPos, Cell prevCell)
        {
            cellPos.CellChanged -= MainCellChanged;
            prevCell.BlockChanged -= MainBlockChanged;
        }

        /// <summary>
        /// The block in the own cell changed, so the neighbour set is dropped and rebuilt one frame
        /// later from the block's position at that time.
        /// </summary>
        private void MainBlockChanged(Cell cell, Block prevBlock)
        {
            UnsubscribeFromNearPos();
            cell.BlockChanged -= MainBlockChanged;
            CoroutineRunner.Instance.StartCoroutine(waitAndSubscribe());
        }

        private IEnumerator waitAndSubscribe()
        {
            yield return null;
            SubscribeOnNearPos();
        }

        /// <summary>
        /// Moves the block handler from the cell that left a neighbour position to the cell now
        /// there; either one may be null.
        /// </summary>
        private void NotMainCellChanged(CellPosition cellPos, Cell prevCell)
        {
            if (prevCell != null)
            {
                prevCell.BlockChanged -= NotMainBlockChanged;
            }

            if (cellPos != null && cellPos.cell != null)
            {
                cellPos.cell.BlockChanged += NotMainBlockChanged;
            }
        }

        /// <summary>
        /// Each neighbour block change starts its own delayed redraw, so several changes in one
        /// frame cause several redraws in the next.
        /// </summary>
        private void NotMainBlockChanged(Cell cell, Block prevBlock)
        {
            CoroutineRunner.Instance.StartCoroutine(WaitAndSetUp());
        }

        private IEnumerator WaitAndSetUp()
        {
            yield return null;
            SetUpView();
        }

        /// <summary>
        /// Runs on BuildComplete: subscribes first, then draws.
        /// </summary>
        public void SetViews()
        {
            SubscribeOnNearPos();
            SetUpView();
        }

        /// <summary>
        /// After the base accent, every non-null inner corner is moved to the ingameGrid layer;
        /// borders and outer corners are not touched here.
        /// </summary>
        public override void SetAccent(int inGameAccentLayer)
        {
            base.SetAccent(inGameAccentLayer);
            var accentIntGridLayer = LayerMask.NameToLayer("ingameGrid");
            for (var i = 0 ; i < InnerCorners.Count ; i++)
            {
                if (InnerCorners[i] != null)
                {
                    InnerCorners[i].layer = accentIntGridLayer;
                }
            }
        }

        /// <summary>
        /// When false, the main sprite is a random pick from the matched entry; when true, the life
        /// count chooses it.
        /// </summary>
        public bool useLifeSelectionRule;
        /// <summary>
        /// Walks the decorators below the block, starting at decoratedBlock rather than the block
        /// itself. A later decorator with a map entry overwrites an earlier match, so the deepest
        /// matching decorator supplies the sprites. damageBypass is overwritten for each decorator,
        /// so the last one in the chain decides it.
        /// </summary>
        private void SetMainElementSprite()
        {
            if (block == null || spriteViewMap == null)
            {
                return;
            }

            Block decorator = block.decoratedBlock;
            viewSpritesPair blockViewSprites = null;
            while (decorator != null)
            {
                var decoratorViewName = decorator.blockModel.View;
                for (var attempt = 0 ; attempt < spriteViewMap.Count ; attempt++)
                {
                    if (decoratorViewName == spriteViewMap[attempt].view)
                    {
                        blockViewSprites = spriteViewMap[attempt];
                        break;
                    }
                }

                if (decoratorViewName == "emeraldBlockView" || decoratorViewName == "cherryBlockView")
                {
                    block.damageBypass = true;
                }
                else
                {
                    block.damageBypass = false;
                }
                decorator = decorator.decoratedBlock;
            }

            if (mainElementRenderer != null)
            {
                if (blockViewSprites != null && blockViewSprites.sprites != null)
                {
                    if (!useLifeSelectionRule)
                    {
                        // Random.Range with int bounds excludes the maximum, so the index stays
                        // below the sprite count.
                        mainElementRenderer.sprite = blockViewSprites.sprites[UnityEngine.Random.Range(0, blockViewSprites.sprites.Count)];
                        mainElementRenderer.gameObject.SetActive(true);
                    }
                    else if (blockViewSprites.sprites.Count < block.lifeCount || block.lifeCount == 0)
                    {
                        // Reached when the life count is 0 or greater than the number of entry
                        // sprites. Example: lifeCount 4 with 3 entry sprites and 5 defaults shows
                        // defaultMain[3].
                        if (block.lifeCount > 0 && block.lifeCount <= defaultMain.Count)
                        {
                            mainElementRenderer.sprite = defaultMain[block.lifeCount - 1];
                            mainElementRenderer.gameObject.SetActive(true);
                        }
                        else
                        {
                            mainElementRenderer.gameObject.SetActive(false);
                        }
       
                    }
                    else
                    {
                        // Example: lifeCount 2 with 3 entry sprites shows sprites[1].
                        mainElementRenderer.sprite = blockViewSprites.sprites[block.lifeCount - 1];
                        mainElementRenderer.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // With no matched entry, the default list chooses by life count, or the
                    // element is hidden.
                    if (block.lifeCount > 0 && block.lifeCount <= defaultMain.Count)
                    {
                        mainElementRenderer.sprite = defaultMain[block.lifeCount - 1];
                        mainElementRenderer.gameObject.SetActive(true);
                    }
                    else
                    {
                        mainElementRenderer.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the scene's InGameGrid; Start and every redraw path depend on this field.
        /// </summary>
        protected override void RegisterComponents()
        {
            base.RegisterComponents();
            grid = (InGameGrid) SceneComponentProvider.GetComponent(typeof(InGameGrid));
        }
    }

    /// <summary>
    /// One map entry: a decorator view name and the sprites that may show for it.
    /// </summary>
    [System.Serializable]
    public class viewSpritesPair
    {
        [SerializeField]
        public string view;

        [SerializeField]
        public List<Sprite> sprites;
    }

    /// <summary>
    /// A plain pair of integers.
    /// </summary>
    public class intVector2
    {
        public int x;
        public int y;

        public intVector2(int _x, int _y)
        {
            x = _x;
            y = _y;
        }
    }
}
