/*
 * Cell model for a rectangular bear area that adds a width and a height to the base cell data.
 * Both values take part in equality and hashing, and are read from and written to JSON under the
 * "width" and "height" keys.
 */
using System;
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
	[Serializable]
	public class BearCellModel : CellModel
	{
		[ModelField("width")]
		public int width { get; set; }

		[ModelField("height")]
		public int height { get; set; }

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
			{
				return false;
			}
			BearCellModel bearCellModel = obj as BearCellModel;
			return bearCellModel != null && (this.width == bearCellModel.width && this.height == bearCellModel.height);
		}

		public override int GetHashCode()
		{
			// XORs the base hash with both sizes, so swapping width and height gives the same
			// hash; Equals still compares the two sizes separately.
			return base.GetHashCode() ^ this.width ^ this.height;
		}

		public override void FromJson(JSONClass json)
		{
			base.FromJson(json);
			this.width = json["width"].AsInt;
			this.height = json["height"].AsInt;
		}

		public override JSONClass ToJson(bool saveClassType = false)
		{
			JSONClass jsonclass = base.ToJson(saveClassType);
			jsonclass["width"].AsInt = this.width;
			jsonclass["height"].AsInt = this.height;
			return jsonclass;
		}

		public const string WIDTH_MODEL_FIELD = "width";

		public const string HEIGHT_MODEL_FIELD = "height";
	}
}
