/*
 * Links two quests by name, src and dst, and reads and writes them as JSON under the keys "src"
 * and "dst". SourceQuest and DestinationQuest hold resolved QuestModel references that are
 * excluded from serialization and are set only by outside code. AreValuesEqual compares only the
 * two names.
 */
using Assets.modules.utils.Json;
using System;

[Serializable]
public class Transition : DialogueModel
{
    public const string SRC = "src";
    public const string DST = "dst";

    [ModelField(SRC)]
    public string src;

    [ModelField(DST)]
    public string dst;

    [NonSerialized]
    private QuestModel sourceQuest = null;

    [NonSerialized]
    private QuestModel destinationQuest = null;

    public Transition(int id, string name) : base(id, name)
    {
        if (name == null)
        {
            name = string.Empty;
        }
    }

    public Transition()
        : base(0, string.Empty)
    {
    }

    public QuestModel SourceQuest
    {
        get { return sourceQuest; }
        set { sourceQuest = value; }
    }
    public QuestModel DestinationQuest
    {
        get { return destinationQuest; }
        set { destinationQuest = value; }
    }

    public void FromJson(JSONNode json)
    {
        // Both fields are overwritten from the node, whatever it holds.
        dst = (string)json[DST];
        src = (string)json[SRC];
    }

    public void FromJson(string jsonString)
    {
        JSONNode json = JSONNode.Parse(jsonString);
        FromJson(json);
    }

    public JSONNode ToJson()
    {
        JSONNode json = new JSONNode
        {
            [SRC] = src,
            [DST] = dst
        };
        return json;
    }

    public override bool AreValuesEqual(DialogueModel anotherModel)
    {
        Transition anotherTransition = anotherModel as Transition;
        if (anotherTransition == null)
        {
            return false;
        }

        // Id and name are not compared: two transitions with different ids but the same src and
        // dst are equal.
        return dst == anotherTransition.dst &&
            src == anotherTransition.src;
    }
}
