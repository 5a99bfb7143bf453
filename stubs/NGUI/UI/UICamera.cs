// Stand-in for NGUI: UICamera, the camera that takes the UI's input and tells the touched object
// (OnPress, OnClick, OnSelect messages). Click is the stand-in's touch: a player or a test calls it
// with the object a finger taps.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	/// <summary>
	/// The UI cameras that are on, first enabled first.
	/// </summary>
	public static List<UICamera> list = new List<UICamera>();

	/// <summary>
	/// The camera whose event is being sent.
	/// </summary>
	public static UICamera current;

	/// <summary>
	/// The touch being sent: -1 the left mouse button or a finger, -2 the right button, -3 the
	/// middle one; -100 when no event is being sent.
	/// </summary>
	public static int currentTouchID = -100;

	public static GameObject hoveredObject;

	static GameObject mSelected;

	Camera mCam;

	public static UICamera first { get { return list.Count > 0 ? list[0] : null; } }

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null) mCam = GetComponent<Camera>();
			return mCam;
		}
	}

	/// <summary>
	/// The object that has the focus (an input field being typed in); changing it tells the old one
	/// OnSelect(false) and the new one OnSelect(true).
	/// </summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			if (old != null) Notify(old, "OnSelect", false);
			if (value != null) Notify(value, "OnSelect", true);
		}
	}

	void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}

	/// <summary>
	/// Sends the message to the scripts of the object, if it is active.
	/// </summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (!NGUITools.GetActive(go)) return;
		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// A tap on the object: it is pressed, selected, released and clicked, in that order.
	/// </summary>
	public static void Click(GameObject go, int touchID = -1)
	{
		UICamera before = current;
		current = first;
		currentTouchID = touchID;
		hoveredObject = go;
		Notify(go, "OnPress", true);
		selectedObject = go;
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
		currentTouchID = -100;
		current = before;
	}
}
