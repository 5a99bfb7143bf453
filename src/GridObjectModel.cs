/*
 * A base model for grid objects that adds Type, View and LifeCount, stores them under fixed JSON
 * field names, and includes them in equality and hashing after BaseModel's own fields.
 */
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;
using System;

[Serializable]
public class GridObjectModel : BaseModel
{
    public const string TYPE_FIELD_NAME = "type";
    public const string VIEW_FIELD_NAME = "view";
    public const string LIFE_COUNT_FIELD_NAME = "lifeCount";

    public GridObjectModel()
    {
    }

    [ModelField(TYPE_FIELD_NAME)]
    public string Type { get; set; }
    [ModelField(VIEW_FIELD_NAME)]
    public string View { get; set; }
    [ModelField(LIFE_COUNT_FIELD_NAME)]
    public int LifeCount { get; set; }

    public override JSONClass ToJson(bool saveClassType = false)
    {
        var json = base.ToJson(saveClassType);
        // Type and View are written as JSON strings and LifeCount as an integer; FromJson reads
        // them back with the same names.
        json[TYPE_FIELD_NAME] = Type;
        json[VIEW_FIELD_NAME] = View;
        json[LIFE_COUNT_FIELD_NAME].AsInt = LifeCount;

        return json;
    }

    public override void FromJson(JSONClass json)
    {
        base.FromJson(json);
        Type = json[TYPE_FIELD_NAME];
        View = json[VIEW_FIELD_NAME];
        LifeCount = json[LIFE_COUNT_FIELD_NAME].AsInt;
    }

    public override bool Equals(object obj)
    {
        if (!base.Equals(obj)) return false;

        GridObjectModel gridObjectModel = obj as GridObjectModel;
        if (gridObjectModel == null) return false;

        return LifeCount == gridObjectModel.LifeCount
                && string.Equals(Type, gridObjectModel.Type)
                && string.Equals(View, gridObjectModel.View);
    }
    public override int GetHashCode()
    {
        // A null Type or View hashes like an empty string, so hashing never calls a method on
        // null; derived classes can change string hashing through the overload below.
        return base.GetHashCode() ^ GetHashCode(Type) ^ GetHashCode(View) ^ LifeCount;
    }
    protected virtual int GetHashCode(string value)
    {
        return value == null ? string.Empty.GetHashCode() : value.GetHashCode();
    }
}
