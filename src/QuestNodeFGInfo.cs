using System;

/// <summary>
/// A quest's settings for one focus group: the quest belongs to the group fgId, and stars, when
/// positive, overrides the stars the quest requires in that group.
/// </summary>
[Serializable]
public class QuestNodeFGInfo
{
	public int fgId;
	public int stars;

	public QuestNodeFGInfo(int fgId, int stars)
	{
		this.fgId = fgId;
		this.stars = stars;
	}
}
