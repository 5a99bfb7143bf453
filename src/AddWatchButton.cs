/*
 * Button component holding a label, whose Click handler does nothing.
 */
using UnityEngine;

public class AddWatchButton : MonoBehaviour {

	public UILabel label;

	public void Click()
	{
	}
}
