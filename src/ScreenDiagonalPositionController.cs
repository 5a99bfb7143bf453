using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using UnityEngine;

/**
 * ScreenDiagonalPositionController class.
 * 
 * Сode for changing unity object`s positions depending screen diagonal
 * 
 */
public class ScreenDiagonalPositionController : MonoBehaviour
{
	[SerializeField]
	[Header("Changing items")]
	private Vector3 notMobileTransform;
	[SerializeField]
	private Vector3 mobileTransform;

	private void Awake()
	{
		var scene = DeviceStatus.Instance;
		if (scene == null)
		{
			return;
		}
		// The enum's default value gets the non-mobile position; every other ratio gets the mobile
		// one.
		transform.localPosition = scene.AspectRatio == default(DeviceStatus.AspectRatioSupport) ? notMobileTransform : mobileTransform;
	}

}
