namespace PixelCrushers.DialogueSystem {

	/// <summary>
	/// Interface for a UI to display a bark.
	/// </summary>
	public interface IBarkUI {
	
		/// <summary>
		/// Barks the specified subtitle.
		/// </summary>
		/// <param name="subtitle">Subtitle.</param>
		void Bark(Subtitle subtitle);

		/// <summary>
		/// Returns true if a bark is playing and hasn't finished yet.
		/// </summary>
		bool IsPlaying { get; }
	}

}
