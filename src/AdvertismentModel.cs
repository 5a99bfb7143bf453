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
            // A value the current culture cannot read leaves ShowTime at its default instead of
            // failing the profile load.
            DateTime.TryParse(json[nodeName], out advertismentModel.ShowTime);
        }
        return advertismentModel;
    }
}
