using Assets.modules.utils.Json;
using PixelCrushers.DialogueSystem;

namespace DialogueExtensions
{
	/// <summary>
	/// A Condition as the quest and conversation models store it (their JSON and their SQLite
	/// columns): a JSON array of its Lua conditions, in order. Quest conditions are not stored; the
	/// dialogue factories set them from the conversation links.
	/// </summary>
	public static class ConditionExtensions
	{
		public static JSONArray ToJson(this Condition condition)
		{
			JSONArray json = new JSONArray();
			if (condition.luaConditions != null)
			{
				for (int i = 0; i < condition.luaConditions.Length; i++)
				{
					json.Add(condition.luaConditions[i]);
				}
			}
			return json;
		}

		/// <summary>
		/// Replaces the Lua conditions with those of the JSON array text; the quest conditions stay.
		/// </summary>
		public static void ParseJson(this Condition condition, string json)
		{
			condition.luaConditions = ConversationModel.ConditionFromJson(JSONNode.Parse(json)).luaConditions;
		}
	}
}
