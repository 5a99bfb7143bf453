/*
 * Block model with period, speed range, direction and a replaced flag, all read from and written
 * to JSON under fixed keys. Serialization and equality build on the base BlockModel: FromJson and
 * ToJson call the base first and then handle the six extra fields, and Equals requires the base
 * comparison to pass before comparing them. The same key constants feed both the ModelField
 * attributes and the JSON code, so attribute names and JSON keys stay identical.
 */
using System;
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
	[Serializable]
	public class MovableBlockModel : BlockModel {

		#region FIELD NAMES
		/// <summary>
		/// Each constant is used both as a ModelField name and as a JSON key; changing one changes
		/// both and breaks reading of data saved under the old key.
		/// </summary>
		public const string PERIOD_FIELD_NAME = "period";
		public const string MINSPEED_FIELD_NAME = "minSpeed";
		public const string SPEED_FIELD_NAME = "speed";
		public const string MAXSPEED_FIELD_NAME = "maxSpeed";
		public const string DIRECTION_FIELD_NAME = "direction";
		public const string ISREPLACED_FIELD_NAME = "isReplaced";
		#endregion
		#region MODEL FIELDS

		[ModelField(PERIOD_FIELD_NAME)]
		public int Period { get; set; }

		[ModelField(MINSPEED_FIELD_NAME)]
		public int MinSpeed { get; set; }

		[ModelField(SPEED_FIELD_NAME)]
		public int Speed { get; set; }

		[ModelField(MAXSPEED_FIELD_NAME)]
		public int MaxSpeed { get; set; }

		[ModelField(DIRECTION_FIELD_NAME)]
		public int Direction { get; set; }

		[ModelField(ISREPLACED_FIELD_NAME)]
		public bool IsReplaced { get; set; }
		#endregion

		#region OVERRIDES

		/// <summary>
		/// Returns false as soon as the base comparison fails, then requires the other object to be
		/// a MovableBlockModel with all six fields equal.
		/// </summary>
		public override bool Equals(object obj) {
			if (!base.Equals(obj)) {
				return false;
			}

			var inputObj = obj as MovableBlockModel;
			if (inputObj == null) {
				return false;
			}

			return IsReplaced == inputObj.IsReplaced && Period == inputObj.Period
			       && MinSpeed == inputObj.MinSpeed && Speed == inputObj.Speed &&
			       MaxSpeed == inputObj.MaxSpeed && Direction == inputObj.Direction;
		}

		/// <summary>
		/// XOR of the base hash and the six fields, with IsReplaced as 0 or 1. Equal values cancel,
		/// so Speed 3 and MaxSpeed 3 contribute 3 ^ 3 = 0; objects equal under Equals still always
		/// get equal hashes.
		/// </summary>
		public override int GetHashCode() {
			return base.GetHashCode() ^ Period ^ MinSpeed ^ Speed ^ MaxSpeed ^ Direction ^ Convert.ToInt32(IsReplaced);
		}

		#endregion

		#region SERIALIZATION

		/// <summary>
		/// Base fields are read first, then each extra field from its key.
		/// </summary>
		public override void FromJson(JSONClass json) {
			base.FromJson(json);
			Period = json[PERIOD_FIELD_NAME].AsInt;
			MinSpeed = json[MINSPEED_FIELD_NAME].AsInt;
			Speed = json[SPEED_FIELD_NAME].AsInt;
			MaxSpeed = json[MAXSPEED_FIELD_NAME].AsInt;
			Direction = json[DIRECTION_FIELD_NAME].AsInt;
			IsReplaced = json[ISREPLACED_FIELD_NAME].AsBool;
		}

		/// <summary>
		/// Builds on the base JSON object and adds the six fields under the same keys FromJson
		/// reads, so a round trip restores them.
		/// </summary>
		public override JSONClass ToJson(bool saveClassType = false) {
			var res = base.ToJson(saveClassType);
			res[PERIOD_FIELD_NAME].AsInt = Period;
			res[MINSPEED_FIELD_NAME].AsInt = MinSpeed;
			res[SPEED_FIELD_NAME].AsInt = Speed;
			res[MAXSPEED_FIELD_NAME].AsInt = MaxSpeed;
			res[DIRECTION_FIELD_NAME].AsInt = Direction;
			res[ISREPLACED_FIELD_NAME].AsBool = IsReplaced;
			return res;
		}

		#endregion
	}
}
