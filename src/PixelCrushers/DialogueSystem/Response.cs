namespace PixelCrushers.DialogueSystem
{
	/// <summary>
	/// Contains a possible response the player can select from a set of responses.
	/// </summary>
	public class Response
	{
		
		/// <summary>
		/// The text to show for the response.
		/// </summary>
		public FormattedText formattedText;
		
		/// <summary>
		/// The destination dialogue node that the response leads to.
		/// </summary>
		public DialogueEntry destinationEntry;

        /// <summary>
        /// This response is enabled if its Conditions are true.
        /// </summary>
        public bool enabled;
		
		/// <summary>
		/// Creates a Response.
		/// </summary>
		/// <param name='formattedText'>
		/// Response to show the player.
		/// </param>
		/// <param name='destinationEntry'>
		/// Destination dialogue node.
		/// </param>
		public Response(FormattedText formattedText, DialogueEntry destinationEntry, bool enabled = true)
		{
			// The values are stored as given, and a null text or destination is not checked here.
			// enabled defaults to true, so a response built without the flag is selectable.
			this.formattedText = formattedText;
			this.destinationEntry = destinationEntry;
            this.enabled = enabled;
		}
		
	}
}
