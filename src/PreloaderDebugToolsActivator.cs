/*
 * While the debug UI flag is on, the third counted click and every later one activates every child
 * object.
 */
using UnityEngine;

public class PreloaderDebugToolsActivator : MonoBehaviour
{
	private int clicks = 0;

	public void Clicked()
	{
		if (!DebugModel.ShowDebugUI)
			return;
		
		++clicks;
		if (clicks >= 3)
		{
			for (int i = 0; i < transform.childCount; i++)
				transform.GetChild(i).gameObject.SetActive(true);
		}
	}
}
