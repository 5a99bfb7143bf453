/*
 * Forwards a click on this object into a submit of the linked UIInput.
 */
using UnityEngine;

public class AcceptButtonClicker : MonoBehaviour {

	public UIInput input;

	void OnClick()
	{
		input.Submit();
	}
}
