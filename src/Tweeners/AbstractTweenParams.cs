/*
 * Base MonoBehaviour for the tween components, giving subclasses a square-root-of-two constant.
 */
using UnityEngine;

namespace Tweeners
{
	public class AbstractTweenParams : MonoBehaviour
	{
		protected const float SQRT_2 = 1.4142135f;
	}
}
