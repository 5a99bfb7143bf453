/*
 * In Awake, moves this camera to a set position and field of view when DeviceStatus reports a 16:9
 * or 16:10 aspect ratio; other ratios keep the scene values.
 */
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using UnityEngine;

/**
 * CameraDiagonalController class.
 * 
 * Change camera parameters for unification beetween devices screen diagonal .
 * 
 */
public class CameraDiagonalController : MonoBehaviour
{
	/// <summary>
	/// Applied only for the 16:9 and 16:10 cases; if no DeviceStatus is found, nothing changes.
	/// </summary>
	[SerializeField] 
	private Vector3 mobPosition = new Vector3(0f, -0.4f, -11.5f);
	[SerializeField]
	private float fieldOfView = 32f;

	private void Awake()
	{
		var deviceStatus = (DeviceStatus) SceneComponentProvider.GetComponent(typeof(DeviceStatus));
		if (deviceStatus == null)
		{
			return;
		}
		var camera = (Camera) GetComponent(typeof(Camera));
		if (deviceStatus.AspectRatio == DeviceStatus.AspectRatioSupport.Aspect16by9 || deviceStatus.AspectRatio == DeviceStatus.AspectRatioSupport.Aspect16by10)
		{
			camera.transform.position = mobPosition;
			camera.fieldOfView = fieldOfView;
		}
	}
}
