/*
 * Asks for Android storage read and write permissions when either is missing, and quits the app if
 * the user refuses. On other platforms the check passes and nothing is requested.
 */
using UnityEngine;

public class AndroidPermissionRequester 
{

	const string READ_STORAGE_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";
	const string WRITE_STORAGE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";

	public void RequestPermissions()
	{
		if (CheckPermissions()==false)
			OnGrantButtonPress ();
	}

	bool CheckPermissions()
	{
		if (Application.platform != RuntimePlatform.Android)
			return true;

		// Both permissions must be granted, and one missing is enough to request the pair again.
		return AndroidPermissionsManager.IsPermissionGranted(READ_STORAGE_PERMISSION) && AndroidPermissionsManager.IsPermissionGranted(WRITE_STORAGE_PERMISSION);
	}

	public void OnGrantButtonPress()
	{
		AndroidPermissionsManager.RequestPermission(new[] { READ_STORAGE_PERMISSION, WRITE_STORAGE_PERMISSION}, new AndroidPermissionCallback(
		grantedPermission =>
			{ 
			}
			,
		deniedPermission =>
			{ 
				Application.Quit();
			}
			,
		deniedPermissionAndDontAskAgain =>
			{ 
				Application.Quit();
			}
		));
	}
}
