/*
 * Each frame, asks the scene's CocktailEventController to write the remaining event time into the
 * two labels and to switch their unit captions.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

public class EventTimer : MonoBehaviour
{
	[SerializeField]
	private UILabel day;

	[SerializeField]
	private UILabel hour;

	[SerializeField]
	private UILocalize dayLocalization;

	[SerializeField]
	private UILocalize hourLocalization;

	private CocktailEventController eventController;

	private void Start()
	{
		eventController = SceneComponentProvider.GetComponent(typeof(CocktailEventController)) as CocktailEventController;
	}

	private void Update()
	{
		eventController.DisplayRemainingTime(day, hour, dayLocalization, hourLocalization);
	}

}
