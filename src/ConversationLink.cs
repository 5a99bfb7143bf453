using System;
using Assets.modules.utils.Json;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Links a conversation (by its conversationId) to the quest it belongs to (linkedTo). The
/// conversation can start while the quest is in one of the states of the mask; a quest in such a
/// state waits for the conversation to move it on instead of moving on by itself.
/// </summary>
[Serializable]
public class ConversationLink : DialogueModel
{
	public const string CONVERSATION_ID = "conversationId";
	public const string LINKED_TO = "linkedTo";
	public const string QUEST_STATE = "questState";

	[ModelField(CONVERSATION_ID)]
	public string conversationId;

	/// <summary>
	/// The name of the linked quest.
	/// </summary>
	[ModelField(LINKED_TO)]
	public string linkedTo;

	/// <summary>
	/// QuestState flags stored as an int; 0 means no state was given.
	/// </summary>
	[ModelField(QUEST_STATE)]
	public int questState;

	public ConversationLink(int id, string name) : base(id, name)
	{
	}

	public ConversationLink() : base(0, string.Empty)
	{
	}

	public QuestState QuestStateEnum
	{
		get { return (QuestState)questState; }
		set { questState = (int)value; }
	}

	public void FromJson(JSONNode json)
	{
		conversationId = json[CONVERSATION_ID];
		linkedTo = json[LINKED_TO];
		questState = json[QUEST_STATE].AsInt;
	}

	public JSONNode ToJson()
	{
		JSONClass json = new JSONClass();
		json[CONVERSATION_ID] = conversationId;
		json[LINKED_TO] = linkedTo;
		json[QUEST_STATE].AsInt = questState;
		return json;
	}

	/// <summary>
	/// Links are alike when they join the same conversation to the same quest states; id and name
	/// do not count.
	/// </summary>
	public override bool AreValuesEqual(DialogueModel anotherModel)
	{
		ConversationLink anotherLink = anotherModel as ConversationLink;
		if (anotherLink == null)
		{
			return false;
		}

		return conversationId == anotherLink.conversationId &&
			linkedTo == anotherLink.linkedTo &&
			questState == anotherLink.questState;
	}
}
