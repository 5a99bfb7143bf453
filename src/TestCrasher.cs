/*
 * Draws two debug buttons that start background tasks through HardTaskManager. One checks free
 * disk space and logs the result, then logs a test exception when it completes. The other logs an
 * exception inside the task, then logs that the task returned.
 */
using System;
using SimpleDiskUtils;
using UnityEngine;

public class TestCrasher : MonoBehaviour
{
	void OnGUI()
	{
		if (GUI.Button(new Rect(10, 10, 100, 100), "MWA-HA-HA"))
		{
			HardTaskManager.runHardTask(
				(args) =>
				{
					int res = DiskUtils.CheckAvailableSpace(true);
					Debug.LogError(res);
					return null;
				},
				(args) =>
				{
					Debug.LogError(new Exception("Test crash1"));
				},
				null);
		}

		if (GUI.Button(new Rect(120, 10, 100, 100), "No MWA-HA-HA"))
		{
			HardTaskManager.runHardTask(
				(args) =>
				{
					Debug.LogException(new Exception("Test crash2"));
					return null;
				},
				(args) =>
				{
					Debug.LogError("Task returned");
				},
				null);
		}
	}
}
