/*
 * Loads and saves like ModelJsonStrategyDelegate but keeps the input order. It records each item's
 * position, maps every result a sub-strategy returns back to that position by its index within the
 * group, and then sorts by position. This requires each sub-strategy to return exactly one result
 * per input, in the same order; a count mismatch throws.
 */
using Assets.modules.utils.Json;
using System;
using System.Collections.Generic;

namespace Assets.scripts.inGame
{
    public class OrderedModelJsonStrategyDelegate : ModelJsonStrategyDelegate
    {
        protected override List<object> ParseJsonArray(Type modelType, JSONArray inputDataJsonArray, object arg)
        {//inputDataJsonArray is a flat array
            List<object> resVector = new List<object>();
            Dictionary<object, int> modelNumber = new Dictionary<object, int>();

            Dictionary<string, JSONArray> strParsedArray = new Dictionary<string, JSONArray>();
            // Both position maps use the keys' own equality, so two input nodes, or two resulting
            // models, that compare equal make Add throw ArgumentException.
            Dictionary<JSONNode, int> jsonModelNumber = new Dictionary<JSONNode, int>();

            for (int i = 0; i < inputDataJsonArray.Count; ++i)
            {
                var model = inputDataJsonArray[i];
                // The element's index in the flat input array becomes its sort key later.
                jsonModelNumber.Add(model, i);
                if (!packJsonModel(strParsedArray, inputDataJsonArray[i]))
                    return null;
            }
            #region requests
            foreach (var sub in strParsedArray)
            {
                var requested = requestModels(sub.Key, sub.Value, arg);

                if (requested != null)
                {
                    resVector.AddRange(requested);
                    if (sub.Value.Count != requested.Count)
                        throw new Exception("jsonModels.Value.Count != _models.Count");
                    var models = requested.ToArray();
                    // Pairs the i-th model with the i-th JSON node of the group, and the model
                    // takes that node's original index.
                    for (int i = 0; i < sub.Value.Count; i++)
                    {
                        modelNumber.Add(models[i], jsonModelNumber[sub.Value[i]]);
                    }
                }
                else return null;
            }

            // For example, input [a0, b1, a2] groups into a: [a0, a2] and b: [b1], so resVector is
            // A0, A2, B1 with indices 0, 2, 1, and sorting gives A0, B1, A2. Indices are unique,
            // so the unstable List.Sort never meets ties.
            resVector.Sort((x, y) => modelNumber[x] == modelNumber[y] ? 0 : modelNumber[x] > modelNumber[y] ? 1 : -1);
            #endregion

            return resVector;
        }

        protected override List<object> WriteInJson(Type modelType, List<object> models, JSONNode dataPointerJson)
        {
            JSONNode _jsonContainer;
            // Sub-strategies write into a fresh array rather than into dataPointerJson, and a null
            // target throws before any work is done.
            if (dataPointerJson is JSONArray)
            {
                _jsonContainer = new JSONArray();
            }
            else if (dataPointerJson != null)
            {
                _jsonContainer = new JSONArray();
            }
            else throw new ArgumentNullException(nameof(dataPointerJson));

            List<object> resVector = new List<object>();
            Dictionary<JSONNode, int> jsonModelNumber = new Dictionary<JSONNode, int>();
            Dictionary<Type, List<object>> typedModels = new Dictionary<Type, List<object>>();
            Dictionary<object, int> modelNumber = new Dictionary<object, int>();
            int i = 0;
            foreach (var model in models)
            {
                // Each model's position in the caller's list; this is the order restored in the
                // output.
                modelNumber.Add(model, i++);
                if (!packModel(typedModels, model))
                    return null;
            }

            foreach (var sub in typedModels)
            {
                var requested = requestJsonModels(sub.Key, sub.Value, _jsonContainer);

                if (requested != null)
                {
                    resVector.AddRange(requested);
                    if (sub.Value.Count != requested.Count)
                        throw new Exception("aModels.Value.Count != _jsonModels.Count");
                    var jsonModels = requested.ToArray();

                    i = 0;
                    for (; i < sub.Value.Count; i++)
                    {
                        // Each returned item must be a JSONNode, or the cast throws.
                        jsonModelNumber.Add((JSONNode)jsonModels[i], modelNumber[sub.Value[i]]);
                    }
                }
                else return null;
            }

            resVector.Sort((x, y) =>
            jsonModelNumber[(JSONNode)x] == jsonModelNumber[(JSONNode)y] ? 0 :
            jsonModelNumber[(JSONNode)x] > jsonModelNumber[(JSONNode)y] ? 1 : -1);

            // Only at this point, and in model order, are the nodes added to dataPointerJson; each
            // must be a JSONClass, or the cast throws.
            for (int k = 0; k < resVector.Count; k++)
            {
                dataPointerJson.include((JSONClass)resVector[k]);
            }

            return resVector;
        }
    }
}
