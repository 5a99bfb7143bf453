/*
 * Serializable IPushNotification data holder whose fields Unity can store and show in the
 * inspector. Every property except expiredAction is virtual. Message and Title pass the stored
 * string through Localization.Get on every read, so their setters store the lookup argument rather
 * than display text.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseNotMonoBehaviourPushNotification : IPushNotification
{
	[SerializeField]
	private int _id;

	[Multiline]
	[SerializeField]
	private string _message;

	[SerializeField]
	private string _title;

	/// <summary>
	/// EditorNotificationService waits this many seconds before logging the notification.
	/// </summary>
	[SerializeField]
	private long _delay;

	[SerializeField]
	private bool _periodic;

	/// <summary>
	/// Passed by AndroidNotificationService as the third argument of a repeating send.
	/// </summary>
	[SerializeField]
	private long _timeOut;

	[SerializeField]
	private string _name;

	/// <summary>
	/// Sound, vibration and lights are on by default for new instances.
	/// </summary>
	[SerializeField]
	private bool _sound = true;

	[SerializeField]
	private bool _vibrate = true;

	[SerializeField]
	private bool _lights = true;

	[SerializeField]
	private Color32 _color;

	[SerializeField]
	public string _icon;

	/// <summary>
	/// Public field of a MonoBehaviour type, so Unity serializes it as a reference to a component
	/// in the scene or prefab.
	/// </summary>
	public NotificationExpiredAction _expiredAction;

	public virtual int Id
	{
		get{return _id;}
		set{_id = value;}
	}
	public virtual string Message
	{
		get { return Localization.Get(_message); }
		set { _message = value; }
	}
	public virtual string Title
	{
		get { return Localization.Get(_title); }
		set { _title = value; }
	}
	public virtual long Delay
	{
		get{return _delay;}
		set{_delay = value;}
	}
	public virtual bool Periodic
	{
		get{return _periodic;}
		set{_periodic = value;}
	}
	public virtual long TimeOut
	{
		get{return _timeOut;}
		set{_timeOut = value;}
	}
	public virtual string Name
	{
		get{return _name;}
		set{_name = value;}
	}
	public virtual Color32 Color
	{
		get{return _color;}
		set{_color = value;}
	}

	public virtual bool Sound
	{
		get{return _sound;}
		set{_sound = value;}
	}
	public virtual bool Vibrate
	{
		get{return _vibrate;}
		set{_vibrate = value;}
	}
	public virtual bool Lights
	{
		get{return _lights;}
		set{_lights = value;}
	}
	public virtual string Icon
	{
		get{return _icon;}
		set{_icon = value;}
	}

	public NotificationExpiredAction expiredAction
	{
		get { return _expiredAction; }
		set { _expiredAction = value; }
	}
}
