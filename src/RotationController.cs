/*
 * Copies the local pose of one of two template transforms onto this object at start and on every
 * resolution change, picking by screen orientation.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

public class RotationController : MonoBehaviour
{
	[SerializeField]
	[Header("Rotation items")]
	private Transform _landscapeTransform;
	[SerializeField]
	private Transform _portraitTransform;
	
	private Assets.Modules.utils.DeviceStatus.DeviceStatus _deviceStatus;
	
	private void Start()
	{
		_deviceStatus = Assets.Modules.utils.DeviceStatus.DeviceStatus.Instance;
		if (_deviceStatus == null)
		{
			return;
		}
		_deviceStatus.OnResolutionChange += ResolutionChange;
		ResolutionChange(_deviceStatus.Resolution);
	}
	/// <summary>
	/// Width / height above 1 uses the landscape template; otherwise the portrait one, so a square
	/// screen such as 1080 / 1080 = 1 counts as portrait.
	/// </summary>
	private void ResolutionChange(Vector2 resolution)
	{
		var d = resolution.x/resolution.y;
		if (d > 1)
		{
			transform.localPosition = _landscapeTransform.localPosition;
			transform.localRotation = _landscapeTransform.localRotation;
			transform.localScale = _landscapeTransform.localScale;
		}
		else
		{
			transform.localPosition = _portraitTransform.localPosition;
			transform.localRotation = _portraitTransform.localRotation;
			transform.localScale = _portraitTransform.localScale;
		}
	}

	/// <summary>
	/// Unsubscribes so DeviceStatus no longer calls into a destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		if (_deviceStatus != null)
		{
			_deviceStatus.OnResolutionChange -= ResolutionChange;
		}
	}
}
