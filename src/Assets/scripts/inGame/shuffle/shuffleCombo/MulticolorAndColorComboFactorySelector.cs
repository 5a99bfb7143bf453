
/*
 * Declares a selector that adds nothing to ShuffleComboSelectorByView.
 */
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
	public class MulticolorAndColorComboFactorySelector : ShuffleComboSelectorByView
	{
	}
}
