// Stand-in for the Android local-notification plugin (LocalNotification): scheduled notifications are kept in
// Scheduled, one per id (scheduling an id again replaces it), until cancelled; nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
	public sealed class Notification
	{
		public int Id;
		// Milliseconds, as the callers give them.
		public long Delay;
		// Repeat interval in milliseconds; zero for a notification that comes once.
		public long Timeout;
		public string Title;
		public string Message;
		public Color32 Color;
		public bool Sound;
		public bool Vibrate;
		public bool Lights;
		public string Icon;
		public DateTime ScheduledAt;
	}

	public static readonly List<Notification> Scheduled = new List<Notification>();

	public static void SendNotification(int id, long delay, string title, string message, Color32 color, bool sound, bool vibrate, bool lights, string icon)
	{
		SendRepeatingNotification(id, delay, 0, title, message, color, sound, vibrate, lights, icon);
	}

	public static void SendRepeatingNotification(int id, long delay, long timeout, string title, string message, Color32 color, bool sound, bool vibrate, bool lights, string icon)
	{
		CancelNotification(id);
		Scheduled.Add(new Notification
		{
			Id = id, Delay = delay, Timeout = timeout, Title = title, Message = message, Color = color,
			Sound = sound, Vibrate = vibrate, Lights = lights, Icon = icon, ScheduledAt = DateTime.Now
		});
		Debug.Log("LocalNotification stand-in: notification " + id + " scheduled in " + delay + (timeout > 0 ? ", repeating every " + timeout : string.Empty) + ": " + title);
	}

	public static void CancelNotification(int id)
	{
		Scheduled.RemoveAll(n => n.Id == id);
	}
}
