namespace PixelCrushers.DialogueSystem {

	/// <summary>
	/// Standard interface that UI Dialogue Systems must implement to support
	/// text input.
	/// </summary>
	public interface ITextFieldUI
	{
		
		/// <summary>
		/// Have the UI system start getting text input from the player.
		/// </summary>
		void StartTextInput(string labelText, string text, int maxLength, AcceptedTextDelegate acceptedText);
		
		/// <summary>
		/// Tells the UI system to cancel text input (abort).
		/// </summary>
		void CancelTextInput();
	}
	
}
