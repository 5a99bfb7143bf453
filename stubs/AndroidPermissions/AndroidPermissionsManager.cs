// Stand-in for the Android runtime-permissions plug-in that src/AndroidPermissionRequester.cs calls.
// Permissions live in the Android activity, reached through the Java bridge; there is none off a
// device, so both calls fail the way the engine's Java bridge does here (AndroidJavaException).
// The game only calls them when Application.platform is Android.
using System;
using UnityEngine;

public class AndroidPermissionCallback
{
	public readonly Action<string> OnPermissionGranted;
	public readonly Action<string> OnPermissionDenied;
	public readonly Action<string> OnPermissionDeniedAndDontAskAgain;

	public AndroidPermissionCallback(Action<string> onGranted, Action<string> onDenied, Action<string> onDeniedAndDontAskAgain)
	{
		OnPermissionGranted = onGranted;
		OnPermissionDenied = onDenied;
		OnPermissionDeniedAndDontAskAgain = onDeniedAndDontAskAgain;
	}
}

public static class AndroidPermissionsManager
{
	public static bool IsPermissionGranted(string permissionName)
	{
		throw NoActivity(permissionName);
	}

	public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
	{
		throw NoActivity(string.Join(", ", permissionNames));
	}

	static AndroidJavaException NoActivity(string permissions)
	{
		return new AndroidJavaException("No Android activity here: cannot check or ask for " + permissions + " off an Android device.");
	}
}
