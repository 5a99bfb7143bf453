namespace PixelCrushers.DialogueSystem
{

	using System;

	/// <summary>
	/// Contains data for the OnSelectedResponseChanged event.
	/// </summary>
	public class SelectedResponseEventArgs : System.EventArgs
	{
		
		/// <summary>
		/// The chosen response.
		/// </summary>
		public Response response;
		
		/// <summary>
		/// Creates a SelectedResponseEventArgs with the specified response.
		/// </summary>
		/// <param name='response'>
		/// Chosen response.
		/// </param>
		public SelectedResponseEventArgs(Response response)
		{
			// response may be null. DestinationEntry then returns null instead of throwing.
			this.response = response;
		}
		
		/// <summary>
		/// Gets the destination dialogue entry of the chosen response.
		/// </summary>
		/// <value>
		/// The destination dialogue entry.
		/// </value>
		public DialogueEntry DestinationEntry { get { return (response == null) ? null : response.destinationEntry; } }
	}
}
