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
		/// DateTime.TryParse. A culture change between the two can give a wrong date, or the default
		/// where the value does not parse.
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
                DateTime.TryParse(json[key], out model.StartTime);
			
			key = "EndTime";
			if (json[key] != null)
				DateTime.TryParse(json[key], out model.EndTime);
			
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
