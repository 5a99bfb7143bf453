/*
 * Generator cell data that adds two int id lists to the base cell and carries them through
 * equality, hashing, cloning and JSON. ToJson and FromJson each call the base first and then write
 * or read both lists under the key constants, so the two directions always use the same keys.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame
{
	/// <summary>
	/// A generator cell: it generates blocks by the rules GenerationRules (ids of the generation
	/// rules bank), in the sectors SectorList (all sectors when empty).
	/// </summary>
	[Serializable]
	public class BlockGeneratorCellModel : CellModel
	{
		/// <summary>
		/// These constants name both the reflected ModelField and the JSON entry, so changing one
		/// key here changes both places together.
		/// </summary>
		public const string GENERATIONRULES_FIELD_NAME = "generationRules";
		public const string SECTORLIST_FIELD_NAME = "sectorList";

		public BlockGeneratorCellModel()
		{
			GenerationRules = new List<int>();
			SectorList = new List<int>();
		}

		[ModelField(GENERATIONRULES_FIELD_NAME)]
		public List<int> GenerationRules { get; set; }

		[ModelField(SECTORLIST_FIELD_NAME)]
		public List<int> SectorList { get; set; }

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
				return false;

			var other = obj as BlockGeneratorCellModel;
			if (other == null)
				return false;

			return CollectionUtils.IsEquals(GenerationRules, other.GenerationRules)
				&& CollectionUtils.IsEquals(SectorList, other.SectorList);
		}

		public override int GetHashCode()
		{
			// The parts are combined by XOR, so two lists whose element hashes are equal cancel
			// out: 7 ^ 7 gives 0.
			return base.GetHashCode() ^ GenerationRules.GetElementsHashCode() ^ SectorList.GetElementsHashCode();
		}

		public override object Clone()
		{
			var clone = (BlockGeneratorCellModel)base.Clone();
			// New lists give the clone its own copies, so adding or removing ids on the clone
			// leaves this model's lists as they are.
			clone.GenerationRules = new List<int>(GenerationRules);
			clone.SectorList = new List<int>(SectorList);
			return clone;
		}

		public override JSONClass ToJson(bool saveClassType = false)
		{
			JSONClass json = base.ToJson(saveClassType);
			json[GENERATIONRULES_FIELD_NAME] = ToJsonArray(GenerationRules);
			json[SECTORLIST_FIELD_NAME] = ToJsonArray(SectorList);
			return json;
		}

		/// <summary>
		/// A missing list reads as empty.
		/// </summary>
		public override void FromJson(JSONClass json)
		{
			base.FromJson(json);
			GenerationRules = FromJsonArray(json[GENERATIONRULES_FIELD_NAME]);
			SectorList = FromJsonArray(json[SECTORLIST_FIELD_NAME]);
		}
	}
}
