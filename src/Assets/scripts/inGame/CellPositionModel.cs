/*
 * Holds one grid cell's level data: stacked cell and block model ids, column and row, the sectors
 * it belongs to and a gravity direction. ToJson and FromJson round-trip all of it, Clone
 * deep-copies the lists, and equality compares only position and sector membership.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame
{
	[Serializable]
	public class CellPositionModel : BaseModel
	{
		/// <summary>
		/// These keys name each field both in its ModelField attribute and in the JSON object
		/// written by ToJson and read by FromJson, so renaming one changes the saved format.
		/// </summary>
		public const string CELLSTACK_MODEL_FIELD = "cellStack";
		public const string BLOCKSTACK_MODEL_FIELD = "blockStack";
		public const string COLUMN_MODEL_FIELD = "column";
		public const string ROW_MODEL_FIELD = "row";
		public const string SECTORIDS_MODEL_FIELD = "sectorIDs";
		public const string GRAVITYDIR_MODEL_FIELD = "gravityDir";
		
		[ModelField(CELLSTACK_MODEL_FIELD)]
		public List<int> CellStack { get; set; }

		[ModelField(BLOCKSTACK_MODEL_FIELD)]
		public List<int> BlockStack { get; set; }

		[ModelField(COLUMN_MODEL_FIELD)]
		public int Column { get; set; }

		[ModelField(ROW_MODEL_FIELD)]
		public int Row { get; set; }
		
		[ModelField(SECTORIDS_MODEL_FIELD)]
		public List<int> SectorIDs { get; set; }

		/// <summary>
		/// The backing field is skipped by runtime [Serializable] serialization, yet GravityDir is
		/// still written and read through JSON.
		/// </summary>
		[NonSerialized]
		private int _gravityDir;
		[ModelField(GRAVITYDIR_MODEL_FIELD)]
		public int GravityDir
		{
			get => _gravityDir;
			set => _gravityDir = value;
		}

		/// <summary>
		/// Only SectorIDs starts as an empty list; CellStack and BlockStack stay null until set or
		/// loaded by FromJson.
		/// </summary>
		public CellPositionModel()
		{
			SectorIDs = new List<int>();
		}

		/// <summary>
		/// After base equality, column and row, sector ids are compared as sets: order and
		/// duplicates are ignored, so {1, 2, 2} equals {2, 1}. Stacks and GravityDir take no part.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(!base.Equals(obj))
				return false;
			
			var other = obj as CellPositionModel;
			
			if(other == null)
				return false;
			
			if(Column != other.Column || Row != other.Row)
				return false;
			
			if(SectorIDs == null && other.SectorIDs == null)
				return true;
			
			if((SectorIDs == null && other.SectorIDs != null) || (SectorIDs != null && other.SectorIDs == null))
				return false;
			
			foreach(var id in SectorIDs)
				if(!other.SectorIDs.Contains(id))
					return false;
			
			foreach(var id in other.SectorIDs)
				if(!SectorIDs.Contains(id))
					return false;
			
			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ Column ^ Row ^ SectorIDs.GetHashCode();
		}

		/// <summary>
		/// The lists are copied so edits to a clone's stacks never reach the source. Null stacks stay
		/// null; this throws if SectorIDs is null.
		/// </summary>
		public override object Clone()
		{
			var res = (CellPositionModel)base.Clone();
			res.CellStack = CellStack == null ? null : new List<int>(CellStack);
			res.BlockStack = BlockStack == null ? null : new List<int>(BlockStack);
			res.SectorIDs = new List<int>(SectorIDs);
			return res;
		}

		public override JSONClass ToJson(bool saveClassType = false)
		{
			var json = base.ToJson(saveClassType);
			json[CELLSTACK_MODEL_FIELD] = CellStack.ToJson();
			json[BLOCKSTACK_MODEL_FIELD] = BlockStack.ToJson();
			json[COLUMN_MODEL_FIELD].AsInt = Column;
			json[ROW_MODEL_FIELD].AsInt = Row;
			json[SECTORIDS_MODEL_FIELD] = SectorIDs.ToJson();
			json[GRAVITYDIR_MODEL_FIELD].AsInt = GravityDir;
			
			return json;
		}

		/// <summary>
		/// Each list is replaced by a new empty list before being filled from its JSON array, so
		/// earlier contents never carry over.
		/// </summary>
		public override void FromJson(JSONClass json)
		{
			base.FromJson(json);
			CellStack = new List<int>();
			CellStack.FromJson(json[CELLSTACK_MODEL_FIELD].AsArray);
			BlockStack = new List<int>();
			BlockStack.FromJson(json[BLOCKSTACK_MODEL_FIELD].AsArray);
			SectorIDs = new List<int>();
			SectorIDs.FromJson(json[SECTORIDS_MODEL_FIELD].AsArray);
			Column = json[COLUMN_MODEL_FIELD].AsInt;
			Row = json[ROW_MODEL_FIELD].AsInt;
			GravityDir = json[GRAVITYDIR_MODEL_FIELD].AsInt;
		}
	}
}
