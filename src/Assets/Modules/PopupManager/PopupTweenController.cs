/*
 * Holds a pair of tweeners from the same object, one for appearing and one for disappearing, which
 * Reset assigns in component order.
 */
using UnityEngine;

namespace Assets.Modules.PopupManager
{
	[RequireComponent(typeof(CustomTweener), typeof(CustomTweener))]
	public class PopupTweenController : MonoBehaviour
	{
		public CustomTweener appAnim;
		public CustomTweener disappAnim;

		private void Reset()
		{
			CustomTweener[] tweens = GetComponents<CustomTweener>();
			if (tweens.Length != 2)
			{
				Debug.LogError("Must be 2 tweens");
			}
			else
			{
				appAnim    = tweens[0];
				disappAnim = tweens[1];
			}
		}
	}
}
