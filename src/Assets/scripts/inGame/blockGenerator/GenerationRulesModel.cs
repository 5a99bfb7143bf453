using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.modules.utils;

namespace Assets.scripts.inGame.blockGenerator
{
	/// <summary>
	/// One rule of a block generator: it generates one of Blocks (block bank ids) with Chance on its
	/// layer, keeps the count of such blocks on the grid between MinOnGrid and MaxOnGrid (-1 = no
	/// bound), and stops once the win condition StopGenerationCondition is met (-1 = never). Read by
	/// reflection through the ModelField names.
	/// </summary>
	[Serializable]
	public class GenerationRulesModel : BaseModel
	{
		public GenerationRulesModel()
		{
			Blocks = new List<int>();
			MaxOnGrid = -1;
			MinOnGrid = -1;
			StopGenerationCondition = -1;
		}

		[ModelField("layerId")]
		public int LayerId { get; set; }

		[ModelField("chance")]
		public float Chance { get; set; }

		[ModelField("maxOnGrid")]
		public int MaxOnGrid { get; set; }

		[ModelField("minOnGrid")]
		public int MinOnGrid { get; set; }

		[ModelField("blocks")]
		public List<int> Blocks { get; set; }

		[ModelField("blockCompatibilityMask")]
		public int BlockCompatibilityMask { get; set; }

		[ModelField("stopGenerationCondition")]
		public int StopGenerationCondition { get; set; }

		/// <summary>
		/// Rules are kept in hash sets and banks, so the id and every field take part.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
				return false;

			var other = obj as GenerationRulesModel;
			if (other == null)
				return false;

			return Id == other.Id
				&& LayerId == other.LayerId
				&& Chance == other.Chance
				&& MaxOnGrid == other.MaxOnGrid
				&& MinOnGrid == other.MinOnGrid
				&& BlockCompatibilityMask == other.BlockCompatibilityMask
				&& StopGenerationCondition == other.StopGenerationCondition
				&& CollectionUtils.IsEquals(Blocks, other.Blocks);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ Id ^ LayerId ^ MaxOnGrid ^ MinOnGrid ^ BlockCompatibilityMask ^ Chance.GetHashCode();
		}

		public override object Clone()
		{
			var clone = (GenerationRulesModel)base.Clone();
			clone.Blocks = new List<int>(Blocks);
			return clone;
		}
	}
}
