/*
 * Extends the generic model JSON strategy for level models with a lobby_data entry. Parsing
 * succeeds only if the base parse succeeds and the LobbyData of the level accepts the string value
 * of lobby_data. Writing adds the JSON form of LobbyData after the base fields.
 */
using Assets.modules.utils.Json;
using System;

public class LvlJsonModelProviderStrategy : GEModelJsonModelProviderStrategy
{
    public LvlJsonModelProviderStrategy()
        : base()
    {
    }

    protected override bool ParseJson(JSONNode modelJson, Type modelType, object arg, out object model)
    {
        if (base.ParseJson(modelJson, modelType, arg, out model))
        {
            LvlModel lvlModel = (LvlModel)model;

            if(lvlModel.LobbyData.ParseJson(modelJson["lobby_data"].Value))
                return true;
        }

        return false;
    }

    protected override bool ConvertModelInJson(object model, Type modelType, out JSONClass jsonModel)
    {
        if(base.ConvertModelInJson(model, modelType, out jsonModel))
        {
            LvlModel lvlModel = (LvlModel)model;
            jsonModel["lobby_data"] = lvlModel.LobbyData.ToJson();
            return true;
        }
        return false;
    }
}
