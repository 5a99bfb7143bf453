namespace Assets.modules.utils.Json
{
    /// <summary>
    /// A class that JsonParsableUtility stores as {"type": full type name, "data": ClassDataToJson()}
    /// and rebuilds with a parameterless constructor and InitFromJson.
    /// </summary>
    public interface IJsonParsable
    {
        /// <summary>
        /// False when the data does not fit; the object is then dropped.
        /// </summary>
        bool InitFromJson(JSONNode json);

        JSONNode ClassDataToJson();
    }
}
