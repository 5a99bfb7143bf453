using System;
using Assets.modules.utils.Json;

[Serializable]
public class AdvertismentModel
{
    public DateTime ShowTime;

    public AdvertismentModel()
    {
    }

    public JSONNode ToJson()
    {
        var jsonClass = new JSONClass
        {
            {"ShowTime", ShowTime.ToString()}
        };
        return jsonClass;
    }

    public static AdvertismentModel FromJson(JSONNode json)
    {
        var advertismentModel = new AdvertismentModel();
        var nodeName = "ShowTime";
        if (json[nodeName] != null)
        {
            // Parse throws on a malformed value, failing the enclosing profile load.
            advertismentModel.ShowTime = DateTime.Parse(json[nodeName]);
        }
        return advertismentModel;
    }
}
