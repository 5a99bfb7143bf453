/*
 * A scenario condition that holds only while the cocktail event is running and its progress lies
 * between progressStart and progressFinish inclusive; for example, 3 to 5 matches 3, 4 and 5.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using UnityEngine;

public class CocktailIdleScenarioItem : IdleScenarioItem
{
	[SerializeField] int progressStart;
	[SerializeField] int progressFinish;
	public override bool CheckCondition()
	{
		CocktailEventController cec = SceneComponentProvider.GetComponent(typeof(CocktailEventController)) as CocktailEventController;

		if (!cec.IsEventActive) return false;

		int progress = cec.GetProgress();
		if (progress >= progressStart && progress <= progressFinish)
		{
			return true;
		}
		return false;
	}
}
