using System;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Gives the reward of a finished quest (its rewardProduct) or of a completed location (its
/// "Reward" field) once: the reward popup shows the reward and grants it when closed, and a
/// persistent pref remembers that it was received.
/// </summary>
public static class QuestRewardUtility
{
	private const string QUEST_REWARD_PREF = "QuestReward.";
	private const string LOCATION_REWARD_PREF = "LocationReward.";
	private const string LOCATION_REWARD_FIELD = "Reward";

	private static UserDataBinder PrefBinder
	{
		get { return ComponentProvider.GetProviderComponent(typeof(UserDataBinder)) as UserDataBinder; }
	}

	public static bool IsRewardReceived(Quest quest)
	{
		return IsReceived(QUEST_REWARD_PREF + quest.Name);
	}

	public static bool IsRewardReceived(Location location)
	{
		return IsReceived(LOCATION_REWARD_PREF + location.id);
	}

	/// <summary>
	/// rewardReceived is called once the reward popup is closed; a quest without a reward counts
	/// as rewarded at once.
	/// </summary>
	public static void TryGiveReward(Quest quest, string rewardPopupResource, Action<Quest> rewardReceived)
	{
		GiveReward(quest.rewardProduct, QUEST_REWARD_PREF + quest.Name, rewardPopupResource, () => rewardReceived(quest));
	}

	public static void TryGiveReward(Location location, string rewardPopupResource, Action<Location> rewardReceived)
	{
		GiveReward(location.LookupValue(LOCATION_REWARD_FIELD), LOCATION_REWARD_PREF + location.id, rewardPopupResource, () => rewardReceived(location));
	}

	private static bool IsReceived(string prefName)
	{
		return !string.IsNullOrEmpty(PrefBinder.GetString(prefName, string.Empty));
	}

	private static void GiveReward(string reward, string prefName, string rewardPopupResource, Action rewardReceived)
	{
		if (string.IsNullOrEmpty(reward))
		{
			PrefBinder.SavePrefsModifications(prefName);
			rewardReceived();
			return;
		}

		Singleton<PopupManager>.Instance.OpenPopup(rewardPopupResource,
			popup => popup.ObjectiveInit(new object[] { reward }),
			popup =>
			{
				PrefBinder.SavePrefsModifications(prefName);
				rewardReceived();
			});
	}
}
