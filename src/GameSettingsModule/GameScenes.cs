namespace GameSettingsModule
{
	/// <summary>
	/// Список комнат игры
	/// </summary>
	public enum GameScenes
	{
		/// <summary>
		/// Game scenes; scene names must match these identifiers.
		/// </summary>
		InGame,
		Lobby,
        Preloader,
        Downloading,
        Cafe
	}
}
