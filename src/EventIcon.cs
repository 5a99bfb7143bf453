/*
 * Shows the event icon's texture only while the event is running. If the event starts later, the
 * eventActivated handler shows the texture and unsubscribes itself.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

public class EventIcon : MonoBehaviour {

	[SerializeField]
	private UITexture sprite;

	/// <summary>
	/// Resolved again on every access, so it can be null once the controller is gone.
	/// </summary>
	private CocktailEventController eventController
	{
		get { return SceneComponentProvider.GetComponent(typeof(CocktailEventController)) as CocktailEventController; }
	}

	private void Awake()
	{
		if (eventController != null)
		{
			if (!eventController.IsEventActive)
			{
				ActivateImage(false);
				eventController.eventActivated += EventActivated;
			} else
			{
				ActivateImage(true);
			}
		}
	}

	private void EventActivated()
	{
		ActivateImage(true);

		if (eventController != null) eventController.eventActivated -= EventActivated;
	}

	private void OnDestroy()
	{
		if (eventController != null)
		{
			eventController.eventActivated -= EventActivated;
		}
	}

	private void ActivateImage(bool value)
	{
		sprite.enabled = value;
	}
}
