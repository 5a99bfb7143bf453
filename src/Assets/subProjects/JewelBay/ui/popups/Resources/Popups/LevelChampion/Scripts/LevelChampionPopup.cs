/*
 * Shows the top results for a level. The first result goes to the main container, and the second
 * and third to the silver and bronze containers, which are hidden when those results are absent.
 * The label text is formatted with the level name. Sharing posts a level post built from that name
 * as a number, then closes the popup.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.ui.popups.Resources.Popups.LevelChampion.Scripts
{
	public class LevelChampionPopup : BaseNGUIPopup
	{
		[SerializeField]
		private OvertakeUserContainer userContainer;
		
		[SerializeField]
		private OvertakeUserContainer silverFriendContainer;
		
		[SerializeField]
		private OvertakeUserContainer bronzeFriendContainer;

		[SerializeField] private UILabel levelLabel;
		
		private List<UserLevelResult> _levelResults;
		private string _levelName;
		private ISocialNetworkService _social;
		
		public void Setup(List<UserLevelResult> levelResults, string levelName)
		{
			_levelResults = levelResults;
			_levelName = levelName;

			// A null or empty list is reported as a NullReferenceException before any container is
			// filled.
			if(_levelResults == null || _levelResults.Count < 1)
				throw new NullReferenceException();
			
			SetUserContainer(_levelResults[0], userContainer);

			if (_levelResults.Count >= 2)
			{
				silverFriendContainer.gameObject.SetActive(true);
				SetUserContainer(_levelResults[1], silverFriendContainer);
			}
			else
			{
				silverFriendContainer.gameObject.SetActive(false);
			}

			if (_levelResults.Count >= 3)
			{
				bronzeFriendContainer.gameObject.SetActive(true);
				SetUserContainer(_levelResults[2], bronzeFriendContainer);
			}
			else
			{
				bronzeFriendContainer.gameObject.SetActive(false);
			}
			
			// The label's own text is the format string, so its {0} placeholder is replaced. After
			// the first call the placeholder is gone, and a second Setup leaves the text
			// unchanged.
			levelLabel.text = string.Format(levelLabel.text, _levelName);
		}

		public void OnShareButton()
		{
			_social = (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
			// Convert.ToInt32 requires _levelName to be a decimal integer string and throws
			// FormatException otherwise.
			_social.PostToUserPage(new LevelKingUserPost(Convert.ToInt32(_levelName), _social.SocialNetworkTag));
			onCloseButton();
		}

		private void SetUserContainer(UserLevelResult result, OvertakeUserContainer container)
		{
			container.Score.text = $"{result.score}";
			// A result without a user keeps the container's previous user and picture; only the
			// score is replaced.
			if (result.user != null)
				container.User = result.user;
		}
	}
}
