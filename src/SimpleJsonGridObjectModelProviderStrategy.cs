/*
 * Converts between BaseModel instances and the JSON objects in an array. LoadModels creates one
 * model of the requested type for each array element and fills it with FromJson. PrepareModels
 * serializes each model with ToJson(false), appends it to the given node and returns the created
 * objects in model order.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;

public class SimpleJsonGridObjectModelProviderStrategy : AbstractModelProviderStrategy {
    public override List<object> LoadModels(Type modelType, object inputData, object arg = null) {
        JSONArray cArray = inputData as JSONArray;
        List<object> models = new List<object>();
        for (int objectIndex = 0; objectIndex < cArray.Count; objectIndex++) {
            // modelType must derive from BaseModel and have a parameterless constructor.
            BaseModel model = Activator.CreateInstance(modelType) as BaseModel;
            model.FromJson(cArray[objectIndex].AsObject);
            models.Add(model);
        }

        return models;
    }

    public override List<object> PrepareModels(Type modelType, List<object> models, object dataPointer, bool isDeletion = false) {
        JSONNode cArray = dataPointer as JSONNode;
        List<object> result = new List<object>();
        for (int i = 0; i < models.Count; i++) {
            JSONClass cObject = (models[i] as BaseModel).ToJson(false);
            // New objects go on the end of the array;
            // JsonModelProviderStrategyWrapper.postProcessData relies on this when it scans only
            // the entries in front of them.
            cArray.Add(cObject);
            result.Add(cObject);
        }
        
        return result;
    }
}
