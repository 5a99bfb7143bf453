/*
 * Cell model that adds an integer target block to the base cell data and includes it in equality,
 * hashing and JSON round-tripping. FromJson and ToJson call the base first, then read or write the
 * extra field under the "targetBlock" key.
 */
using System;

using Assets.modules.utils.Json;
using Assets.scripts.inGame;

namespace Assets.scripts.inGame
{
	
		[Serializable]
		public class BlockCatchCellModel : CellModel
		{
				public const string TARGETBLOCK_FIELD_NAME = "targetBlock";


				[ModelField(TARGETBLOCK_FIELD_NAME)]
				public int TargetBlock { get; set; }

				public override bool Equals (object obj)
				{
						if (!base.Equals(obj))
								return false;
						BlockCatchCellModel model = obj as BlockCatchCellModel;
						if (model == null)
								return false;
						return (TargetBlock == model.TargetBlock);
				}

				public override int GetHashCode ()
				{
						// Equal models also have equal TargetBlock values, so XOR-ing it into the
						// base hash keeps equal models on equal hashes.
						return base.GetHashCode () ^ TargetBlock;
				}

				public override void FromJson (JSONClass json)
				{
						base.FromJson (json);
						TargetBlock = json [TARGETBLOCK_FIELD_NAME].AsInt;
				}

				public override JSONClass ToJson (bool saveClassType=false)
				{
						JSONClass json = base.ToJson (saveClassType);
						json [TARGETBLOCK_FIELD_NAME].AsInt = TargetBlock;
						return json;
				}
		}
}
