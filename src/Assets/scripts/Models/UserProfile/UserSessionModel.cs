using System;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.scripts.Controllers.UserProfileControllers;

namespace Assets.scripts.Models.UserProfile
{
	[Serializable]
	public class UserSessionModel
	{
		public DateTime StartTime;
		public DateTime EndTime;
		public string ExitSceneName;
		public int LifeCount;
		public string ExitLevel;
		
		/// <summary>
		/// Dates use the current culture's default format, and FromJson reads them back with
		/// DateTime.Parse. A culture change between the two can fail to parse or give a wrong date.
		/// </summary>
		public JSONNode ToJson()
		{
			return new JSONClass
			{
				["StartTime"] = StartTime.ToString(),
				["EndTime"] = EndTime.ToString(),
				["ExitSceneName"] = ExitSceneName,
				["LifeCount"] = LifeCount.ToString(),
				["ExitLevel"] = ExitLevel,
			};
		}

		/// <summary>
		/// Missing keys leave the default values in place.
		/// </summary>
		public static UserSessionModel FromJson(JSONNode json)
        {
            var model = new UserSessionModel();
            var key = "StartTime";
			if (json[key] != null)
                model.StartTime = DateTime.Parse(json[key]);
			
			key = "EndTime";
			if (json[key] != null)
				model.EndTime = DateTime.Parse(json[key]);
			
			key = "ExitSceneName";
			if (json[key] != null)
				model.ExitSceneName = json[key];	
			
			key = "LifeCount";
			if (json[key] != null)
				model.LifeCount = json[key].AsInt;
			
			key = "ExitLevel";
			if (json[key] != null)
				model.ExitLevel = json[key];
			
			return model;
		}
    }
}
