using Assets.Scripts.Utils.MVVMUtils;
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
	/// <summary>
	/// A level event set in the editor: on move MoveNumber something of Type happens at
	/// Column, Row.
	/// </summary>
	public class InGameEventModel : BaseModel
	{
		public int MoveNumber { get; set; }
		public int Row { get; set; }
		public int Column { get; set; }
		public string Type { get; set; }

		public JSONNode ToJson()
		{
			JSONClass json = new JSONClass();
			json["moves"].AsInt = MoveNumber;
			json["row"].AsInt = Row;
			json["column"].AsInt = Column;
			json["type"] = Type;
			return json;
		}
	}
}
