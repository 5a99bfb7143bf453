using UnityEngine;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Holds the quest log's animations (the QuestLogAnimation components below it, found by their
/// animationName) and locks the quest log while one of them plays.
/// </summary>
public class QuestLogAnimationController : MonoBehaviour
{
	public QuestLogWindow questLog;

	/// <summary>
	/// Null when no animation has that name.
	/// </summary>
	public QuestLogAnimation GetAnimation(string animationName)
	{
		foreach (QuestLogAnimation animation in GetComponentsInChildren<QuestLogAnimation>(true))
		{
			if (animation.animationName == animationName)
			{
				return animation;
			}
		}
		return null;
	}

	/// <summary>
	/// Locks nest: each LockQuestLog needs its UnlockQuestLog.
	/// </summary>
	public void LockQuestLog()
	{
		if (questLog != null)
		{
			questLog.Lock();
		}
	}

	public void UnlockQuestLog()
	{
		if (questLog != null)
		{
			questLog.UnLock();
		}
	}
}
