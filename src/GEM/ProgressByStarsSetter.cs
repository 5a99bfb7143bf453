using System.Collections.Generic;

namespace GEM
{
	/// <summary>
	/// Sets each quest's QuestDelta, its share in percent of its location's progress, from the
	/// stars it requires in one focus group: within a location the quests are ordered by required
	/// stars and each gets the stars it adds over the previous one, scaled so the location sums to
	/// 100. Example: 10, 25 and 40 stars give 25, 37 and 38. A location whose quests require no
	/// stars is split evenly.
	/// </summary>
	public class ProgressByStarsSetter
	{
		public ProgressByStarsSetter(List<GEModel> questModels, int focusGroupId)
		{
			var questsByLocation = new Dictionary<int, List<QuestModel>>();
			foreach (GEModel model in questModels)
			{
				QuestModel quest = (QuestModel)model;
				List<QuestModel> quests;
				if (!questsByLocation.TryGetValue(quest.location, out quests))
				{
					quests = new List<QuestModel>();
					questsByLocation.Add(quest.location, quests);
				}
				quests.Add(quest);
			}

			foreach (List<QuestModel> quests in questsByLocation.Values)
			{
				quests.Sort((q1, q2) => GetRequiredStars(q1, focusGroupId).CompareTo(GetRequiredStars(q2, focusGroupId)));
				int maxStars = GetRequiredStars(quests[quests.Count - 1], focusGroupId);
				int prevStars = 0;
				int given = 0;
				for (int i = 0; i < quests.Count; i++)
				{
					int stars = GetRequiredStars(quests[i], focusGroupId);
					int delta;
					if (i == quests.Count - 1)
					{
						// The last quest takes what rounding left, so the location sums to 100.
						delta = 100 - given;
					}
					else if (maxStars > 0)
					{
						delta = (stars - prevStars) * 100 / maxStars;
					}
					else
					{
						delta = 100 / quests.Count;
					}
					quests[i].QuestDelta = delta;
					given += delta;
					prevStars = stars;
				}
			}
		}

		/// <summary>
		/// As QuestModel.RequiredStars, for the given focus group rather than the player's.
		/// </summary>
		private static int GetRequiredStars(QuestModel quest, int focusGroupId)
		{
			foreach (QuestNodeFGInfo focusGroup in quest.focusGroups)
			{
				if (focusGroup.fgId == focusGroupId)
				{
					if (focusGroup.stars > 0)
					{
						return focusGroup.stars;
					}
					break;
				}
			}
			return quest.baseRequiredStars;
		}
	}
}
