/*
 * Bundles what one combo group needs: the cells it hits, an optional effect, its action and flow
 * types, a start delay and special conversion rules, all set in one constructor.
 */
using Assets.Scripts.inGame.shuffle.shuffleCombo;
namespace Assets.scripts.inGame.shuffle
{
	/// <summary>
	/// Copying this struct copies the two array references, so every copy shares the same targets
	/// and specialConversions arrays.
	/// </summary>
	public struct ComboGroup
	{
		public CellPosition[] targets;
		public AbstractComboEffect groupEffect;
		public ComboActionType comboAction;
		public ComboFlowType comboFlowType;
		public float startDelay;
		public SpecialConversionRule[] specialConversions;
		public ComboGroup(CellPosition[] targets, AbstractComboEffect groupEffect, ComboActionType comboAction, ComboFlowType comboFlowType, float startDelay, SpecialConversionRule[] specialConversions)
		{
			this.targets = targets;
			this.groupEffect = groupEffect;
			this.comboAction = comboAction;
			this.comboFlowType = comboFlowType;
			this.startDelay = startDelay;
			this.specialConversions = specialConversions;
		}
		
	}
}
