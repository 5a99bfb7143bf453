/*
 * Its single public method deactivates the GameObject this component is attached to.
 */
using UnityEngine;

public class PanelDisabler : MonoBehaviour
{
	public void hide()
	{
		gameObject.SetActive(false);
	}
}
