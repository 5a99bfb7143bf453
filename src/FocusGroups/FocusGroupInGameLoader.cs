namespace FocusGroups
{
	/// <summary>
	/// Registered by the loader beside FocusGroupProductsLoader. The levels of the player's focus
	/// group come with the login answer and the game data (FocusGroupController,
	/// InGameModelProvider), so it has nothing to load of its own.
	/// </summary>
	public class FocusGroupInGameLoader
	{
	}
}
