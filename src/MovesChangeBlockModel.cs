/*
 * Block model that adds a moves-change amount, saved to and read from JSON under its own field and
 * included in equality and hashing.
 */
using System;
using Assets.modules.utils.Json;
using Assets.scripts.inGame;

[Serializable]
public class MovesChangeBlockModel : DamageOnNearBurstBlockModel
{
    const string MOVES_CHANGE_FIELDNAME = "movesChange";

    // Информация о недостающем количестве ходов
    [ModelField(MOVES_CHANGE_FIELDNAME)]
    public int MovesChange { get; set; }

    /// <summary>
    /// Returns false for this block type.
    /// </summary>
    public override bool UnShufflable
    { get { return false; } }

    #region Clone

    /// <summary>
    /// Equal only when the base fields match and MovesChange is the same.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (!base.Equals(obj))
            return false;

        MovesChangeBlockModel model = obj as MovesChangeBlockModel;
        if (model == null)
            return false;

        return (MovesChange == model.MovesChange);
    }

    /// <summary>
    /// XOR of the base hash and MovesChange, so models that are Equal also hash equally.
    /// </summary>
    public override int GetHashCode()
    {
        return (base.GetHashCode() ^
                MovesChange);
    }

    #endregion Clone

    public override void FromJson(JSONClass json)
    {
        base.FromJson(json);

        // Read after the base fields, mirroring ToJson.
        MovesChange = json[MOVES_CHANGE_FIELDNAME].AsInt;
    }

    public override JSONClass ToJson(bool saveClassType = false)
    {
        JSONClass json = base.ToJson(saveClassType);

        json[MOVES_CHANGE_FIELDNAME].AsInt = MovesChange;

        return json;
    }
}
