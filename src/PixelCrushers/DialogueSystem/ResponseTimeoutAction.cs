namespace PixelCrushers.DialogueSystem {
	/// <summary>
	/// What to do when response choice timer expires:
	/// * ChooseFirstResponse: Choose the first valid response.
	/// * EndConversation: End the conversation.
	/// </summary>
	public enum ResponseTimeoutAction {
		/// <summary>
		/// Chosen when the response timer runs out.
		/// </summary>
		ChooseFirstResponse,
		EndConversation
	}
}
