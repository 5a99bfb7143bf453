using SocialClientModule;
using UnityEngine;

/// <summary>
/// A friend as the friend lists show it: the social user, the progress the game server knows
/// for it, and the list's marks. A friend without server progress is at level 0.
/// </summary>
public class SocialUserWithProgress
{
	public ISocialUser User { get; private set; }
	public UserResult Result { get; private set; }

	/// <summary>
	/// Chosen in the list for the popup's action.
	/// </summary>
	public bool Marked { get; set; }

	/// <summary>
	/// Already has an outgoing request of the popup's type.
	/// </summary>
	public bool AlreadyMarked { get; set; }

	/// <summary>
	/// The texture of the list item now showing this friend.
	/// </summary>
	public UITexture PictureHolder { get; set; }

	public SocialUserWithProgress(ISocialUser user)
	{
		User = user;
		Result = new UserResult() { uid = user.Id, user = user };
	}

	public SocialUserWithProgress(UserResult result)
	{
		User = result.user;
		Result = result;
	}

	public int Level
	{
		get { return Result.level; }
	}

	public string Name
	{
		get { return User.Name; }
	}

	public bool ProfilePictureLoaded
	{
		get { return User.ProfilePicture != null && User.ProfilePicture.IsPictureLoaded && User.ProfilePicture.PictureSprite != null; }
	}
}
