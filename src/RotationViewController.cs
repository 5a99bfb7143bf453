/*
 * Activates either the portrait or the landscape object, and deactivates the other, at start and
 * on every resolution change.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

public class RotationViewController : MonoBehaviour
{
	[SerializeField]
	[Header("Rotation items")]
	private GameObject _portrait;
	[SerializeField]
	private GameObject _landscape;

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
	/// Only a ratio above 1 counts as landscape; either object may be unassigned and is then
	/// skipped.
	/// </summary>
	private void ResolutionChange(Vector2 resolution)
	{
		var d = resolution.x / resolution.y;
		if (d > 1)
		{
			if(_landscape != null)
				_landscape.SetActive(true);
			if (_portrait != null)
				_portrait.SetActive(false);
		}
		else
		{
			if (_landscape != null)
				_landscape.SetActive(false);
			if (_portrait != null)
				_portrait.SetActive(true);
		}
	}

	private void OnDestroy()
	{
		if (_deviceStatus != null)
		{
			_deviceStatus.OnResolutionChange -= ResolutionChange;
		}
	}
}
