/*
 * Describes one quest node whose fields are bound to game editor fields through ModelField keys
 * and can also be written to and read from a JSON object with the same keys. The quest id doubles
 * as the model id, and the required star count is resolved against the current user's focus group.
 * The trigger event and condition are exposed in int and JSON string form for that binding.
 * Parent, sub-quest, transition and database links are marked NonSerialized.
 */
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Модель, описывающая задания.
/// </summary>
[System.Serializable]
[GEModelAttribute("quest")]
public class QuestModel : DialogueModel {
	public QuestModel(int id, string name) : base(id, name) {
	}

	public QuestModel() : base(0, string.Empty) {
	}

	public const string EVENT_NAME = "eventName";
	public const string EVENT_ARGS = "eventArgs";
	public const string QUEST_ID = "questId";
	public const string TRIGGER_EVENT = "triggerEvent";
	public const string CONVERSATION_LINKS = "conversationLinks";
	public const string QUEST_CONDITION = "questCondition";
	public const string NAME = "name";

	public const string DESCRIPTION_FIELD_KEY = "Description";
	public const string DESCRIPTION_RU_FIELD_KEY = "Description-ru";
	public const string REQUIRED_STARS_FIELD_KEY = "Required Stars";
	public const string REQUIRED_LEVEL_FIELD_KEY = "Required Level";
	public const string WAIT_TARGET_FIELD_KEY = "WaitTarget";
	public const string FINAL_ACTIONS_FIELD_KEY = "Actions";
	public const string ACTIVE_ACTIONS_FIELD_KEY = "ActionsActive";
	public const string QUEST_LOCATION_FIELD_KEY = "QuestLocation";
	public const string QUEST_LOCATION_DELTA_FIELD_KEY = "QuestDelta";
	public const string IS_FINAL_FIELD_KEY = "IsFinal";
	public const string COMPLETION_TIME_FIELD_KEY = "Completion Time";
	public const string REQUIRED_BUNDLE_FIELD_KEY = "Required Bundle";
	public const string PARENT_QUEST_NAME_FIELD_KEY = "ParentQuestName";

	public enum FocusGroupsEnum
	{
		DEF = 1,
		LOC1VER1 = 2,
		LOC2VER2 = 3
	}

	public DialogueTriggerEvent trigEvent;
	[ModelField(EVENT_NAME)]
	public string eventName;
	[ModelField(EVENT_ARGS)]
	public string eventArgs;
	[ModelField(QUEST_ID)]
	public int questId;
	[ModelField(REQUIRED_BUNDLE_FIELD_KEY)]
	public string requiredBundleName;
	[ModelField(QUEST_LOCATION_FIELD_KEY)]
	public int location;
	[ModelField(IS_FINAL_FIELD_KEY)]
	public bool isFinal;
	[ModelField(PARENT_QUEST_NAME_FIELD_KEY)]
	public string parentQuestName;	

	[ModelField(REQUIRED_STARS_FIELD_KEY)]
	public int baseRequiredStars;
	/// <summary>
	/// Reads the user's star focus group from the profile singleton, and the first entry with that
	/// id decides the result: a positive star count is returned, otherwise the search stops and
	/// baseRequiredStars is used. E.g. an entry with id 2 and 5 stars yields 5 for group 2, and a
	/// group with no entry yields the base value. The setter writes only the base value.
	/// </summary>
	public int RequiredStars
	{
		get
		{
			int curFgId = UserProfileController.Instance.UserProfile.FocusGroup.questStarsFocusGroup;
			foreach (var focusGroup in focusGroups)
			{
				if (focusGroup.fgId == curFgId)
				{
					if (focusGroup.stars > 0)
					{
						return focusGroup.stars;
					}
					break;
				}
			}
			return baseRequiredStars;
		}
		set { baseRequiredStars = value; }
	}

	[System.NonSerialized]
	public int QuestDelta;

	[System.NonSerialized]
	public QuestModel parentQuest;

	[System.NonSerialized]
	public QuestModel[] SubQuests;

	[System.NonSerialized]
	public Quest DatabaseRecord;

	public int sortingNum;

	public List<ConversationLink> conversationLinks = new List<ConversationLink>();

	/// <summary>
	/// Any int is cast to the enum without a range check, so unknown values are kept as they are.
	/// </summary>
	[ModelField("triggerEvent")]
	public int trigEventInt
	{
		get { return (int) trigEvent; }
		set
		{
			trigEvent = (DialogueTriggerEvent) value;
		}
	}

	[ModelField("questCondition")]
	public string questConditionString
	{
		get
		{
			return DialogueExtensions.ConditionExtensions.ToJson(questCondition).ToString();
		}
		// Assignment replaces the condition with a fresh one before parsing, so nothing from the
		// previous condition survives.
		set
		{
			questCondition = new Condition();
			DialogueExtensions.ConditionExtensions.ParseJson(questCondition, value);
		}
	}

	public Condition questCondition;

	public bool isEmptyModel = true;

	public QuestNodeFGInfo[] focusGroups = {new QuestNodeFGInfo(1, -1)};

	[System.NonSerialized]
	public List<Transition> childTransitions = new List<Transition>();
	[System.NonSerialized]
	public List<Transition> parentTransitions = new List<Transition>();

	/// <summary>
	/// base.Id runs GEModel's setter, which marks the model Modified on a change, and questId is
	/// then kept equal so the getter returns the same number. The GEModel constructor also goes
	/// through this override, so questId is set at construction.
	/// </summary>
	public override int Id
	{
		get { return questId; }
		set
		{
			base.Id = value;
			questId = value;
		}
	}

	/// <summary>
	/// Links read from the array are appended to conversationLinks, so entries already in the list
	/// are kept.
	/// </summary>
	public void FromJson(JSONNode json)
	{
		trigEvent = (DialogueTriggerEvent)json[TRIGGER_EVENT].AsInt;
		eventName = json[EVENT_NAME];
		eventArgs = json[EVENT_ARGS];
		questId = json[QUEST_ID].AsInt;
		requiredBundleName = json[REQUIRED_BUNDLE_FIELD_KEY];
		baseRequiredStars = json[REQUIRED_STARS_FIELD_KEY].AsInt;
		isFinal = json[IS_FINAL_FIELD_KEY].AsBool;
		parentQuestName = json[PARENT_QUEST_NAME_FIELD_KEY];
		questCondition = ConversationModel.ConditionFromJson(json[QUEST_CONDITION]);
		JSONArray linksArr = json[CONVERSATION_LINKS].AsArray;
		for (int i = 0; i < linksArr.Count; i++)
		{			
			var cl = new ConversationLink(0, null);
			cl.FromJson(linksArr[i]);
			conversationLinks.Add(cl);
		}
	}

	public void FromJson(string jsonString)
	{
		JSONNode json = JSONNode.Parse(jsonString);
		FromJson(json);
	}

	/// <summary>
	/// Writes the same keys FromJson reads, taking stars from baseRequiredStars rather than the
	/// focus group override; each link is stored at index -1 of the array.
	/// </summary>
	public JSONNode ToJson()
	{
		JSONNode json = new JSONNode();
		json[TRIGGER_EVENT].AsInt = (int)trigEvent;
		json[QUEST_ID].AsInt = (int)questId;
		json[EVENT_NAME] = eventName;
		json[EVENT_ARGS] = eventArgs;
		json[REQUIRED_BUNDLE_FIELD_KEY] = requiredBundleName;
		json[REQUIRED_STARS_FIELD_KEY].AsInt = baseRequiredStars;
		json[IS_FINAL_FIELD_KEY].AsBool = isFinal;
		json[PARENT_QUEST_NAME_FIELD_KEY] = parentQuestName;

		JSONArray jsonArr = new JSONArray();

		for (int i = 0; i < conversationLinks.Count; i++)
		{
			JSONNode n = conversationLinks[i].ToJson();
			jsonArr[-1] = n;
		}

		json[CONVERSATION_LINKS] = jsonArr;
		json[QUEST_CONDITION] = DialogueExtensions.ConditionExtensions.ToJson(questCondition);
		return json;
	}

	public bool HasFocusGroup(int fgId)
	{
		foreach (var fg in focusGroups)
		{
			if (fg.fgId == fgId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns -1 when no entry has this id, otherwise the stars of the first matching entry, which
	/// may itself be non-positive.
	/// </summary>
	public int getStarsOverrideByFG(int fgNum)
	{
		if (!HasFocusGroup(fgNum))
		{
			return -1;
		}
		for (int i = 0; i < focusGroups.Length; i++)
		{
			if (focusGroups[i].fgId == fgNum)
			{
				return focusGroups[i].stars;
			}
		}
		return -1;
	}
}
