namespace PixelCrushers.DialogueSystem {
	/// <summary>
	/// When evaluating a group of mutually exclusive conditions, sometimes
	/// more than one is satisfied. The highest-priority condition is the
	/// one that is used.
	/// </summary>
	public enum ConditionPriority {
		
		/// <summary>
		/// Low priority. If multiple conditions are met, this one is not the highest priority option.
		/// </summary>
		Low,

		/// <summary>
		/// Below normal priority condition.
		/// </summary>
		BelowNormal,

		/// <summary>
		/// Normal priority condition.
		/// </summary>
		Normal,

		/// <summary>
		/// Above normal priority condition.
		/// </summary>
		AboveNormal,

		/// <summary>
		/// High priority. Always favored if multiple conditions are met.
		/// </summary>
		High
	};
}
