/*
 * Each time the component is enabled, it hides both an animated and a static variant of an object.
 * It then shows the animated one when the scene's FXDisabler reports IsShowAnim, or the static one
 * otherwise.
 */
using UnityEngine;

public class IsoObjectAnimationDisabler : MonoBehaviour
{
	[SerializeField]
	private Animator animateObject;

	[SerializeField]
	private GameObject staticObject;

	[SerializeField]
	private string stateName = "basic";

	private void OnEnable()
	{
		ChooseObject();
	}

	private void ChooseObject()
	{
		if (animateObject == null || staticObject == null)
			return;

	    animateObject.gameObject.SetActive(false);
	    staticObject.SetActive(false);

	    FXDisabler fxDisabler = (FXDisabler) Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(FXDisabler));

	    // Without an FXDisabler both variants stay hidden.
	    if (fxDisabler == null)
	        return;

		if (fxDisabler.IsShowAnim)
		{	
			animateObject.gameObject.SetActive(true);
			// The state starts at a random normalized time between 0 and 1.
			animateObject.Play(stateName, -1, Random.Range(0f, 1f));
		}
		else
		{	
			staticObject.SetActive(true);
		}
	}
}
