/*
 * Declares an empty MonoBehaviour type that has only a parameterless constructor and no behavior.
 */
using UnityEngine;

namespace Assets.modules.GUILocker
{
	public class AbstractGUILocker : MonoBehaviour
	{
		public AbstractGUILocker()
		{
		}
	}
}
