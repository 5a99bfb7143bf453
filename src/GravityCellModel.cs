/*
 * Adds a gravity direction to a cell model. The direction takes part in equality, hashing and
 * JSON, and is stored as its integer enum value under "gravityDir".
 */
using Assets.modules.utils.Json;
using Assets.scripts.inGame;
using System;

[Serializable]
public class GravityCellModel : CellModel
{
    public const string GRAVITYDIR_FIELD_NAME = "gravityDir";
    public CellPosition.GravityDir gravitydir;

    public GravityCellModel() : base()
    {
    }

    public override bool Equals(object obj)
    {
        var otherModel = obj as GravityCellModel;
        if (otherModel == null) return false;
        // An object of another type is never equal. Two gravity cells are equal only when the base
        // fields and the direction both match.
        return base.Equals(obj) && otherModel.gravitydir == gravitydir;
    }

    public override int GetHashCode()
    {
        // XOR-ing the enum's integer into the base hash keeps cells that differ only in direction
        // from always sharing a hash.
        return base.GetHashCode() ^ (int)gravitydir;
    }

    public override void FromJson(JSONClass json)
    {
        base.FromJson(json);
        gravitydir = (CellPosition.GravityDir)json[GRAVITYDIR_FIELD_NAME].AsInt;
    }

    public override JSONClass ToJson(bool saveClassType = false)
    {
        var jsonClass = base.ToJson(saveClassType);
        jsonClass[GRAVITYDIR_FIELD_NAME].AsInt = (int)gravitydir;
        return jsonClass;
    }
}
