/*
 * In Awake, sets this object's local position from DeviceStatus's aspect ratio.
 */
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
		var deviceStatus = DeviceStatus.Instance;
		if (deviceStatus == null)
		{
			return;
		}
		// Only the enum's default value selects notMobileTransform; every other ratio gets
		// mobileTransform.
		transform.localPosition = deviceStatus.AspectRatio == default(DeviceStatus.AspectRatioSupport) ? notMobileTransform : mobileTransform;
	}

}
