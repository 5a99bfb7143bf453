using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;

namespace SocialClientModule
{
	/// <summary>
	/// Joins a friend list with the friends' progress from the game server. AgregationComplete is
	/// raised once both have arrived; friends the server has no progress for are kept at level 0,
	/// and a failed progress load keeps every friend that way.
	/// </summary>
	public class FriendAgregator
	{
		public event Action<List<SocialUserWithProgress>> AgregationComplete;

		private UserProgressController progressController;
		private List<ISocialUser> friends;
		private List<UserResult> results;

		public void LoadUserProgress()
		{
			progressController = (UserProgressController)ComponentProvider.GetProviderComponent(typeof(UserProgressController));
			if (progressController == null)
			{
				OnUserResultsLoaded(false, null);
				return;
			}
			progressController.UserResultsLoaded += OnUserResultsLoaded;
			progressController.LoadUsersResults();
		}

		public void RecieveFriends(List<ISocialUser> users)
		{
			friends = users;
			TryAgregate();
		}

		private void OnUserResultsLoaded(bool success, List<UserResult> userResults)
		{
			if (progressController != null)
				progressController.UserResultsLoaded -= OnUserResultsLoaded;

			results = success && userResults != null ? userResults : new List<UserResult>();
			TryAgregate();
		}

		private void TryAgregate()
		{
			if (friends == null || results == null)
				return;

			Dictionary<string, UserResult> resultById = new Dictionary<string, UserResult>();
			foreach (UserResult result in results)
			{
				resultById[result.uid] = result;
			}

			List<SocialUserWithProgress> users = new List<SocialUserWithProgress>();
			foreach (ISocialUser friend in friends)
			{
				UserResult result;
				if (resultById.TryGetValue(friend.Id, out result))
				{
					result.user = friend;
					users.Add(new SocialUserWithProgress(result));
				}
				else
				{
					users.Add(new SocialUserWithProgress(friend));
				}
			}

			if (AgregationComplete != null)
				AgregationComplete(users);
		}
	}
}
