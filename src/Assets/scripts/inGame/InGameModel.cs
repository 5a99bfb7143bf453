using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.scripts.inGame.blockGenerator;
using GEM;

namespace Assets.scripts.inGame
{
	/// <summary>
	/// A level board: its size, the cell positions with their cell and block stacks (ids into the
	/// cell and block banks), the generation rules, the in-game resources and the win conditions,
	/// plus the optional hints, events, bears, tunnel, arising blocks, queues, conveyers and spawn
	/// cells. Plain fields are read and written by their ModelField names; the banks and sections by
	/// InGameModelJsonStrategy.
	/// </summary>
	[Serializable]
	public class InGameModel : BaseModel
	{
		public InGameModel()
		{
			Name = string.Empty;
			ApiVersion = string.Empty;

			CellPositionModels = new List<CellPositionModel>();
			CellBank = new List<CellModel>();
			BlockBank = new List<BlockModel>();
			GameResourceModels = new List<InGameResourceModel>();
			WinConditionModels = new List<WinConditionModel>();
			GenerationRulesModels = new List<GenerationRulesModel>();

			Hints = new List<InGameHintModel>();
			Events = new List<InGameEventModel>();
			BearAreas = new List<BearCellAreaModel>();
			Queues = new GenerationQueuesModel();
			Conveyers = new List<InGameConveyerModel>();
			SpawnCellPositions = new List<SpawnCellPositionModel>();
		}

		[ModelField("name")]
		public string Name { get; set; }

		[ModelField("apiVersion")]
		public string ApiVersion { get; set; }

		[ModelField("gridWidth")]
		public int GridWidth { get; set; }

		[ModelField("gridHeight")]
		public int GridHeight { get; set; }

		[ModelField("difficultLevel")]
		public int DifficultLevel { get; set; }

		/// <summary>
		/// The amulet (accumulatable boost) charge of the level; 0 means none.
		/// </summary>
		[ModelField("accumulatableBoostAmount")]
		public int AccumulatableBoostAmount { get; set; }

		[ModelField("isAdaptivityEnabled")]
		public bool IsAdaptivityEnabled { get; set; }

		[ModelField("nightModeOn")]
		public bool _NightModeOn { get; set; }

		/// <summary>
		/// The wind animation mode; 0 turns the wind off.
		/// </summary>
		[ModelField("windAnimation")]
		public int WindAnimation { get; set; }

		[ModelField("disableFlyThroughHoles")]
		public bool DisableFlyThroughHoles { get; set; }

		[ModelField("sectorTransitionThreshold")]
		public int SectorTransitionThreshold { get; set; }

		[ModelField("maxSameInColumn")]
		public int MaxSameInColumn { get; set; }

		[ModelField("limitTargetGeneration")]
		public bool LimitTargetGeneration { get; set; }

		public List<CellPositionModel> CellPositionModels { get; set; }
		public List<CellModel> CellBank { get; set; }
		public List<BlockModel> BlockBank { get; set; }
		public List<InGameResourceModel> GameResourceModels { get; set; }
		public List<WinConditionModel> WinConditionModels { get; set; }
		public List<GenerationRulesModel> GenerationRulesModels { get; set; }

		public List<InGameHintModel> Hints { get; set; }
		public List<InGameEventModel> Events { get; set; }
		public List<BearCellAreaModel> BearAreas { get; set; }
		public InGameTunnelModel Tunnel { get; set; }
		public InGameArisingModel ArisingModel { get; set; }
		public GenerationQueuesModel Queues { get; set; }
		public List<InGameConveyerModel> Conveyers { get; set; }
		public List<SpawnCellPositionModel> SpawnCellPositions { get; set; }

		/// <summary>
		/// A level is timed when one of its resources is time.
		/// </summary>
		public bool IsTimed
		{
			get
			{
				for (int i = 0; i < GameResourceModels.Count; i++)
				{
					if (GameResourceModels[i] is TimesInGameResourceModel)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Cell position ids are row-major: column 2, row 3 on a width of 5 gives 17.
		/// </summary>
		public static int getCellPositionModelIdByCoordinates(int column, int row, int width)
		{
			return row * width + column;
		}

		public CellPositionModel GetCellPositionByCoordinates(int column, int row)
		{
			return CellPositionModels.Find(cp => cp.Column == column && cp.Row == row);
		}

		/// <summary>
		/// The first block of the bank with this view; with lifeCount given, also with that life.
		/// </summary>
		public BlockModel GetBlockModel(string view, int lifeCount = -1)
		{
			return BlockBank.Find(b => b.View == view && (lifeCount < 0 || b.LifeCount == lifeCount));
		}

		public CellModel GetCellModel(string view)
		{
			return CellBank.Find(c => c.View == view);
		}

		public CellModel GetCellModel(Type cellModelType)
		{
			return CellBank.Find(c => cellModelType.IsInstanceOfType(c));
		}

		/// <summary>
		/// Looks the id up in the bank that holds models of type T.
		/// </summary>
		public T GetModelById<T>(int id) where T : BaseModel
		{
			foreach (IEnumerable<BaseModel> bank in new IEnumerable<BaseModel>[] { CellBank, BlockBank, GenerationRulesModels, WinConditionModels, GameResourceModels, CellPositionModels })
			{
				foreach (BaseModel model in bank)
				{
					if (model is T && model.Id == id)
					{
						return (T)model;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The win conditions that give the stars: the score conditions, in the level's order.
		/// </summary>
		public List<int> getStarWinConditionsId(CommonGEModelManager geModelManager)
		{
			List<int> ids = new List<int>();
			for (int i = 0; i < WinConditionModels.Count; i++)
			{
				if (WinConditionModels[i] is ScoreWinConditionModel)
				{
					ids.Add(WinConditionModels[i].Id);
				}
			}
			return ids;
		}

		/// <summary>
		/// Lists, banks and sections are copied so the clone can be changed without touching this
		/// board; the models in the banks are shared.
		/// </summary>
		public override object Clone()
		{
			InGameModel clone = (InGameModel)base.Clone();
			clone.CellPositionModels = new List<CellPositionModel>(CellPositionModels);
			clone.CellBank = new List<CellModel>(CellBank);
			clone.BlockBank = new List<BlockModel>(BlockBank);
			clone.GameResourceModels = new List<InGameResourceModel>(GameResourceModels);
			clone.WinConditionModels = new List<WinConditionModel>(WinConditionModels);
			clone.GenerationRulesModels = new List<GenerationRulesModel>(GenerationRulesModels);
			clone.Hints = new List<InGameHintModel>(Hints);
			clone.Events = new List<InGameEventModel>(Events);
			clone.BearAreas = new List<BearCellAreaModel>(BearAreas);
			clone.Queues = Queues != null ? (GenerationQueuesModel)Queues.Clone() : null;
			clone.Conveyers = Conveyers != null ? new List<InGameConveyerModel>(Conveyers) : null;
			clone.SpawnCellPositions = new List<SpawnCellPositionModel>(SpawnCellPositions);
			return clone;
		}
	}
}
