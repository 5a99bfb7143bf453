/*
 * Snapshots which cells and blocks a CellPositionDamagingController covers, split into its own
 * positions and its nearest ones, and maps each cell or block back to the position holding it.
 * Decorator chains are walked, so every layer of a cell or block is indexed, not only the first.
 * Lookups check the nearest maps first, so an element present in both resolves to its nearest
 * position. The maps are written only in the constructor and do not follow later grid changes.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.scripts.inGame.blockChain;

namespace Assets.scripts.inGame.scoreManager
{
	public class DamagingContext 
	{
		private readonly CellPositionDamagingController cellPosDmgController;
		
		/// <summary>
		/// nCells and nBlocks come from NearestCellPositions; cells and blocks come from
		/// CellPositions.
		/// </summary>
		private Dictionary<Cell, CellPosition> 		 	nCells  	 = new Dictionary<Cell, CellPosition>();
		private Dictionary<Cell, CellPosition> 		 	cells 		 = new Dictionary<Cell, CellPosition>();
		
		private Dictionary<Block, CellPosition>  		nBlocks      = new Dictionary<Block, CellPosition>();
		private Dictionary<Block, CellPosition>  		blocks 		 = new Dictionary<Block, CellPosition>();	
		
		
		public CellPositionDamagingController CellPosDmgController {
			get {
				return cellPosDmgController;
			}
		}
        
        /// <summary>
        /// Each set property returns a new copy, so callers can change it without affecting the
        /// context.
        /// </summary>
        public HashSet<Cell> NearestCells {
            get {
                return new HashSet<Cell>(nCells.Keys);
            }
        }
        
		public HashSet<Cell> Cells 
		{
			get {
				return new HashSet<Cell>(cells.Keys);
			}
		}
		
		public HashSet<Block> NearestBlocks  {
			get {
				return new HashSet<Block>(nBlocks.Keys);
			}
		}
		
		public HashSet<Block> Blocks  {
			get {
				return new HashSet<Block>(blocks.Keys);
			}
		}
        
        public bool isExistBlock(Block block)
        {
            return nBlocks.ContainsKey(block) || blocks.ContainsKey(block);
        }
        
        public bool isExistCell(Cell cell)
        {
            return nCells.ContainsKey(cell) || cells.ContainsKey(cell);
        }
        
        /// <summary>
        /// Returns null when the cell is in neither map.
        /// </summary>
        public CellPosition getCellCellPos(Cell cell)
        {
            if(nCells.ContainsKey(cell))
            {
                return nCells[cell];
            }
            else if(cells.ContainsKey(cell))
            {
                return cells[cell];
            }
            
            return null;
        }
        
        public CellPosition getBlockCellPos(Block block)
        {
            if(nBlocks.ContainsKey(block))
            {
                return nBlocks[block];
            }
            else if(blocks.ContainsKey(block))
            {
                return blocks[block];
            }
            
            return null;
        }
		
		public DamagingContext(CellPositionDamagingController cellPosDmgController)
		{
			this.cellPosDmgController = cellPosDmgController;
			
			addGridElementsInCellPosDmgController();
			addNearestGridElementsInCellPosDmgController();
		}
		
		/// <summary>
		/// For each position, walks the cell chain through decoratedCell, then the block chain from
		/// cellPos.cell.block through decoratedBlock. A cell or block seen again at a later
		/// position is re-keyed to that later position, so the last one wins.
		/// </summary>
		private void addGridElementsInCellPosDmgController()
		{
			for (int i = 0; i < cellPosDmgController.CellPositions.Count; i++)
			{				
				CellPosition cellPos = cellPosDmgController.CellPositions[i];
				if(cellPos == null)
					continue;

				for (Cell cell = cellPos.cell; cell != null; cell = cell.decoratedCell) 
				{
					if(cell != null)
					{
                        if(cells.ContainsKey(cell)) 
                        {
                            cells.Remove(cell);
                        }
                        cells.Add(cell, cellPos);   
					}
				}
				// Positions without a cell or without a block contribute cells only.
				if(cellPos.cell == null || cellPos.cell.block == null)
					continue;
				for (Block block = cellPos.cell.block; block != null; block = block.decoratedBlock) 
				{
                    if(blocks.ContainsKey(block)) 
                    {
                        blocks.Remove(block);
                    }
					blocks.Add(block, cellPos);
				}
			}
		}
		
		private void addNearestGridElementsInCellPosDmgController()
		{            
			foreach(CellPosition cellPos in cellPosDmgController.NearestCellPositions)
			{
				if(cellPos == null)
					continue;
				
				for (Cell cell = cellPos.cell; cell != null; cell = cell.decoratedCell) 
				{
					// Unlike the pass above, Add is used directly, so a cell or block found at two
					// nearest positions throws ArgumentException.
					nCells.Add(cell, cellPos);
				}
				
				if(cellPos.cell != null && cellPos.cell.block != null)
				{
					for (Block block = cellPos.cell.block; block != null; block = block.decoratedBlock) 
					{
						nBlocks.Add(block, cellPos);
					}
				}				
			}
		}
	}
}
