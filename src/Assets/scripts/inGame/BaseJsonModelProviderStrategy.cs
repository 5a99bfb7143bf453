/*
 * Turns JSON input into model objects and writes models back into a JSON node, leaving the
 * per-model conversion to subclasses. LoadModels checks the type, the input and the argument, then
 * ParseJsonArray calls ParseJson once for each array element. PrepareModels checks its inputs,
 * then WriteInJson calls ConvertModelInJson for each model and adds each result to the target
 * node. A failed check logs a warning and yields null. The virtual validation hooks accept
 * everything unless a subclass overrides them.
 */
using UnityEngine;
using Assets.modules.utils.Json;
using System;
using System.Collections.Generic;



namespace Assets.scripts.inGame
{
    public abstract class BaseJsonModelProviderStrategy : AbstractModelProviderStrategy
    {
        protected BaseJsonModelProviderStrategy() : base()
        {
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure returns null. A single JSON object
        /// is accepted as well, because TryCastToJsonArray wraps it into an array.
        /// </summary>
        public override List<object> LoadModels(Type modelType, object inputData, object arg = null)
        {
            if (!ValidateRequiredModelType(modelType))
                return null;

            JSONArray inputDataJsonArray = TryCastToJsonArray(inputData);
            if (inputDataJsonArray == null)
                return null;

            if (!ValidateArg(arg))
                return null;
            
            return ParseJsonArray(modelType, inputDataJsonArray, arg);
        }

        public override List<object> PrepareModels(Type modelType, List<object> models, object dataPointer, bool isDeletion)
        {
            // Deletions produce nothing here: null is returned before any check runs, so callers
            // get null for every deletion.
            if (isDeletion)
                return null;

            if(!ValidateRequiredModelType(modelType))
                return null;

            if (!ValidateModels(modelType, models))
                return null;

            if (dataPointer == null)
            {
                Debug.LogWarning(string.Format("data pointer is null!"));
                return null;
            }
            JSONNode dataPointerJson = dataPointer as JSONNode;
            if (dataPointerJson == null)
            {
                Debug.LogWarning(string.Format("data pointer is not JSONNode!"));
                return null;
            }

            return WriteInJson(modelType, models, dataPointerJson);
        }


        protected virtual bool ValidateRequiredModelType(Type requiredModelType)
        {
            if (requiredModelType == null)
            {
                Debug.LogWarning("requiredModelType is null!");
                return false;
            }

            return true;
        }

        protected abstract bool ParseJson(JSONNode modelJson, Type modelType, object arg, out object model);

        protected abstract bool ConvertModelInJson(object model, Type modelType, out JSONClass jsonModel);

        protected virtual bool ValidateArg(object arg)
        {
            return true;
        }

        /// <summary>
        /// All-or-nothing: the first element that ParseJson rejects discards the models already
        /// built, and null is returned. An empty array gives an empty list, not null.
        /// </summary>
        protected virtual List<object> ParseJsonArray(Type modelType, JSONArray inputDataJsonArray, object arg)
        {
            List<object> models = new List<object>();
            for (int index = 0; index < inputDataJsonArray.Count; ++index)
            {
                object model;
                if (ParseJson(inputDataJsonArray[index], modelType, arg, out model))
                {
                    models.Add(model);
                }
                else
                {
                    return null;
                }
            }

            return models;
        }

        protected virtual bool ValidateModels(Type modelType, List<object> models)
        {
            return true;
        }

        /// <summary>
        /// Each converted model is included in dataPointerJson as soon as it is converted. If a
        /// later model fails and null is returned, the models added before it stay in the node.
        /// </summary>
        protected virtual List<object> WriteInJson(Type modelType, List<object> models, JSONNode dataPointerJson)
        {
            List<object> jsonModels = new List<object>();
            foreach(object model in models)
            {
                JSONClass jsonModel;
                if(ConvertModelInJson(model, modelType, out jsonModel))
                {
                    jsonModels.Add(jsonModel);
                    dataPointerJson.include(jsonModel);
                }
                else
                {
                    return null;
                }
            }

            return jsonModels;
        }

        /// <summary>
        /// A JSON node that is not an array is wrapped in a new one-element array, so one object
        /// and an array holding that object load the same way. Null input or input that is not a
        /// JSON node logs a warning and returns null.
        /// </summary>
        public static JSONArray TryCastToJsonArray(object inputData)
        {
            if(inputData == null)
            {
                Debug.LogWarning("inputData is null!");
                return null;
            }
            if(!(inputData is JSONNode))
            {
                Debug.LogWarning("inputData is not JSONNode!");
                return null;
            }
            
            JSONArray jsonArray = inputData as JSONArray;
            if(jsonArray != null)
            {
                return jsonArray;
            }
            else
            {
                jsonArray = new JSONArray();
                jsonArray.Add(inputData as JSONNode);
                return jsonArray;
            }
        }
    }    
}
