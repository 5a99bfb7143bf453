/*
 * Describes one conversation entry as a DialogueModel whose name doubles as the conversation id,
 * plus a trigger event, a required quest state, an event data node and a Lua condition. It can be
 * built from an id and name, from a JSON node, from another instance, or from a name alone. Two
 * ModelField-tagged properties expose the trigger event as an int and the condition as a JSON
 * string, and the SQLite strategy reads and writes them through reflection.
 */
using System;

using System.Linq;
using UnityEngine;
using Assets.modules.utils.Json;
using PixelCrushers.DialogueSystem;
using DialogueExtensions;


[Serializable]
[GEModelAttribute("conversation")]
public class ConversationModel : DialogueModel {
    /// <summary>
    /// These keys are used both to read JSON input and as ModelField column names.
    /// </summary>
    public const string CONVERSATION_ID = "conversationId";
    public const string TRIGGER_EVENT = "triggerEvent";
    public const string CONVERSATION_CONDITION = "conversationCondition";

    [SerializeField]
    public CommonEventParts.RequieredEventDataNode _event;

    [SerializeField]
    public Condition conversationCondition;

    [SerializeField]
    public DialogueTriggerEvent trigEvent = DialogueTriggerEvent.OnUse;

    [SerializeField]
    public QuestState requiredQuestState = QuestState.Active;

    public ConversationModel(int id, string name) : base(id, name) {
        _event = new CommonEventParts.RequieredEventDataNode();

    }

    public ConversationModel(JSONNode json, int id, string name) : this(id, name) {
        // The cast accepts any int, so a value with no matching enum member is kept as it is
        // rather than rejected.
        this.trigEvent = (DialogueTriggerEvent)json[TRIGGER_EVENT].AsInt;
        this.conversationId = json[CONVERSATION_ID];
        this.conversationCondition = ConversationModel.ConditionFromJson(json[CONVERSATION_CONDITION]);
    }

    public ConversationModel(ConversationModel from) : base(from.Id, from.name) {
        this.trigEvent = from.trigEvent;
        this.requiredQuestState = from.requiredQuestState;
        this._event = new CommonEventParts.RequieredEventDataNode(from._event);
        if (from.conversationCondition != null) {
            // Copying goes through the JSON string, so the copy gets its own Condition instance
            // instead of sharing the source's.
            this.conversationConditionString = from.conversationConditionString;
        }
    }

    public ConversationModel(string name) : base(-1, name) {

    }

    [ModelField(TRIGGER_EVENT)]
    public int trigEventInt {
        get {
            return (int)this.trigEvent;
        }
        set {
            this.trigEvent = (DialogueTriggerEvent)value;
        }
    }

    /// <summary>
    /// Aliases name, so setting the conversation id renames the model and the other way round.
    /// </summary>
    public string conversationId {
        get {
            return this.name;
        }
        set {
            this.name = value;
        }
    }

    [ModelField(CONVERSATION_CONDITION)]
    public string conversationConditionString {
        get {
            return this.conversationCondition.ToJson().ToString();
        }
        set {
            this.conversationCondition = new Condition();
            this.conversationCondition.ParseJson(value);
        }
    }


    public override int Id {
        get {
            return base.Id;
        }



        set {
            base.Id = value;
        }
    }




    public void ParseJson(JSONNode json) {
        this.trigEvent = (DialogueTriggerEvent)json[TRIGGER_EVENT].AsInt;
        this.conversationId = json[CONVERSATION_ID];
        this.conversationCondition = ConversationModel.ConditionFromJson(json[CONVERSATION_CONDITION]);
    }


    public void ParseJson(string jsonString) {
        JSONNode json = JSONNode.Parse(jsonString);
        ParseJson(json);
    }


    /// <summary>
    /// Copies each array element into luaConditions in order; for ["a","b"] the result holds two
    /// conditions, "a" then "b".
    /// </summary>
    public static Condition ConditionFromJson(JSONNode jSONNode) {
        Condition condition = new Condition();
        JSONArray array = jSONNode.AsArray;

        condition.luaConditions = new string[array.Count];

        for (int i = 0; i < array.Count; i++) {
            condition.luaConditions[i] = array[i];
        }

        return condition;
    }


    /// <summary>
    /// Equality looks only at conversationId; trigger event, quest state and condition are ignored,
    /// and a model of another type never matches.
    /// </summary>
    public override bool AreValuesEqual(DialogueModel anotherModel) {
        ConversationModel anotherConversationModel = anotherModel as ConversationModel;
        if (anotherConversationModel == null) {
            return false;
        }

        return this.conversationId == anotherConversationModel.conversationId;
    }
}
