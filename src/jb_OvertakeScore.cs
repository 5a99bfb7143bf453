/*
 * Popup shown for overtaking a friend on a level. Setup puts the user at place and the friend at
 * place + 1, then formats the level label with the level name. Sharing sends the friend an
 * overtake notification for that level and closes the popup. Setup requires at least two results
 * whose users are set.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using SocialClientModule;
using UnityEngine;

public class jb_OvertakeScore : BaseNGUIPopup
{
	[SerializeField] private OvertakeUserContainer _userContainer;
	[SerializeField] private OvertakeUserContainer _friendContainer;
	[SerializeField] private UILabel _levelLabel;
	
	private string _lvlName;
	private List<UserLevelResult> _userResults;
	private int _place;

	private ISocialNetworkService _social;
	
	public void Setup(string lvlNumber, List<UserLevelResult> ur, int place)
	{
		_lvlName      = lvlNumber;
		_userResults = ur;
		_place = place;

		SetUserContainer(_userContainer, _userResults[0], _place);
		SetUserContainer(_friendContainer, _userResults[1], _place + 1);

		SetLevelLabel();
	}

	public void ShareButton()
	{
		_social = (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
		List<ISocialUser> users = new List<ISocialUser>(){_userResults[1].user};
		_social.SendNotification(users,
         new OvertakeScoreNotification(Convert.ToInt32(_lvlName)).text);
		onCloseButton();
	}

	private void SetUserContainer(OvertakeUserContainer userContainer, UserLevelResult result, int place)
	{
		// Only the first space-separated word is shown; for example, "Ann Lee" displays as "Ann".
		string[] splittedName = result.user.Name.Split(' ');
		
		userContainer.User = result.user;
		userContainer.Name.text = splittedName[0];
		userContainer.Place.text = $"{place}";
		userContainer.Score.text = $"{result.score}";
	}

	private void SetLevelLabel()
	{
		// The label's own text is the format string, so its placeholder is consumed on the first
		// call.
		_levelLabel.text = string.Format(_levelLabel.text, _lvlName);
	}
}
