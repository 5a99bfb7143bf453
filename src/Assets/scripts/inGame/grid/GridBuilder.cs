/*
 * Builds the playable grid for a level as a coroutine: one CellPosition per global coordinate,
 * placed around the centre of the occupied area, then sectors from the cell models' sector ids,
 * then cell stacks, bear cells and mirrored shuffle locks. Registered extensions run next, sector
 * rects are cached and generator queues are filled from the level's per-column view lists. Finally
 * blocks are placed, and random entries are rerolled until no chain exists at start and every
 * sector has a move, or the try limit is reached. Scene controllers are looked up through
 * SceneComponentProvider on each property access.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.gridElement.cells.behaviours;
using Assets.scripts.inGame;
using Assets.scripts.inGame.grid.GridDataProviders;
using Assets.scripts.inGame.InGameCycleController;
using Facebook.Unity;
using InGame;
using UnityEngine;

namespace Assets.Scripts.inGame.grid
{
	public class GridBuilder
	{
		/// <summary>
		/// Directions scanned by SimpleMatch3Check; count is the sentinel that ends its loop.
		/// </summary>
		enum SimpleSearchDirection
		{
			left,
			right,
			up,
			down,
			count
		}
		
		private InGameGrid g;
		private LvlModel lvl;
		private CellPosition prefab;
		private BlockGeneratorCellStrategy gen;
		private GridBuilderExtension[] extensions;
		public CellPosition[,] cellPositions;
		/// <summary>
		/// Number of sectors that reported available shuffles; -1 means the shuffle data provider
		/// has not answered the current check yet.
		/// </summary>
		private int sectorsWithShuffles = -1;
		public GridBuilder(InGameGrid g, LvlModel lvl, CellPosition prefab, BlockGeneratorCellStrategy gen, GridBuilderExtension[] extensions)
		{
			this.g = g;
			this.lvl = lvl;
			this.prefab = prefab;
			this.gen = gen;
			this.extensions = extensions;
		}

		/// <summary>
		/// Caps both the random bear-area allocation attempts in FillCells and the block refill
		/// rounds in FillCellPositions.
		/// </summary>
		private const int MAXIMAL_RANDOM_FILL_TRIES = 10;

		public CellFactoryController CellFactory => (CellFactoryController) SceneComponentProvider.GetComponent(typeof (CellFactoryController));

		public BlockFactoryController BlockFactory => (BlockFactoryController) SceneComponentProvider.GetComponent(typeof (BlockFactoryController));

		/// <summary>
		/// The property type is ModelBankProvider, but the component looked up and cast is
		/// BlockModelBankProvider.
		/// </summary>
		public Assets.scripts.inGame.ModelBankProvider BlockModelBankProvider => (Assets.scripts.inGame.BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(Assets.scripts.inGame.BlockModelBankProvider));

		public ConveyerController conveyerController => (ConveyerController) SceneComponentProvider.GetComponent(typeof(ConveyerController));

		private ShuffleInGameCycleController inGame => (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));

		private GridShuffleDataProvider ShuffleDataProvider => (GridShuffleDataProvider) SceneComponentProvider.GetComponent(typeof(GridShuffleDataProvider));

		/// <summary>
		/// Order matters: positions are handed to the grid before sectors and cells are created,
		/// because FillCells looks positions up through the grid. Extensions run after cells exist
		/// and before sector rects are cached, and the generator strategy is initialised only if
		/// needed, before blocks are placed.
		/// </summary>
		public IEnumerator Build()
		{
			Vector2 gridCenter = GetGridCenter(this.lvl.InGame);
			cellPositions = CreateCellPositions(gridCenter);
			g.SetCellPositions(cellPositions);
			
			InGame.GridSector[] sectors = CreateGridSectors(cellPositions);
			g.SetSectors(sectors);

			FillCells();

			for (int i = 0; i < extensions.Length; i++)
			{
				yield return extensions[i].Build(lvl.InGame);
			}
			
			for(int i = 0; i < sectors.Length; i++)
			{
				sectors[i].CalcAndCacheRect();
			}

			FillGeneratorQueues();

			if (!gen.inited)
				gen.Init();

			yield return FillCellPositions(gen);
		}

		/// <summary>
		/// For each column, scans rows from the top down and takes the first generator found,
		/// either a BlockGeneratorCell in the position's decorated cell chain or the position's
		/// generator. A position with no cell is passed over even if it has a generator. The
		/// generator's forced queue is cleared, then one single-id entry is enqueued per view name
		/// listed for that column. Names with no block model are skipped, and columns beyond the
		/// views array are left with an empty queue.
		/// </summary>
		private void FillGeneratorQueues()
		{
			var mb = BlockModelBankProvider.modelBank as BlockModelBank;

			for (int i = 0; i < this.g.globalWidth; i++)
			{
				BlockGeneratorCell genCell = null;
				for (int j = g.globalHeight - 1; j >= 0; j--)
				{
					CellPosition cp = cellPositions[i, j];
					
					if (cp == null)
						continue;
					
					var cellWalker = cp.cell;
					
					while (cellWalker != null)
					{
						if((genCell = cellWalker as BlockGeneratorCell) != null)
							break;
					
						if((genCell = cp.generator) != null)
							break;
						
						cellWalker = cellWalker.decoratedCell;
					}
					
					//if found a generator - break
					if (genCell != null)
						break;
				}

				if (genCell == null)
					continue;

				genCell.ForcedGenerationBlockQueue.Clear();


				if (lvl.InGame.Queues.views != null && lvl.InGame.Queues.views.Length > i)
				{
					foreach (var viewName in lvl.InGame.Queues.views[i])
					{
						var model = mb.GetModelByView(viewName);
						
						if(model == null)
							continue;
						
						genCell.ForcedGenerationBlockQueue.Enqueue(new List<int>(){ model.Id });
					}
				}
				
			}
		}

		/// <summary>
		/// Positions are centred on center: with center.x 3.5 and cellWidth 1, column 0 sits at x
		/// -3.5 and column 7 at 3.5. Every coordinate of the global rectangle gets a position,
		/// whether or not the level uses it.
		/// </summary>
		public CellPosition[,] CreateCellPositions(Vector2 center)
		{
			var cellPositions = new CellPosition[this.g.globalWidth, this.g.globalHeight];

			for (int i = 0; i < this.g.globalWidth; i++)
			{
				for (int j = 0; j < this.g.globalHeight; j++)
				{
					var cp = GameObject.Instantiate(this.prefab);
					cp.transform.parent = this.g.transform;
					cp.transform.localPosition = new Vector3((i - center.x) * this.g.cellWidth,
						(j - center.y) * this.g.cellHeight, this.g.transform.position.z);
					cp.SetPosition(i, j);
					cellPositions[i, j] = cp;
				}
			}
			return cellPositions;
		}

		/// <summary>
		/// Also copies each model's gravity direction onto its position. A position listed in
		/// several sectors is added to each, and a model with null or empty sector ids joins none.
		/// When no model names any sector, every position goes into one sector with id 0. Sectors
		/// are returned sorted by ascending id.
		/// </summary>
		public InGame.GridSector[] CreateGridSectors(CellPosition[,] cellPositions)
		{
			var sectorsDictionary = new Dictionary<int, List<CellPosition>>();
			foreach (var cell in this.lvl.InGame.CellPositionModels)
			{
				cellPositions[cell.Column, cell.Row].gravityDir = cell.GravityDir;

				if (cell.SectorIDs == null)
					continue;

				foreach (var sectorID in cell.SectorIDs)
				{
					if (!sectorsDictionary.ContainsKey(sectorID))
						sectorsDictionary[sectorID] = new List<CellPosition>();
					sectorsDictionary[sectorID].Add(cellPositions[cell.Column, cell.Row]);
				}
			}

			if (sectorsDictionary.Count == 0)
			{
				sectorsDictionary[0] = new List<CellPosition>();

				foreach (var cp in cellPositions)
				{
					sectorsDictionary[0].Add(cp);
				}
			}

			var sectors = new List<InGame.GridSector>(sectorsDictionary.Count);
			foreach (var sector in sectorsDictionary)
			{
				sectors.Add(new InGame.GridSector(sector.Key, sector.Value));
			}
			sectors.Sort((x,y) => x.sectorID - y.sectorID);
			
			return sectors.ToArray();
		}

		/// <summary>
		/// Creates cell instances from each model's CellStack in stack order and wires them onto
		/// positions by kind. Bear cells are only recorded at first and placed after all stacks are
		/// processed, at the top-left of their allocated area. Wall shuffle locks are then mirrored
		/// onto neighbours.
		/// </summary>
		public void FillCells()
		{
			var mb = g._cellModelBankProvider.modelBank;
			
			BearCellAreaModel[] areas = null;
			Assets.scripts.inGame.BearCellAllocator.Allocation[] allocations = null;
			BearCell[] bears = null;
			int[] topLeftCornerIndices = null;
			
			// Allocations can come back null; then bears and topLeftCornerIndices stay null and
			// bear cells are handled like ordinary cells below.
			if(this.lvl.InGame.BearAreas != null)
			{
				areas = this.lvl.InGame.BearAreas.ToArray();
				allocations = Assets.scripts.inGame.BearCellAllocator.GetSomeAllocation(areas, g.globalWidth, MAXIMAL_RANDOM_FILL_TRIES);
				if(allocations != null)
				{
					bears = new BearCell[areas.Length];
					topLeftCornerIndices = new int[areas.Length];
				}
			}
			
			foreach (var cell in this.lvl.InGame.CellPositionModels)
			{
				foreach (var id in cell.CellStack)
				{
					var cp = this.g.GlobalGetCellPositionForced(cell.Column, cell.Row);
					
					if(cp == null)
						continue;
					
					var model = mb.getModelById(id);
					
					if(model == null)
						continue;
					
					var cellModel = model as CellModel;
					
					if(cellModel is BearCellModel)
					{
						//we are changing stuff, so copy will be used
						cellModel = (CellModel)(cellModel.Clone());

						int bearIndex = -1;
						for(int i = 0; i < areas.Length; ++i)
						{
							if(cell.Column == areas[i].BearCol && cell.Row == areas[i].BearRow)
							{
								bearIndex = i;
								break;
							}
						}
						
						// When the allocation is rotated, the clone's width and height are
						// swapped, so a 2 by 3 bear becomes 3 by 2. Because of the clone above,
						// the bank's own model is never altered.
						if(bearIndex != -1 && allocations != null && allocations[bearIndex].isRotated)
						{
							var bcm = (BearCellModel)cellModel;
							int tmpSwap = bcm.width;
							bcm.width = bcm.height;
							bcm.height = tmpSwap;
						}
					}
					
					var cellInstance = CellFactory.createCell(cellModel);
					
					if(cellInstance == null)
						continue;
					
					// Wall lock bits are collected on the position here and mirrored to neighbours
					// at the end of the method.
					if (cellInstance.cellModel.Type == "wall cell")
					{
						WallCell wall = (WallCell)cellInstance;
						cp.shuffleLockBit |= wall.shuffleLockBit;
					}

					if (cellInstance is BlockGeneratorCell)
					{
						cp.SetGeneratorCell(cellInstance as BlockGeneratorCell);
					}
					else if (cellInstance is TeleportInCell)
					{
						cp.SetTeleportCell(cellInstance as TeleportInCell);
					}
					else if (cellInstance is TeleportOutCell)
					{
						cp.SetTeleportCell(cellInstance as TeleportOutCell);
					}
					else if (cellInstance is BlockCatchCell)
					{
						cp.SetBlockCatchCell(cellInstance as BlockCatchCell);
					}
					else if (cellInstance is WallCell)
					{
						cellInstance.transform.parent = cp.transform;
						cellInstance.transform.localPosition = Vector3.zero;
					}
					else if(cellInstance is BearCell && allocations != null)
					{
						// This branch is reached only when allocations exist; without them a bear
						// cell falls to the else branch and joins the decorated chain like any
						// other cell.
						int bearIndex = -1;
						for(int i = 0; i < areas.Length; ++i)
							if(cell.Column == areas[i].BearCol && cell.Row == areas[i].BearRow)
							{
								bearIndex = i;
								break;
							}
						
						//just in case, if no area to be allocated, just set it down
						if(bearIndex == -1)
						{
							DebugConsole.Log("No BearCellArea linked to this BearCell, setting it as it is", LogType.Warning, true);
							PlaceBear((BearCell)cellInstance, cp);
							continue;
						}
						
						int minColIndex = int.MaxValue;
						int maxRowIndex = int.MinValue;

						//we need to find real top-left corner of the allocation - maxRow is "highest" row
						foreach(int positionIndex in allocations[bearIndex].cellPositionsIndexes)
						{
							// Allocation indices are row-major over the global width. With width
							// 9, indices 22 and 31 give rows 2 and 3 in column 4, so the corner is
							// row 3, column 4, and the stored index is 3 * 9 + 4 = 31.
							int row = positionIndex / g.globalWidth;
							int col = positionIndex % g.globalWidth;
							
							if(row > maxRowIndex) maxRowIndex = row;
							if(col < minColIndex) minColIndex = col;
						}

						bears[bearIndex] = (BearCell)cellInstance;
						topLeftCornerIndices[bearIndex] = maxRowIndex * g.globalWidth + minColIndex;
					}
					else
					{
						// Any other cell decorates the current top of the position's cell chain,
						// so later entries in CellStack sit above earlier ones.
						var topCell = cp.GetLastDecoratedCell();
						if (topCell != null)
							topCell.SetDecoratedCell(cellInstance);
						else
							cp.SetCell(cellInstance);
					}
				}
			}

			// Bears are placed only after every stack is built; an area for which no bear cell was
			// created leaves a null slot and is skipped.
			if(bears != null)
				for(int i = 0; i < bears.Length; ++i)
				{
					if(bears[i] == null)
						continue;

					var cPos = g.GlobalGetCellPositionForced(topLeftCornerIndices[i] % g.globalWidth, topLeftCornerIndices[i] / g.globalWidth);
						
					PlaceBear(bears[i], cPos);
				}

			#region WallCell_ShuffleLockFromBitmask
			
			var tempCellPositionList = g.globalCellPositionList;
			// Each locked side is mirrored onto the neighbour's opposite side, so a Top bit at (3,
			// 4) sets Bottom at (3, 5); neighbours off the grid are skipped. Mirroring a mirrored
			// bit only sets a bit that is already set, so iteration order does not change the
			// result.
			for (int i = tempCellPositionList.Count - 1; i >= 0; i--)
			{
				CellPosition cp = tempCellPositionList[i];

				if (cp.shuffleLockBit == 0)
					continue;
				
				if ((cp.shuffleLockBit & (int)BlockShuffleLockFlagEnum.Top) != 0)
				{
					CellPosition cpTop = g.GlobalGetCellPositionForced(cp.globalCol, cp.globalRow + 1);
					if(cpTop != null)
						cpTop.shuffleLockBit |= (int)BlockShuffleLockFlagEnum.Bottom;
				}
				if ((cp.shuffleLockBit & (int)BlockShuffleLockFlagEnum.Bottom) != 0)
				{
					CellPosition cpBot = g.GlobalGetCellPositionForced(cp.globalCol, cp.globalRow - 1);
					if(cpBot != null)
						cpBot.shuffleLockBit |= (int)BlockShuffleLockFlagEnum.Top;
				}
				if ((cp.shuffleLockBit & (int)BlockShuffleLockFlagEnum.Left) != 0)
				{
					CellPosition cpLeft = g.GlobalGetCellPositionForced(cp.globalCol - 1, cp.globalRow);
					if(cpLeft != null)
						cpLeft.shuffleLockBit |= (int)BlockShuffleLockFlagEnum.Right;
				}
				if ((cp.shuffleLockBit & (int)BlockShuffleLockFlagEnum.Right) != 0)
				{
					CellPosition cpRight = g.GlobalGetCellPositionForced(cp.globalCol + 1, cp.globalRow);
					if(cpRight != null)
						cpRight.shuffleLockBit |= (int)BlockShuffleLockFlagEnum.Left;
				}
			}
			#endregion
		}

		/// <summary>
		/// Bear cells live outside the positions' cell chains. Each is parented to the grid at the
		/// given position's local position and tracked in nonGridCells, which is created on first
		/// use.
		/// </summary>
		private void PlaceBear(BearCell bearCell, CellPosition cellPos)
		{
			bearCell.transform.parent = g.transform;
			bearCell.transform.localPosition = cellPos.transform.localPosition;
			
			bearCell.SetActualCellPosition(cellPos);
			
			if(g.nonGridCells == null)
				g.nonGridCells = new List<InGame.NonGridCell>();
			g.nonGridCells.Add(bearCell);
		}

		/// <summary>
		/// For every sector position, tries each gravity fall direction in index order. A direction
		/// counts only when the target position's own search direction, taken from its gravityDir,
		/// points back to this position. A matching target that holds a cell ends the search;
		/// otherwise later matches overwrite earlier ones, so the last match wins. The loop
		/// variable g is a direction index and hides the grid field inside the loop.
		/// </summary>
		void AssignDirections(InGameGrid grid)
		{
			for (int k = grid.sectors.Length - 1; k >= 0; k--)
			{
				InGame.GridSector sector = grid.sectors[k];
				List<CellPosition> allCellPositionsList = sector.allCellPositionList;

				for (int i = allCellPositionsList.Count - 1; i >= 0; i--)
				{
					for (int g = 0; g < InGameGrid.gravityToFallDir.Length; g++)
					{
						CellPosition cpTo = grid.GlobalGetCellPositionForced(
							allCellPositionsList[i].globalCol + InGameGrid.gravityToFallDir[g].x,
							allCellPositionsList[i].globalRow + InGameGrid.gravityToFallDir[g].y);

						if (cpTo == null)
							continue;

						var cpFrom = grid.GlobalGetCellPositionForced(
							cpTo.globalCol + InGameGrid.gravityToSearchDir[cpTo.gravityDir].x,
							cpTo.globalRow + InGameGrid.gravityToSearchDir[cpTo.gravityDir].y);

						if (cpFrom != null && cpFrom.globalCol == allCellPositionsList[i].globalCol &&
							cpFrom.globalRow == allCellPositionsList[i].globalRow)
						{
							allCellPositionsList[i].fallDir = g;
							allCellPositionsList[i].cpFallTo = cpTo;

							if (cpTo.cell != null)
								break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Waits one frame, then skips filling entirely when gen is null. Fall directions and
		/// generators are set up before any block is placed.
		/// </summary>
		public IEnumerator FillCellPositions(BlockGeneratorCellStrategy gen)
		{
			yield return null;

			if (gen == null)
				yield break;

			AssignDirections(this.g);

			gen.FillRelevantGenerators(this.g);

			// Blocks cannot be looked up until the block model bank provider is present in the
			// scene, so this polls once per frame.
			while (BlockModelBankProvider == null)
				yield return null;

			//obviously, our calculation could break logically and while(true) would never exit, so we define how many tries we go
			//if can't make it out - make the surplus of the cells from random to settled blocks
			var mb = BlockModelBankProvider.modelBank;

			int numTries = 0;

			// Each round rebuilds every block. Cells whose stack holds a randomBlock entry are
			// deferred, so that their random picks can see the fixed blocks already placed around
			// them.
			while(true)
			{
				List<CellPositionModel> randomCells = new List<CellPositionModel>();

				foreach (var cell in this.lvl.InGame.CellPositionModels)
				{
					// The stack is walked in reverse: the last id becomes the base block and each
					// earlier id decorates the current top, so BlockStack[0] ends up last in the
					// decorated chain.
					var reversed = new List<int>(cell.BlockStack);
					reversed.Reverse();
		
					bool isRandom = false;
		
					foreach (var id in reversed)
					{
						var bc = mb.getModelById(id) as BlockModel;
						if (bc == null)
							continue;
						
						if (bc.View == "randomBlock")
						{
							randomCells.Add(cell);
							isRandom = true;
							break;
						}
					}
		
					if(isRandom)
						continue;
		
					foreach (var id in reversed)
					{
						var cp = this.g.GlobalGetCellPositionForced(cell.Column, cell.Row);
						if (cp == null || cp.cell == null)
							continue;
						var bc = mb.getModelById(id) as BlockModel;
						if (bc == null)
							continue;
						var bl = BlockFactory.createBlock(bc);
						if (bl == null)
							continue;
						var topBlock = cp.cell.GetLastDecoratedBlock();
						if (topBlock != null)
							topBlock.setDecoratedBlock(bl);
						else
							cp.cell.SetBlock(bl);
					}
				}
		
				foreach (var cell in randomCells)
				{
					var reversed = new List<int>(cell.BlockStack);
					reversed.Reverse();
		
					foreach (var id in reversed)
					{
						var cp = this.g.GlobalGetCellPositionForced(cell.Column, cell.Row);
						
						if (cp == null || cp.cell == null)
							continue;
		
		
						var bc = mb.getModelById(id) as BlockModel;
						
						if (bc == null)
							continue;
						
						Block bl = null;
						
						if (bc.View == "randomBlock")
						{
							// Starts at a random candidate and walks forward with wrap-around;
							// with 4 models and start 2 it tries 2, 3, 0, 1. It takes the first
							// basic-coloured model that would not complete a line of three, and if
							// none qualifies no block is placed for this entry.
							List<BlockModel> bModels = gen.GetPossibleBlockModels(cp);
							if (bModels != null && bModels.Count > 0)
							{
								int randomIndex = Random.Range(0, bModels.Count);
								int startIndex = randomIndex;
								while (true)
								{
									if (bModels[randomIndex].IsBasicColored()
									    && !SimpleMatch3Check(cp, bModels[randomIndex]))
									{
										bl = this.BlockFactory.createBlock(bModels[randomIndex]);
										break;
									}

									randomIndex++;
									
									if(randomIndex >= bModels.Count)
										randomIndex = 0;
									
									if(randomIndex == startIndex) //no luck
										break;
								}
							}
							else
							{
								//No block would be ok here
								if(bModels == null)
									break;
								// An empty candidate list skips only this entry, while a null list
								// above ends the whole stack for this cell.
								continue;
							}
						}
						else
						{
							bl = this.BlockFactory.createBlock(bc);
						}
						
						if (bl == null)
							continue;
						
						var topBlock = cp.cell.GetLastDecoratedBlock();
						
						if (topBlock != null)
							topBlock.setDecoratedBlock(bl);
						else
							cp.cell.SetBlock(bl);
		
					}
				}
		
				//Now, let's check the matches and possibility of damage
				CoroutineWithData cd = new CoroutineWithData(CoroutineRunner.Instance, CheckPossibleMoves());
				// CheckPossibleMoves ends by yielding its bool, which is read back here through
				// cd.result.
				yield return cd.coroutine;
				bool haveMoves = (bool) cd.result;

				// A round is rejected if a chain already exists or some sector lacks a move. After
				// MAXIMAL_RANDOM_FILL_TRIES rejected rounds the last fill is kept, since the loop
				// breaks before clearing.
				if (CheckPossibleMatches() || !haveMoves)
				{
					yield return null;
					
					numTries++;
					if(numTries >= MAXIMAL_RANDOM_FILL_TRIES)
					{
						DebugConsole.Log("Tried to make field non-damageable at start - no luck", LogType.Warning, true);
						break;
					}

					//if no luck - destroy blocks and go again
					foreach (CellPosition cp in cellPositions)
					{
						// Each position's block is destroyed repeatedly until cell.block reads
						// null, so destroySelf must detach the block from the cell for this loop
						// to end.
						if(cp.cell != null)
							while(cp.cell.block != null)
							{
								cp.cell.block.destroySelf(true);
							}
					}
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// Resets the count and subscribes before starting the calculation, so only an answer to
		/// this request ends the wait, and an event raised during GlobalCalculateShuffles is not
		/// missed. Moves exist only when every sector reported shuffles.
		/// </summary>
		private IEnumerator CheckPossibleMoves()
		{
			bool haveMoves = false;
			
			GridShuffleDataProvider provider = this.ShuffleDataProvider;
			
			sectorsWithShuffles = -1;
			
			provider.GlobalAvailableShufflesChanged += OnGlobalShufflesChanged;
			provider.GlobalCalculateShuffles();

			while (sectorsWithShuffles < 0) yield return null;

			haveMoves = (sectorsWithShuffles == g.sectors.Length);
			
			yield return haveMoves;

		}
		
		/// <summary>
		/// Unsubscribes itself, so each check receives at most one answer.
		/// </summary>
		private void OnGlobalShufflesChanged(int amountOfSectorsWithShuffles)
		{
			ShuffleDataProvider.GlobalAvailableShufflesChanged -= OnGlobalShufflesChanged;
			sectorsWithShuffles = amountOfSectorsWithShuffles;
		}
		
		/// <summary>
		/// True when some chain already exists anywhere on the grid, which the start fill must
		/// avoid.
		/// </summary>
		private bool CheckPossibleMatches()
		{
			BlockChainDamager damager = new BlockChainDamager(inGame);
			
			return damager.CheckBlockChainExistGlobal();
		}

		#region Helpers

		/// <summary>
		/// Returns the midpoint of the bounding box of coordinates with a non-empty CellStack, so
		/// occupied columns 1 to 6 give x 3.5. With nothing occupied, the minimum starts at width
		/// minus 1 and the maximum at 0, giving (width - 1) / 2, for example 4 for width 9.
		/// </summary>
		private Vector2 GetGridCenter(InGameModel inGameModel)
		{
			var xMin = g.globalWidth-1;
			var xMax = 0f;
			var yMin = g.globalHeight-1;
			var yMax = 0f;
			
			for (int x = 0; x < inGameModel.GridWidth; x++)
			for (int y = 0; y < inGameModel.GridHeight; y++)
			{
				var cellPositionModel = inGameModel.GetCellPositionByCoordinates(x, y);
				if (cellPositionModel != null && cellPositionModel.CellStack.Count > 0)
				{
					if (x < xMin) xMin = x;
					if (x > xMax) xMax = x;
					if (y < yMin) yMin = y;
					if (y > yMax) yMax = y;
				}
			}
			return new Vector2(xMin + ((xMax-xMin)/2f), yMin+((yMax-yMin)/2f));
		}

		/// <summary>
		/// Counts, in each direction separately, up to two consecutive neighbours whose block will
		/// link with bm's LinkBit, stopping at the first gap. Two in one direction means placing bm
		/// would end a line of three. One linking neighbour on each side is not counted as a match.
		/// </summary>
		private bool SimpleMatch3Check(CellPosition cp, BlockModel bm)
		{
			for (var sdir = SimpleSearchDirection.left; sdir < SimpleSearchDirection.count; sdir++)
			{
				int matchHowMany = 0;
				switch (sdir)
				{
					case SimpleSearchDirection.left:
						for (int x = cp.globalCol-1; x >= 0 && matchHowMany < 2; x--)
						{
							if ((cellPositions[x, cp.globalRow] != null)
								 && (cellPositions[x, cp.globalRow].cell != null)
								 && (cellPositions[x, cp.globalRow].cell.block != null)
								 && (cellPositions[x, cp.globalRow].cell.block.willLink(bm.LinkBit)))
							{
								matchHowMany++;
							}
							else break;
						}
						break;
					case SimpleSearchDirection.right:
						for (int x = cp.globalCol+1; x < g.globalWidth && matchHowMany < 2; x++)
						{
							if ((cellPositions[x, cp.globalRow] != null)
								 && (cellPositions[x, cp.globalRow].cell != null)
								 && (cellPositions[x, cp.globalRow].cell.block != null)
								 && (cellPositions[x, cp.globalRow].cell.block.willLink(bm.LinkBit)))
							{
								matchHowMany++;
							}
							else break;
						}
						break;
					case SimpleSearchDirection.down:
						for (int y = cp.globalRow-1; y >= 0 && matchHowMany < 2; y--)
						{
							if ((cellPositions[cp.globalCol, y] != null)
								 && (cellPositions[cp.globalCol, y].cell != null)
								 && (cellPositions[cp.globalCol, y].cell.block != null)
								 && (cellPositions[cp.globalCol, y].cell.block.willLink(bm.LinkBit)))
							{
								matchHowMany++;
							}
							else break;
						}
						break;
					case SimpleSearchDirection.up:
						for (int y = cp.globalRow+1; y < g.globalHeight  && matchHowMany < 2; y++)
						{
							if ((cellPositions[cp.globalCol, y] != null)
								 && (cellPositions[cp.globalCol, y].cell != null)
								 && (cellPositions[cp.globalCol, y].cell.block != null)
								 && (cellPositions[cp.globalCol, y].cell.block.willLink(bm.LinkBit)))
							{
								matchHowMany++;
							}
							else break;
						}
						break;
				}

				if (matchHowMany == 2)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
