/*
 * Holds one user's score and stars on a level, read from a JSON object.
 */
using UnityEngine;
using Assets.modules.utils.Json;

namespace SocialClientModule
{
	public class UserLevelResult
	{
		public int score;
		public int stars;
		public string uid;
		public ISocialUser user;

		public UserLevelResult()
		{
		}

		public static UserLevelResult FromJSON(JSONClass c)
		{
			UserLevelResult r = new UserLevelResult();
			r.score = int.Parse((string)c["score"]);
			r.stars = int.Parse((string)c["stars"]);

			JSONNode u = c["user"];
			// When user is not a JSON object this returns null, even though score and stars were
			// already parsed.
			if (u.GetType() != typeof(JSONClass))
			{
				return null;
			}

			r.uid = (string)u["uid"];
			return r;
		}
	}
}
