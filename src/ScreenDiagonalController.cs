using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using UnityEngine;

/**
 * ScreenDiagonalController class.
 * 
 * Сode for changing unity object`s parents with parameters, such as size, screen diagonal e.t.c. 
 * 
 */
public class ScreenDiagonalController : MonoBehaviour
{
	[SerializeField]
	[Header("Changing items")]
	private Transform notMobileTransform;
	[SerializeField]
	private Transform mobileTransform;

	private void Awake()
	{
		var deviceStatus = DeviceStatus.Instance;
		if (deviceStatus == null)
		{
			return;
		}		
		// 16:9 and 16:10 use the mobile parent; position resets to the new parent's origin.
		transform.parent = deviceStatus.AspectRatio == DeviceStatus.AspectRatioSupport.Aspect16by9 || deviceStatus.AspectRatio == DeviceStatus.AspectRatioSupport.Aspect16by10
			? mobileTransform
			: notMobileTransform;
		transform.localPosition = Vector3.zero;
	}

}
