/*
 * Reads a level XML file, chosen through the file browser or passed as a path, and builds an
 * InGameModel that is loaded into the scene's InGameEditorFacade. MakeInGame first reads the
 * Level/Line/Cell nodes into a grid of XML nodes. It then runs its fill steps in a fixed order:
 * resources from a separate balance XML, block and cell banks cloned from serialized model
 * providers, generation rules, the grid, and win targets. The per-cell flag arrays, dictionaries
 * and id counters are instance fields shared between these steps, so a later step depends on what
 * an earlier one wrote. For example, FillTargets reads the emerald count that FillBlocks
 * accumulates, and PlaceRandomBlocks reads flags set by FillCells and FillBlocks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockGenerator;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.Scripts;
using UnityEngine;


/// <summary>
/// Converts a level file into editor models; each import overwrites the shared per-grid fields
/// below.
/// </summary>
public class TORVORIOImporter : MonoBehaviour {

	[SerializeField] private FileBrowserObject browser;
	/// <summary>
	/// Bank sources; FillBanks clones each model into the level's BlockBank or CellBank with a
	/// fresh id.
	/// </summary>
	[SerializeField] private MonoBehavioursModelProvider[] blocks;
	[SerializeField] private MonoBehavioursModelProvider[] cells;
	/// <summary>
	/// Conveyer providers are used by position: the n-th distinct conveyer_idx in the file uses
	/// conveyers[n], and their models' chains are reset on every import.
	/// </summary>
	[SerializeField] private MonoBehavioursModelProvider[] conveyers;
	/// <summary>
	/// Cloned into the bank as the catch cell, targeting the colorViewMap[7] block.
	/// </summary>
	[SerializeField] private MonoBehavioursModelProvider catchCell;
	/// <summary>
	/// Cloned once per teleport entrance cell, because each entrance stores its own exit
	/// coordinates.
	/// </summary>
	[SerializeField] private MonoBehavioursModelProvider teleportIn;
	[SerializeField] private MonoBehavioursModelProvider movesChange;
	[SerializeField] private MonoBehavioursModelProvider fireflyJar;

	/// <summary>
	/// Maps the numeric color codes used in the XML to block view names that GetBlockModel looks
	/// up; any code missing from the map throws KeyNotFoundException at lookup.
	/// </summary>
	private Dictionary<int, string> colorViewMap;
	private XmlDocument balanceDatabase;
	private Dictionary<int, CellPositionModel> teleportInCellPositionDictionary;
	private Dictionary<int, BlockModel> fireflyJars;
	/// <summary>
	/// Indexed [line, cell]; sized by the number of Line nodes and the longest line.
	/// </summary>
	private XmlNode[,] gridData;
	private List<GenerationRulesModel> genRules;
	private bool hasEmerald;
	private int emeraldCount;
	/// <summary>
	/// These flags share gridData's [line, cell] indexing and are reallocated by InitCellPositions.
	/// FillCells and FillBlocks set them, and PlaceRandomBlocks reads them.
	/// </summary>
	private bool[,] hasGenerator;
	private bool[,] hasBlocker;
	private bool[,] hasBlock;
	/// <summary>
	/// Holds the positive portal index on teleport entrance cells and 0 elsewhere.
	/// </summary>
	private int[,] hasTeleport;
	private bool[,] exists;
	private CellPositionModel[,] cellPositions;

	/// <summary>
	/// Paired tables indexed by the treasure "type" attribute; for example, type 3 gives a bear 4
	/// columns wide and 2 rows high.
	/// </summary>
	private int[] BEAR_TYPE_WIDTH = {1, 2, 2, 4, 3, 6, 4, 8};
	private int[] BEAR_TYPE_HEIGHT = {2, 1, 4, 2, 6, 3, 8, 4};

	/// <summary>
	/// blockId is never reset, so block ids keep rising across imports on the same instance;
	/// FillBanks resets cellId to 0 on each import.
	/// </summary>
	private int cellId = 1000;
	private int blockId = 1000;

	/// <summary>
	/// The balance database is loaded before the browser opens, so it is ready when the selection
	/// callback runs.
	/// </summary>
	public void Import() {
		InitDatabase();
		browser.SelectFile(OnFileSelected);
	}

	private void InitDatabase() {
		balanceDatabase = new XmlDocument();
		balanceDatabase.Load(Application.streamingAssetsPath + "/Match3SpecialBalance.xml");
	}

	/// <summary>
	/// Runs a full import of the same file on every TORVORIOImporter instance found, each loading
	/// its result into the facade.
	/// </summary>
	public static void ImportFromFile(string path) {
		foreach (var obj in Resources.FindObjectsOfTypeAll(typeof(TORVORIOImporter))) {
			var importer = obj as TORVORIOImporter;
			if (importer == null) {
				continue;
			}

			importer.InitDatabase();
			importer.OnFileSelected(path);
		}
	}

	private void OnFileSelected(string path) {
		Debug.Log("Selected file " + path);
		try {
			XmlDocument xmlDoc = new XmlDocument();
			// Without a resolver, the level file's DTD and external entity references are not
			// fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(path);
			string levelId = ExtractLevelId(path);
			
			InGameModel inGame = MakeInGame(xmlDoc, levelId);
			var facade = (InGameEditorFacade) SceneComponentProvider.GetComponent(typeof(InGameEditorFacade));
			facade.LoadInGame(inGame);
		} catch (Exception e) {
			DebugConsole.Log("Error loading your XML file");
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Takes the text after "st" in the file name up to the next "."; for example, ".../st012.xml"
	/// yields "012", and parsing it gives "12", so leading zeros are dropped. A non-numeric part
	/// makes int.Parse throw into OnFileSelected's catch.
	/// </summary>
	private string ExtractLevelId(string path) {
		// IndexOf > 0 means a match at position 0 is ignored; the first "st" in the file name,
		// after the last folder separator, is the one used.
		int nameStart = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\')) + 1;
		if (path.IndexOf("st", nameStart) > 0) {
			int from = path.IndexOf("st", nameStart) + 2;
			int to = path.IndexOf("." , from);
			
			string substr = path.Substring(from, to - from);

			return int.Parse(substr).ToString();
		}
		// This branch searches the whole path, not just the file name, and keeps the "ch" prefix;
		// for example, "levels/ch5.xml" yields "ch5".
		if (path.IndexOf("ch") > 0) {
			int from = path.IndexOf("ch");
			int to = path.IndexOf("." , from);

			return path.Substring(from, to - from);
		}
		
		// An empty id matches no levelBalance node, so FillResources adds nothing.
		return string.Empty;
	}

	private InGameModel MakeInGame(XmlDocument xmlDoc, string levelId) {
		// These are reset because FillBlocks accumulates them and FillTargets reads them.
		hasEmerald = false;
		emeraldCount = 0;
		// The color map must exist before FillBanks, which resolves colorViewMap[7] for the catch
		// cell.
		InitColorMap();

		var levelData = xmlDoc.SelectSingleNode("//root/Level");
		var lines = levelData.SelectNodes("Line");
		// The line count is stored as "width" and the longest line as "height". With 9 Line nodes
		// of up to 7 Cell nodes, gridData is [9, 7], GridHeight is 9 and GridWidth is 7.
		var width = lines.Count;
		var height = 0;
		foreach (var l in lines) {
			var cells = ((XmlNode) l).SelectNodes("Cell");
			if (height < cells.Count) {
				height = cells.Count;
			}
		}

		gridData = new XmlNode[width, height];
		var lineIndex = 0;
		foreach (var l in lines) {
			var cells = ((XmlNode) l).SelectNodes("Cell");
			var cellIndex = 0;
			foreach (var node in cells) {
				gridData[lineIndex, cellIndex] = (XmlNode) node;
				cellIndex++;
			}
			lineIndex++;
		}

		// The chains live on the shared provider models, so they must be emptied before FillCells
		// appends to them.
		foreach (var conveyerViewProvider in conveyers) {
			var conveyerModel = (InGameConveyerModel) conveyerViewProvider.Model;
			conveyerModel.conveyerChain = new List<InGameConveyerModel.RowColPair>();
		}
		
		var inGame = new InGameModel {
			ApiVersion = "2.0",
			GridHeight = width,
			GridWidth = height,
			DifficultLevel = 0,
			IsAdaptivityEnabled = true
		};
		// Order matters: banks must exist before rules and targets look up models by name, and
		// FillGrid must run before FillTargets so the emerald count is complete.
		FillResources(xmlDoc, inGame, levelId);
		FillBanks(inGame);
		FillGenerationRules(xmlDoc, inGame);
		FillGrid(xmlDoc, inGame);
		FillTargets(xmlDoc, inGame);
		
		DebugConsole.Log("Loaded grid data");
		return inGame;
	}

	private void FillResources(XmlDocument xmlDoc, InGameModel inGame,string levelId) {
		
		// Fill resources
		var levelNodes = balanceDatabase.SelectNodes("//root/LevelData/levelBalance");
		// Every node whose levelId matches adds a resource and overwrites the boost amount. When
		// nothing matches, no resource is added.
		foreach (var n in levelNodes) {
			var node = n as XmlNode;
			if (node.Attributes["levelId"].Value != levelId) {
				continue;
			}

			var movesLimit = int.Parse(node.Attributes["movesLimit"].Value);
			var timeLimit = int.Parse(node.Attributes["timeLimit"].Value);
			// A positive moves limit wins; otherwise the level is timed with timeLimit, even if
			// that is 0.
			if (movesLimit > 0) {
				inGame.GameResourceModels.Add(new StepsInGameResourceModel {
					Id = 1000,
					StepCount = movesLimit,
					Type = EditorMaps.InGameResourceModelTypesInverted[typeof(StepsInGameResourceModel)]
				});
			} else {
				inGame.GameResourceModels.Add(new TimesInGameResourceModel {
					Id = 1000,
					Times = timeLimit,
					Type = EditorMaps.InGameResourceModelTypesInverted[typeof(TimesInGameResourceModel)]
				});
			}

			var boostAmount = int.Parse(node.Attributes["TO_LIGHTNING_ENOUGH"].Value);
			inGame.AccumulatableBoostAmount = boostAmount;
		}
	}

	private void FillTargets(XmlDocument xmlDoc, InGameModel inGame) {
		
		// Fill win conditions
		inGame.WinConditionModels = new List<WinConditionModel>();
		int winConditionId = 1000;
		// Collect targets are read from CollectChip1 through CollectChip6, and missing numbers are
		// skipped. Each target's color code goes through colorViewMap to a block in the bank, and
		// target ids count up from 1000.
		for (int i = 1; i <= 6; i++) {
			XmlNode nodeChip = xmlDoc.SelectSingleNode("//root/Level/CollectChip" + i);

			if (nodeChip == null) {
				continue;
			}

			var color = int.Parse(nodeChip.Attributes["CollectChipColor" + i].Value);
			BlockModel block = inGame.GetBlockModel(colorViewMap[color]);
			var winModel = new BlockWinConditionModel {
				Id = winConditionId++,
				MaxTargetProgress = new[] {1f, 1f},
				MinTargetProgress = new float[2],
				Modifications = new List<int>(),
				Required = true,
				TargetBlock = block.Id,
				TargetBlocks = new List<int> {block.Id},
				TargetBlockCount = int.Parse(nodeChip.Attributes["CollectChipCount" + i].Value),
				Type = EditorMaps.WinConditionModelTypesInverted[typeof(BlockWinConditionModel)]
			};
			inGame.WinConditionModels.Add(winModel);
		}
		
		// There is one emerald target, whose count is the number of cells FillBlocks gave an
		// emerald. Double-diamond ground still counts as one.
		if (hasEmerald) {
			BlockModel blockEmerald = inGame.GetBlockModel("emeraldBlockView");
			var winModel = new BlockWinConditionModel {
				Id = winConditionId++,
				MaxTargetProgress = new[] {1f, 1f},
				MinTargetProgress = new float[2],
				Modifications = new List<int>(),
				Required = true,
				TargetBlock = blockEmerald.Id,
				TargetBlocks = new List<int> {blockEmerald.Id},
				TargetBlockCount = emeraldCount,
				Type = EditorMaps.WinConditionModelTypesInverted[typeof(BlockWinConditionModel)]
			};
			inGame.WinConditionModels.Add(winModel);
		}

		// The total of carried chips becomes the target count for the block at colorViewMap[7].
		XmlNode nodeChipPlus = xmlDoc.SelectSingleNode("//root/Level/CarryChips");
		if (nodeChipPlus != null) {
			BlockModel blockEmerald = inGame.GetBlockModel(colorViewMap[7]);
			var winModel = new BlockWinConditionModel {
				Id = winConditionId++,
				MaxTargetProgress = new[] {1f, 1f},
				MinTargetProgress = new float[2],
				Modifications = new List<int>(),
				Required = true,
				TargetBlock = blockEmerald.Id,
				TargetBlocks = new List<int> {blockEmerald.Id},
				TargetBlockCount = int.Parse(nodeChipPlus.Attributes["total"].Value),
				Type = EditorMaps.WinConditionModelTypesInverted[typeof(BlockWinConditionModel)]
			};
			inGame.WinConditionModels.Add(winModel);
		}

		var nodesTreasures = xmlDoc.SelectNodes("//root/Level/Treasures/treasure");
		// One cell target on the bear cell, counting every treasure node, whether or not bear
		// allocation succeeded.
		if (nodesTreasures.Count > 0) {
			CellModel bearCell = inGame.GetCellModel("bear_cell");
			var winModel = new CellWinConditionModel {
				Id = winConditionId++,
				MaxTargetProgress = new[] {1f, 1f},
				MinTargetProgress = new float[2],
				Modifications = new List<int>(),
				Required = true,
				TargetCell = bearCell.Id,
				TargetCells = new List<int> {bearCell.Id},
				TargetCellCount = nodesTreasures.Count,
				Type = EditorMaps.WinConditionModelTypesInverted[typeof(CellWinConditionModel)]
			};
			inGame.WinConditionModels.Add(winModel);
		}
	}

	private void FillGenerationRules(XmlDocument xmlDoc, InGameModel inGame) {
		
		// Fill generation rules
		int genRuleId = 1000;
		genRules = new List<GenerationRulesModel>();
		// Special chips take their share of the probability still unclaimed. With CarryChips
		// chance 20, the rule gets 0.2 and totalChance becomes 0.2. A TrashChips chance of 50 then
		// gets 0.5 × 0.8 = 0.4, and totalChance becomes 0.6.
		float totalChance = 0f;
		
		XmlNode nodeChipPlus = xmlDoc.SelectSingleNode("//root/Level/CarryChips");
		if (nodeChipPlus != null) {
			XmlNode chip = nodeChipPlus;
			if (chip.Attributes["chance"] != null) {
				BlockModel blockPlus = inGame.GetBlockModel(colorViewMap[7]);
				// A missing "max" attribute becomes -1 in MaxOnGrid.
				int chipMax = chip.Attributes["max"] != null ? int.Parse(chip.Attributes["max"].Value) : -1;
				int chipChance = int.Parse(nodeChipPlus.Attributes["chance"].Value);
				// Setting 100 to 99 keeps a 0.01 remainder, so colored chips with a probability
				// attribute don't get a zero chance.
				if (chipChance == 100) {
					chipChance = 99;
				}

				var genRuleModel = new GenerationRulesModel {
					BlockCompatibilityMask = 2,
					Blocks = new List<int> {blockPlus.Id},
					Chance = (chipChance/100f) * (1f - totalChance),
					Id = genRuleId++,
					LayerId = 1,
					MaxOnGrid = chipMax,
					MinOnGrid = -1
				};
				genRules.Add(genRuleModel);
				totalChance += (chipChance/100f) * (1f - totalChance);
			}
		}
		XmlNode nodeChipTrash = xmlDoc.SelectSingleNode("//root/Level/TrashChips");
		if (nodeChipTrash != null) {
			XmlNode chip = nodeChipTrash;
			if (chip.Attributes["chance"] != null) {
				BlockModel blockTrash = inGame.GetBlockModel("pearl");
				int chipMax = chip.Attributes["max"] != null ? int.Parse(chip.Attributes["max"].Value) : -1;
				int chipChance = int.Parse(nodeChipTrash.Attributes["chance"].Value);
				if (chipChance == 100) {
					chipChance = 99;
				}

				var genRuleModel = new GenerationRulesModel {
					BlockCompatibilityMask = 2,
					Blocks = new List<int> {blockTrash.Id},
					Chance = (chipChance/100f) * (1f - totalChance),
					Id = genRuleId++,
					LayerId = 1,
					MaxOnGrid = chipMax,
					MinOnGrid = -1
				};
				genRules.Add(genRuleModel);
				totalChance += (chipChance/100f) * (1f - totalChance);
			}
		}

		var nodeChips = xmlDoc.SelectNodes("//root/Level/ChipSet/chip");
		foreach (var c in nodeChips) {
			var chip = c as XmlNode;
			var _block = inGame.GetBlockModel(colorViewMap[int.Parse(chip.Attributes["number"].Value)]);
			// Without a probability attribute, a chip gets an even 1/count share that ignores
			// totalChance. With one, for example probability 100, totalChance 0.6 and 3 chips, it
			// gets 1 × 0.4 / 3 ≈ 0.133.
			float _chance = (float)(1.0 / nodeChips.Count);
			if (chip.Attributes["probability"] != null) {
				_chance = int.Parse(chip.Attributes["probability"].Value) / 100f * (1f - totalChance) / nodeChips.Count;
			}

			var genRuleModel = new GenerationRulesModel {
				BlockCompatibilityMask = 1,
				Blocks = new List<int> {_block.Id},
				Chance = _chance,
				Id = genRuleId++,
				LayerId = 1,
				MaxOnGrid = -1,
				MinOnGrid = -1
			};
			genRules.Add(genRuleModel);
		}
		
		// Filling blockGenerator rules
		List<int> ids = new List<int>();
		foreach (var r in genRules) {
			ids.Add(r.Id);
		}
		// The rule ids go on the single generator model in the cell bank, which every generator
		// cell references by id.
		var blockGenerator = (BlockGeneratorCellModel) inGame.GetCellModel(typeof(BlockGeneratorCellModel));
		blockGenerator.GenerationRules = ids;
		inGame.GenerationRulesModels = genRules;
	}

	private void FillBanks(InGameModel inGame) {

		inGame.BlockBank = new List<BlockModel>();
		// Null entries in the blocks array are skipped; cells and catchCell entries are not
		// null-checked.
		for (var i = 0; i < blocks.Length; i++) {
			if (blocks[i] == null) {
				continue;
			}

			var block = (BlockModel) ((BlockModel) blocks[i].GetModel(typeof(BlockModel))).Clone();
			block.Id = blockId++;
			inGame.BlockBank.Add(block);
		}

		inGame.CellBank = new List<CellModel>();
		cellId = 0;
		for (var i = 0; i < cells.Length; i++) {
			var cell = (CellModel) ((CellModel) cells[i].GetModel(typeof(CellModel))).Clone();
			cell.Id = cellId++;
			inGame.CellBank.Add(cell);
		}

		// The catch cell is added last, after all other cells, with the next cellId.
		var cellCatch = (BlockCatchCellModel)((CellModel) catchCell.GetModel(typeof(CellModel))).Clone();
		// This requires the colorViewMap[7] block to already be in BlockBank, which is why blocks
		// are banked first.
		cellCatch.TargetBlock = inGame.GetBlockModel(colorViewMap[7]).Id;
		cellCatch.Id = cellId++;
		inGame.CellBank.Add(cellCatch);
	}

	private void InitColorMap() {
		colorViewMap = new Dictionary<int, string>();
		colorViewMap[0] = "redBlock";
		colorViewMap[1] = "greenBlock";
		colorViewMap[2] = "blueBlock";
		colorViewMap[3] = "yellowBlock";
		colorViewMap[4] = "purpleBlock";
		colorViewMap[5] = "cyanBlock";
		colorViewMap[6] = "pearl"; // trash chip
		colorViewMap[7] = "jb_thing1"; // chip plus
		colorViewMap[16] = "fireflyBlockView"; // firefly
		colorViewMap[33] = "fireworkBlockView"; // fireworks
		colorViewMap[34] = "bigBombBlockView"; //big bomb
		colorViewMap[35] = "tntBombBlockView"; // tnt bomb
		colorViewMap[36] = "bigTntBombBlockView"; // big tnt bomb
		colorViewMap[37] = "multicolorBlock"; // multicolor bomb
	}
	
	private void FillGrid(XmlDocument xmlDoc, InGameModel inGame) {
		// Order matters here too. Bear areas must be placed before FillCells asks GetBearCell for
		// them, InitCellPositions allocates the arrays the others write, and PlaceRandomBlocks
		// needs every flag set by FillCells and FillBlocks.
		FillRandomBears(xmlDoc, inGame);
		InitCellPositions(inGame);
		FillCells(xmlDoc, inGame);
		FillBlocks(xmlDoc, inGame);

		PlaceRandomBlocks(inGame);

		// Normalize runs once every conveyer chain has been fully filled in by FillCells.
		foreach (var conveyerModel in inGame.Conveyers) {
			conveyerModel.Normalize();
		}
	}

	private void FillBlocks(XmlDocument xmlDoc, InGameModel inGame) {
		
		// Cells with the same count_fm share one MovesChangeBlockModel. For example, two cells
		// with 3 reuse one bank block, and a cell with 5 gets a second one. The cache is local, so
		// each import starts empty.
		Dictionary<int, BlockModel> movesChangeModels = new Dictionary<int, BlockModel>();
		for (int c = 0; c < gridData.GetLength(0); c++) {
			for (int r = 0; r < gridData.GetLength(1); r++) {
				var cellPos = cellPositions[c, r];
				var node = gridData[c, r];
				bool isEmpty = false;
				// A box marks the cell as blocked; BOX_EMPTY also means no content block is placed
				// under the box.
				if (node.Attributes["box"] != null) {
					if (node.Attributes["box"].Value == "BOX_EMPTY") {
						isEmpty = true;
					}
					hasBlocker[c, r] = true;
				}

				if (node.Attributes["locks"] != null || node.Attributes["isChipsFountain"] != null) {
					hasBlocker[c, r] = true;
				}

				// A fountain cell holds only the bucket block, and its ice, ground and other
				// layers are not read.
				if (node.Attributes["isChipsFountain"] != null) {
					cellPos.BlockStack.Add(inGame.GetBlockModel("torvorio_bucket").Id);
					continue;
				}

				bool isIceCell = false;
				if (node.Attributes["ice"] != null) {
					isIceCell = true;
				}
				
				// Content is pushed first, so in the BlockStack list it comes before the box,
				// chain, ice and ground layers added below.
				if (!isEmpty) {
					if (node.Attributes["color"] != null) {
						var color = int.Parse(node.Attributes["color"].Value);
						// Color 8 needs count_fm; without it, the code falls through to
						// colorViewMap[8], which is not in the map.
						if (color == 8 && node.Attributes["count_fm"] != null) {
							int count_fm = int.Parse(node.Attributes["count_fm"].Value);
							if (movesChangeModels.ContainsKey(count_fm)) {
								BlockModel model = movesChangeModels[count_fm];
								cellPos.BlockStack.Add(model.Id);
							} else {
								var model =
									(MovesChangeBlockModel) ((BlockModel) movesChange.GetModel(typeof(BlockModel))).Clone();
								model.Id = blockId++;
								model.MovesChange = count_fm;
								inGame.BlockBank.Add(model);
								cellPos.BlockStack.Add(model.Id);
								movesChangeModels.Add(count_fm, model);
							}
						} else {
							cellPos.BlockStack.Add(inGame.GetBlockModel(colorViewMap[color]).Id);
						}
						hasBlock[c, r] = true;
					}
					else if (node.Attributes["isCow"] != null) {
						int count = int.Parse(node.Attributes["isCow"].Value);
						// An isCow count of 0 uses the bank's own fireflyJar block. Other counts
						// get one clone per distinct life count, cached in fireflyJars.
						if (count == 0) {
							cellPos.BlockStack.Add(inGame.GetBlockModel("fireflyJar").Id);
						} else {
							if (!fireflyJars.ContainsKey(count)) {
								var model = inGame.GetBlockModel("fireflyJar").Clone() as FireflyJarBlockModel;
								model.Id = blockId++;
								model.LifeCount = count;
								inGame.BlockBank.Add(model);
								fireflyJars[count] = model;
							}
							cellPos.BlockStack.Add(fireflyJars[count].Id);
						}
						
						hasBlock[c, r] = true;
					} else if (hasBlocker[c, r] || isIceCell) {
						cellPos.BlockStack.Add(inGame.GetBlockModel("randomBlock").Id);
						hasBlock[c, r] = true;
					}
				}

				if (node.Attributes["box"] != null) {
					var level = int.Parse(node.Attributes["box_level"].Value);
					// The block name is built from the level; for example, box_level 2 looks up
					// "jb_box2". A box without box_level makes the attribute access throw.
					cellPos.BlockStack.Add(inGame.GetBlockModel("jb_box" + level).Id);
				}
				
				if (node.Attributes["locks"] != null) {
					var level = int.Parse(node.Attributes["locks"].Value);
					cellPos.BlockStack.Add(inGame.GetBlockModel("jb_chain" + level).Id);
				}

				if (node.Attributes["ice"] != null) {
					var level = int.Parse(node.Attributes["ice"].Value);
					
					cellPos.BlockStack.Add(inGame.GetBlockModel("iceBlock"+level).Id);
				}

				if (node.Attributes["ground"] != null) {
					var ground = node.Attributes["ground"].Value;
					// Ground layers are pushed in a fixed order. GROUND_WITH_DIAMONDS gives earth
					// level 1 and then an emerald. GROUND_WITH_STONES_AND_DIAMONDS gives an
					// emerald and then earth level 2. GROUND_EMPTY gives only earth level 1.
					if (ground == "GROUND_EMPTY" || ground == "GROUND_WITH_DIAMONDS" ||
					    ground == "GROUND_WITH_DOUBLE_DIAMONDS") {
						cellPos.BlockStack.Add(inGame.GetBlockModel("earthBlockView", 1).Id);
					}

					if (ground == "GROUND_WITH_DIAMONDS" || ground == "GROUND_WITH_DOUBLE_DIAMONDS" ||
					    ground == "GROUND_WITH_STONES_AND_DIAMONDS" ||
					    ground == "GROUND_WITH_STONES_AND_DOUBLE_DIAMONDS") {
						cellPos.BlockStack.Add(inGame.GetBlockModel("emeraldBlockView").Id);
						hasEmerald = true;
						emeraldCount++;
						// An emerald counts as content, so no random block is added to this cell
						// later.
						hasBlock[c, r] = true;
					}
					
					if (ground == "GROUND_WITH_STONES" || ground == "GROUND_WITH_STONES_AND_DIAMONDS" ||
					    ground == "GROUND_WITH_STONES_AND_DOUBLE_DIAMONDS") {
						cellPos.BlockStack.Add(inGame.GetBlockModel("earthBlockView", 2).Id);
					}
				}
			}
		}
	}

	private void FillCells(XmlDocument xmlDoc, InGameModel inGame) {
		Dictionary<int, TeleportInCellModel> teleportCells = new Dictionary<int, TeleportInCellModel>();
		Dictionary<int, CellPositionModel> teleportOuts = new Dictionary<int, CellPositionModel>();
		
		int c, r;

		List<int> conveyerIds = new List<int>();
		// The first pass collects distinct conveyer_idx values in first-seen order. For example,
		// if 5 is seen before 2, conveyer 5 uses conveyers[0] and conveyer 2 uses conveyers[1].
		for (c = 0; c < gridData.GetLength(0); c++) {
			for (r = 0; r < gridData.GetLength(1); r++) {
				var node = gridData[c, r];
				if (node.Attributes["conveyer_idx"] != null) {
					var conveyerIdx = int.Parse(node.Attributes["conveyer_idx"].Value);
					if (!conveyerIds.Contains(conveyerIdx)) {
						conveyerIds.Add(conveyerIdx);
					}
				}
			}
		}
		
		for (c = 0; c < gridData.GetLength(0); c++) {
			for (r = 0; r < gridData.GetLength(1); r++) {
				var cellPos = cellPositions[c, r];
				var node = gridData[c, r];
				var row = cellPos.Row;
				var col = cellPos.Column;
				
				// A bear cell is added only at the corner position that FillRandomBears stored for
				// that bear.
				BearCellModel bear = GetBearCell(cellPos.Row, cellPos.Column, inGame);
				if (bear != null) {
					cellPos.CellStack.Add(bear.Id);
				}

				bool exists = false;
				if (node.Attributes["exists"] != null) {
					if (node.Attributes["exists"].Value == "true") {
						exists = true;
					}
				}

				bool isWater = false;
				if (node.Attributes["isWater"] != null) {
					if (node.Attributes["isWater"].Value == "true") {
						isWater = true;
					}
				}

				// Walls are added before the existence check, so missing and water cells can still
				// carry walls.
				if (node.Attributes["wall_top"] != null) {
					if (node.Attributes["wall_top"].Value == "true") {
						var cell = FindWallCellModel(1, inGame);
						cellPos.CellStack.Add(cell.Id);
					}
				}
				if (node.Attributes["wall_right"] != null) {
					if (node.Attributes["wall_right"].Value == "true") {
						var cell = FindWallCellModel(2, inGame);
						cellPos.CellStack.Add(cell.Id);
					}
				}

				if (node.Attributes["conveyer_idx"] != null) {
					int conveyerId = int.Parse(node.Attributes["conveyer_idx"].Value);
					conveyerId = conveyerIds.IndexOf(conveyerId);
					
					int sequenceIdx = int.Parse(node.Attributes["conveyer_step"].Value);
					var conveyerModel = (InGameConveyerModel) conveyers[conveyerId].Model;

					// The chain is padded with nulls up to the step index, so steps can arrive in
					// any order. Step 4 on an empty chain adds five slots and fills the last.
					while (sequenceIdx > conveyerModel.conveyerChain.Count - 1) {
						conveyerModel.conveyerChain.Add(null);
					}
					conveyerModel.conveyerChain[sequenceIdx] = new InGameConveyerModel.RowColPair(cellPos.Column, cellPos.Row);
				}

				// Cells that are missing, water, or conveyer belts without conveer_is_tile="true"
				// get no base cell and stay false in exists. That blocks them from the flood in
				// PlaceRandomBlocks.
				if (!exists || isWater || (node.Attributes["conveyer_idx"] != null &&
				                           (node.Attributes["conveer_is_tile"] == null ||
				                            node.Attributes["conveer_is_tile"].Value == "false"))) {
					continue; // skipping non existent cell;
				}
				
				this.exists[c, r] = true;
				cellPos.CellStack.Add(inGame.GetCellModel("simple cell").Id);

				bool isGenerator = false;
				if (node.Attributes["isBornPoint"] != null) {
					if (node.Attributes["isBornPoint"].Value == "true") {
						isGenerator = true;
					}
				}
				
				if (isGenerator) {
					hasGenerator[c, r] = true;
					cellPos.CellStack.Add(
						inGame.GetCellModel(typeof(BlockGeneratorCellModel)).Id);
				}

				bool isCatch = false;
				if (node.Attributes["isExitPoint"] != null) {
					if (node.Attributes["isExitPoint"].Value == "true") {
						isCatch = true;
					}
				}

				if (isCatch) {
					cellPos.CellStack.Add(inGame.GetCellModel(typeof(BlockCatchCellModel)).Id);
				}
				
				var iceLevel = 0;
				if (node.Attributes["tunerGround"] != null) {
					iceLevel = int.Parse(node.Attributes["tunerGround"].Value);
				}
				
				if (iceLevel == 1) {
					cellPos.CellStack.Add(
						inGame.GetCellModel("jb_ice1").Id);
				}

				if (iceLevel == 2) {
					cellPos.CellStack.Add(
						inGame.GetCellModel("jb_ice2").Id);
				}

				// A positive portal_idx marks an exit and a negative one marks the entrance with
				// the same absolute value. The pair is linked whichever comes first. If exit 3 is
				// seen first it waits in teleportOuts, and if entrance -3 is seen first its model
				// waits in teleportCells until the exit fills its coordinates in.
				if (node.Attributes["portal_idx"] != null) {
					int idx = int.Parse(node.Attributes["portal_idx"].Value);
					if (idx > 0) {
						if (teleportCells.ContainsKey(idx)) {
							teleportCells[idx].TeleportOutColumn = cellPos.Column;
							teleportCells[idx].TeleportOutRow = cellPos.Row;
						} else {
							teleportOuts.Add(idx, cellPos);
						}
						cellPos.CellStack.Add(inGame.GetCellModel("teleport_out").Id);
						// Exits are recorded by index for PlaceRandomBlocks; a second exit with
						// the same index makes Add throw.
						teleportInCellPositionDictionary.Add(idx, cellPos);
					} else {
						idx = Mathf.Abs(idx);
						var model = (TeleportInCellModel) ((CellModel) teleportIn.GetModel(typeof(CellModel))).Clone();
						model.Id = cellId++;
						if (teleportOuts.ContainsKey(idx)) {
							var pair = teleportOuts[idx];
							model.TeleportOutColumn = pair.Column;
							model.TeleportOutRow = pair.Row;
						} else {
							teleportCells.Add(idx, model);
						}

						inGame.CellBank.Add(model);
						cellPos.CellStack.Add(model.Id);
						// hasTeleport stores the positive index, which PlaceRandomBlocks uses to
						// jump to the exit.
						hasTeleport[c, r] = idx;
					}
				}
			}
		}
		
		foreach (var conveyerProvider in conveyers) {
			var conveyerModel = (InGameConveyerModel) conveyerProvider.Model;
			// Only conveyers that received at least one step become part of the level.
			if (conveyerModel.conveyerChain.Count > 0) {
				inGame.Conveyers.Add(conveyerModel);
			}
		}
	}

	private void InitCellPositions(InGameModel inGame) {
		// This resets every per-grid field for the new level, including the firefly jar cache used
		// by FillBlocks.
		hasGenerator = new bool[gridData.GetLength(0), gridData.GetLength(1)];
		hasBlocker = new bool[gridData.GetLength(0), gridData.GetLength(1)];
		hasBlock = new bool[gridData.GetLength(0), gridData.GetLength(1)];
		exists = new bool[gridData.GetLength(0), gridData.GetLength(1)];
		cellPositions = new CellPositionModel[gridData.GetLength(0), gridData.GetLength(1)];
		hasTeleport = new int[gridData.GetLength(0), gridData.GetLength(1)];
		teleportInCellPositionDictionary = new Dictionary<int, CellPositionModel>();
		fireflyJars = new Dictionary<int, BlockModel>();
		for (int c = 0; c < gridData.GetLength(0); c++) {
			for (int r = 0; r < gridData.GetLength(1); r++) {
				hasGenerator[c, r] = hasBlocker[c, r] = hasBlock[c, r] = exists[c, r] = false;
				
				var pos = new CellPositionModel {
					BlockStack = new List<int>(),
					CellStack = new List<int>(),
					Column = r,
					Row = gridData.GetLength(0) - c - 1,
					Id = InGameModel.getCellPositionModelIdByCoordinates(r, c, gridData.GetLength(1)),
					SectorIDs = new List<int>()
				};
				
				// Positions are added in line-major order, one per grid slot, including slots for
				// missing cells.
				inGame.CellPositionModels.Add(pos);

				cellPositions[c, r] = pos;
			}
		}
	}

	/// <summary>
	/// Runs a breadth-first flood from generator cells toward higher line indices and gives a
	/// random block to every reached cell that has no block yet.
	/// </summary>
	private void PlaceRandomBlocks(InGameModel inGame) {
		
		// Bear gravity
		var bearMap = new int[gridData.GetLength(0), gridData.GetLength(1)];
		for (int r = 0; r < gridData.GetLength(0); r++) {
			for (int c = 0; c < gridData.GetLength(1); c++) {
				bearMap[r, c] = 0;
			}
		}

		var openBearPositions = new int[gridData.GetLength(0) * gridData.GetLength(1)];
		var openBearHeadPointer = 0;
		var openBearTailPointer = 0;

		var lowestRow = gridData.GetLength(0) - 1;
		
		for (int r = 0; r < gridData.GetLength(0); r++) {
			for (int c = 0; c < gridData.GetLength(1); c++) {
				if (hasGenerator[r, c]) {
					bearMap[r, c] = 1;
					openBearPositions[openBearTailPointer++] = r * 100 + c; // r * 100 +c : simple encoding to r, c
				}
			}
		}

		while (openBearHeadPointer < openBearTailPointer) {
			var r = openBearPositions[openBearHeadPointer] / 100;
			var c = openBearPositions[openBearHeadPointer] % 100;

			if (hasTeleport[r, c] > 0) {
				var outPos = teleportInCellPositionDictionary[hasTeleport[r, c]];
				bearMap[lowestRow - outPos.Row, outPos.Column] = 1;
				openBearPositions[openBearTailPointer++] = (lowestRow - outPos.Row) * 100 + outPos.Column;
			} else {
				// This checks the three cells on the next line: diagonal left, straight below and
				// diagonal right. Each is reached only if it exists and is not blocked.
				for (int cc = c - 1; cc <= c + 1; cc++) {
					var rr = r + 1;
					if (rr < 0 || rr >= gridData.GetLength(0) || cc < 0 || cc >= gridData.GetLength(1) || hasBlocker[rr, cc] || !exists[rr, cc]) {
						continue;
					}

					if (bearMap[rr, cc] == 0) {
						bearMap[rr, cc] = 1;
						openBearPositions[openBearTailPointer++] = 100 * (rr) + cc;
					}
				}

				// The flood then drops straight down past missing cells to the first existing one.
				// It stops there even when that cell is blocked, and enqueues it only if it is
				// unblocked.
				for (int rr = r + 1; rr < gridData.GetLength(0); rr++) {
					if (exists[rr, c]) {
						if (!hasBlocker[rr, c] && bearMap[rr, c] == 0) {
							bearMap[rr, c] = 1;
							openBearPositions[openBearTailPointer++] = 100 * (rr) + c;
						}
						break;
					}
				}
			}
			openBearHeadPointer++;
		}

		for (int r = 0; r < gridData.GetLength(0); r++) {
			for (int c = 0; c < gridData.GetLength(1); c++) {
				// Reached cells include the generator cells themselves, so they also get a random
				// block unless they already have content.
				if (bearMap[r, c] == 1 && !hasBlock[r, c]) {
					cellPositions[r, c].BlockStack.Add(inGame.GetBlockModel("randomBlock").Id);
				}
			}
		}
	}

	private void FillRandomBears(XmlDocument xmlDoc, InGameModel inGame) {
		var nodesTreasures = xmlDoc.SelectNodes("//root/Level/Treasures/treasure");
		var bearAreas = new List<BearCellAreaModel>(nodesTreasures.Count);
		try {
			foreach (var n in nodesTreasures) {
				var node = new BearCellAreaModel();
				
				var treasure = n as XmlNode;
				var bearType = int.Parse(treasure.Attributes["type"].Value);
				// A treasure type outside 0..7 throws here and cancels all bear placement.
				node.BearWidth = BEAR_TYPE_WIDTH[bearType];
				node.BearHeight = BEAR_TYPE_HEIGHT[bearType];
				
				var areas = treasure.SelectNodes("areal");
				foreach (var a in areas) {
					var area = a as XmlNode;
					node.AllowedCols.Add(int.Parse(area.Attributes["x"].Value));
					// Area y values are flipped into model rows; with GridHeight 9, y 0 becomes
					// row 8.
					node.AllowedRows.Add(inGame.GridHeight - 1 - int.Parse(area.Attributes["y"].Value));
				}
				
				bearAreas.Add(node);
			}
		} catch (Exception e) {
			// A malformed treasure logs an error and leaves BearAreas unset, so FillCells places
			// no bear cells.
			Debug.LogException(e);
			return;
		}

		if (bearAreas.Count == 0) {
			return;
		}
		
		int attempts;
		BearCellAllocator.Allocation[] allocations =
			BearCellAllocator.GetSomeAllocation(bearAreas.ToArray(), inGame.GridWidth, 50, out attempts);

		// If allocation fails, BearAreas stays unset, so no bear cells are placed.
		if (allocations == null) {
			Debug.LogError("Failed to allocate bears, attempts: " + attempts);
			return;
		}
		
		Debug.Log("Bears allocated, attempt: " + attempts);
		inGame.BearAreas = bearAreas;

		for (int i = 0; i < allocations.Length; i++) {
			int bearRow, bearCol;
			// Each allocation's top-left corner becomes the bear's anchor, which GetBearCell
			// compares against each cell position.
			allocations[i].GetLeftMostTopMostCoords(inGame.GridWidth, out bearCol, out bearRow);
			inGame.BearAreas[i].BearCol = bearCol;
			inGame.BearAreas[i].BearRow = bearRow;
		}
	}

	/// <summary>
	/// Returns the bank bear model sized for the bear anchored at this row and column. It returns
	/// null for any other position or when no bears exist, and the first matching bear wins.
	/// </summary>
	private BearCellModel GetBearCell(int r, int c, InGameModel inGame) {
		if (inGame.BearAreas.Count > 0) {
			int bearWidth = -1;
			int bearHeight = -1;
			for (int bearId = 0; bearId < inGame.BearAreas.Count; bearId++) {
				if (inGame.BearAreas[bearId].BearRow == r && inGame.BearAreas[bearId].BearCol == c) {
					bearWidth = inGame.BearAreas[bearId].BearWidth;
					bearHeight = inGame.BearAreas[bearId].BearHeight;
					break;
				}
			}

			if (bearWidth > 0) {
				Debug.Log("Getting bear at r: " + r + " c: " + c);
				return FindBearCellModel(bearWidth, bearHeight, inGame);
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns the first bear cell in the bank with exactly this width and height. It throws if
	/// there is none, which aborts the import in OnFileSelected.
	/// </summary>
	private BearCellModel FindBearCellModel(int width, int height, InGameModel inGame) {
		foreach (var cellModel in inGame.CellBank) {
			var bearCellModel = cellModel as BearCellModel;
			if (bearCellModel == null) {
				continue;
			}

			if (bearCellModel.width == width && bearCellModel.height == height) {
				return bearCellModel;
			}
		}

		throw new Exception("Parsed bear but not model in bank");
	}
	
	/// <summary>
	/// Returns the first wall cell in the bank whose shuffleLockBit equals lockbit (1 for a top
	/// wall, 2 for a right wall), or null when none matches.
	/// </summary>
	private WallCellModel FindWallCellModel(int lockbit, InGameModel inGame) {
		foreach (var cellModel in inGame.CellBank) {
			var wallModel = cellModel as WallCellModel;
			if (wallModel == null) {
				continue;
			}
            
			if (wallModel.shuffleLockBit == lockbit) {
				return wallModel;
			}
		}
		
		return null;
	}
}
