/*
 * Plague generator cell data: three int id lists on top of the base cell, each carried through
 * equality, hashing, cloning and JSON in the same order. Serialization calls the base first and
 * then writes or reads each list under its key constant. Reading assigns new lists in place of the
 * old ones rather than merging into them.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame
{
	/// <summary>
	/// A plague generator cell: blocks StaticTriggerBlocks (emitters) and DynamicTriggerBlocks (the
	/// plague itself) spread the plague, whose block stack is PlagueBlockStack (block bank ids).
	/// </summary>
	[Serializable]
	public class PlagueGeneratorCellModel : CellModel
	{
		/// <summary>
		/// Each key names both the reflected ModelField and the JSON entry, so ToJson and FromJson
		/// stay in step with the attributes.
		/// </summary>
		public const string STATICTRIGGERBLOCKS_FIELD_NAME = "staticTriggerBlocks";
		public const string DYNAMICTRIGGERBLOCKS_FIELD_NAME = "dynamicTriggerBlocks";
		public const string PLAGUEBLOCKSTACK_FIELD_NAME = "plagueBlockStack";

		public PlagueGeneratorCellModel()
		{
			StaticTriggerBlocks = new List<int>();
			DynamicTriggerBlocks = new List<int>();
			PlagueBlockStack = new List<int>();
		}

		[ModelField(STATICTRIGGERBLOCKS_FIELD_NAME)]
		public List<int> StaticTriggerBlocks { get; set; }

		[ModelField(DYNAMICTRIGGERBLOCKS_FIELD_NAME)]
		public List<int> DynamicTriggerBlocks { get; set; }

		[ModelField(PLAGUEBLOCKSTACK_FIELD_NAME)]
		public List<int> PlagueBlockStack { get; set; }

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
				return false;

			var other = obj as PlagueGeneratorCellModel;
			if (other == null)
				return false;

			// All three lists must match, checked after base equality and the type check; the
			// first mismatch ends the test.
			return CollectionUtils.IsEquals(StaticTriggerBlocks, other.StaticTriggerBlocks)
				&& CollectionUtils.IsEquals(DynamicTriggerBlocks, other.DynamicTriggerBlocks)
				&& CollectionUtils.IsEquals(PlagueBlockStack, other.PlagueBlockStack);
		}

		public override int GetHashCode()
		{
			// XOR is order-free, so swapping the contents of two lists, such as static [1] with
			// dynamic [2] against static [2] with dynamic [1], gives the same hash.
			return base.GetHashCode() ^ StaticTriggerBlocks.GetElementsHashCode()
				^ DynamicTriggerBlocks.GetElementsHashCode() ^ PlagueBlockStack.GetElementsHashCode();
		}

		public override object Clone()
		{
			var clone = (PlagueGeneratorCellModel)base.Clone();
			// Each list is copied so the clone can be changed without touching this cell's trigger
			// or stack ids.
			clone.StaticTriggerBlocks = new List<int>(StaticTriggerBlocks);
			clone.DynamicTriggerBlocks = new List<int>(DynamicTriggerBlocks);
			clone.PlagueBlockStack = new List<int>(PlagueBlockStack);
			return clone;
		}

		public override JSONClass ToJson(bool saveClassType = false)
		{
			JSONClass json = base.ToJson(saveClassType);
			json[STATICTRIGGERBLOCKS_FIELD_NAME] = ToJsonArray(StaticTriggerBlocks);
			json[DYNAMICTRIGGERBLOCKS_FIELD_NAME] = ToJsonArray(DynamicTriggerBlocks);
			json[PLAGUEBLOCKSTACK_FIELD_NAME] = ToJsonArray(PlagueBlockStack);
			return json;
		}

		public override void FromJson(JSONClass json)
		{
			base.FromJson(json);
			StaticTriggerBlocks = FromJsonArray(json[STATICTRIGGERBLOCKS_FIELD_NAME]);
			DynamicTriggerBlocks = FromJsonArray(json[DYNAMICTRIGGERBLOCKS_FIELD_NAME]);
			PlagueBlockStack = FromJsonArray(json[PLAGUEBLOCKSTACK_FIELD_NAME]);
		}
	}
}
