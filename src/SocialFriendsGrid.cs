/*
 * Fills a level's friend leaderboard with real or invented scores. When the social service is
 * logged in, SetUp requests the level's top results, and LevelResults puts the best ones, sorted
 * by score, into the first slots. MakeFake invents scores for the remaining slots. Without a
 * login, every slot is invented and the login button shows; a successful login from that popup
 * loads real results. Slot scores and the _users array are swapped together, so each user stays
 * with its score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialClientModule;
using UnityEngine;
using Assets.Modules.utils.singletone;
using ComponentProvider = Assets.Modules.utils.singletone.ComponentProvider;
using PopupManager = Assets.Modules.PopupManager.PopupManager;

public class SocialFriendsGrid : MonoBehaviour
{
	// ReSharper disable once UndeclaredNamespace
	[SerializeField] protected List<NGUISocialPlayerView> _friends;
	[SerializeField] protected string loginPopupResource = "LoginPopup/jb_LoginPopup";
	protected ISocialUser[] _users;
	[SerializeField] protected GameObject _loginButton;
	[SerializeField] protected GameObject _friendsGrid;
	[SerializeField] protected bool _showFakeWithoutLogin;
	protected LvlModel _lvlModel;
	protected UserProgressController _progress;
	protected ISocialNetworkService _social;
	protected int _count;
	protected ModulesController _loginPopupSocialComponentController;


	public virtual void SetUp(LvlModel lvlModel)
	{
		_lvlModel = lvlModel;
		// The user array only grows. It is reused when already large enough, and its first slots
		// are cleared.
		if (_users == null || _users.Length < _friends.Count)
		{
			_users = new ISocialUser[_friends.Count];
		}

		for (int i = 0; i < _friends.Count; i++)
		{
			_users[i] = null;
		}

		_social = (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
		if (_social != null && _social.IsLogIn)
		{
			_progress = (UserProgressController) ComponentProvider.GetProviderComponent(typeof(UserProgressController));
			_progress.UserTopsLoaded += LevelResults;
			_progress.LoadUsersTop(lvlModel.Name, _friends.Count);
			return;
		}
		
		MakeFake(0);

		if (_loginButton == null) return;
		
		_friendsGrid.SetActive(_showFakeWithoutLogin);
		_loginButton.SetActive(true);
	}

	private void OnDestroy()
	{
		if (_progress != null)
		{
			_progress.UserTopsLoaded -= LevelResults;
		}

		if (_loginPopupSocialComponentController != null)
		{
			_loginPopupSocialComponentController.SessionOperationCompleted -= OnLoginPopupClosed;
		}
	}

	private void LevelResults(bool status, List<UserLevelResult> list)
	{
		if (!status || list == null) return;
		// Only as many results as there are slots are used, and the list is sorted descending so
		// the highest score comes first.
		_count = list.Count < _friends.Count ? list.Count : _friends.Count;
		list.Sort((a, b) => { return b.score - a.score; });
		for (int i = 0; i < _count; i++)
		{
			_users[i] = list[i].user;
			if (list[i].user != null)
			{
				_friends[i].user = list[i].user;
			}
			_friends[i].score = list[i].score;
		}

		MakeFake(_count);
	}

	protected void MakeFake(int count)
	{
		int max = -1;
		int min = int.MaxValue;

		// Without lobby data nothing is invented, and the slots keep their current scores.
		if (_lvlModel.LobbyData == null) return;
		
		for (int i = 0; i < _lvlModel.LobbyData.Stars.Count; i++)
		{
			if (_lvlModel.LobbyData.Stars[i] > max)
			{
				max = _lvlModel.LobbyData.Stars[i];
			}

			if (_lvlModel.LobbyData.Stars[i] < min)
			{
				min = _lvlModel.LobbyData.Stars[i];
			}
		}

		// No star thresholds: the max becomes a random 10000..50000 and the min starts from the
		// same value.
		if (max == -1)
		{
			max = Mathf.RoundToInt(50000 * UnityEngine.Random.Range(0.2f, 1f));
			min = max;
		}

		// Widens the range: max rises by up to 10% and min drops by up to 10%. For example, star
		// thresholds 1000 and 3000 give a max of 3000 to 3300 and a min of 900 to 1000.
		max = Mathf.RoundToInt(max * UnityEngine.Random.Range(1f, 1.1f));
		min = Mathf.RoundToInt(min * UnityEngine.Random.Range(0.9f, 1f));

		// With no real results, the first slot takes max and the loop below starts at slot 1.
		if (count == 0)
		{
			count++;
			_friends[0].score = max;
		}

		for (int i = count; i < _friends.Count; i++)
		{
			// Integer Random.Range excludes its upper end, so each score falls below the previous
			// one while min is lower. Landing on min lowers min by 10 to 20 percent, or by one
			// when rounding leaves it unchanged.
			_friends[i].score = UnityEngine.Random.Range(min, _friends[i - 1].score);

			if (_friends[i].score == min && min > 0)
			{
				int newMin = Mathf.RoundToInt(min * UnityEngine.Random.Range(0.8f, 0.9f));
				if (newMin == min && min > 0)
				{
					--min;
				}
				else
				{
					min = newMin;
				}
			}
		}

		// Bubble sort, descending by score, swapping users along with their scores.
		bool changed = true;
		while (changed)
		{
			changed = false;
			for (int i = 0; i < _friends.Count - 1; i++)
			{
				if (_friends[i].score < _friends[i + 1].score)
				{
					int t = _friends[i].score;
					_friends[i].score = _friends[i + 1].score;
					_friends[i + 1].score = t;
					ISocialUser u = _users[i];
					_users[i] = _users[i + 1];
					_users[i + 1] = u;
					changed = true;
				}
			}
		}

		// Slots with a null user keep their view's existing user.
		for (int i = 0; i < _friends.Count; i++)
		{
			if (_users[i] != null)
			{
				_friends[i].user = _users[i];
			}
		}
	}

	protected virtual void OnLoginPopupClosed(bool res)
	{
		// A successful login hides the button, shows the grid and loads real results.
		_loginButton.SetActive(!res);
		_friendsGrid.SetActive(res);
		if (res)
		{
			SetSomeScore(res);
		}
	}

	public virtual void OnLoginButtonClick()
	{
		Singleton<PopupManager>.Instance.OpenPopup(loginPopupResource);
		if (_loginPopupSocialComponentController != null)
		{
			_loginPopupSocialComponentController.SessionOperationCompleted -= OnLoginPopupClosed;
		}
		_loginPopupSocialComponentController = ComponentProvider.GetProviderComponent(typeof(ModulesController)) as ModulesController;
		// Any earlier subscription is removed first, so only one handler is attached.
		_loginPopupSocialComponentController.SessionOperationCompleted += OnLoginPopupClosed;
	}

	protected void SetSomeScore(bool realProgress)
	{
		if (realProgress)
		{
			_progress = (UserProgressController) ComponentProvider.GetProviderComponent(typeof(UserProgressController));
			_progress.UserTopsLoaded += LevelResults;
			_progress.LoadUsersTop(_lvlModel.Name, _friends.Count);
		}
		else
		{
			MakeFake(_count);
		}
	}
}
