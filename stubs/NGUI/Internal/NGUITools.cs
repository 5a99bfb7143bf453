// Stand-in for NGUI: NGUITools, the helpers the game calls to add, show, hide and destroy UI objects
// and to find the camera that draws a layer.
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// A new empty object under parent, on the parent's layer, at the parent's origin.
	/// </summary>
	public static GameObject AddChild(GameObject parent)
	{
		return Attach(new GameObject(), parent);
	}

	/// <summary>
	/// A copy of prefab under parent, on the parent's layer, at the parent's origin with scale one.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		return Attach(Object.Instantiate(prefab) as GameObject, parent);
	}

	// Puts go under parent, on the parent's layer, at the parent's origin with scale one.
	static GameObject Attach(GameObject go, GameObject parent)
	{
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// A new object named after T under parent, holding a new T.
	/// </summary>
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go != null ? go.GetComponentInParent<T>() : null;
	}

	/// <summary>
	/// Destroys the object at the end of the frame, but takes it out of its parent and hides it at
	/// once, so a grid repositioned in the same frame no longer sees it.
	/// </summary>
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go == null && obj is Transform) go = ((Transform)obj).gameObject;
		if (go != null)
		{
			go.SetActive(false);
			go.transform.parent = null;
			Object.Destroy(go);
		}
		else Object.Destroy(obj);
	}

	public static void DestroyChildren(Transform t)
	{
		while (t.childCount > 0) Destroy(t.GetChild(0).gameObject);
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
	}

	/// <summary>
	/// Tells the widgets under go that they were moved to another parent.
	/// </summary>
	public static void MarkParentAsChanged(GameObject go)
	{
		UIRect[] rects = go.GetComponentsInChildren<UIRect>(true);
		for (int i = 0; i < rects.Length; ++i) rects[i].ParentHasChanged();
	}

	/// <summary>
	/// The camera whose culling mask takes the layer: a UI camera first, then any enabled camera.
	/// </summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		for (int i = 0; i < UICamera.list.Count; ++i)
		{
			Camera cam = UICamera.list[i].cachedCamera;
			if (cam != null && (cam.cullingMask & mask) != 0) return cam;
		}
		Camera main = Camera.main;
		if (main != null && (main.cullingMask & mask) != 0) return main;
		Camera[] cameras = Object.FindObjectsOfType<Camera>();
		for (int i = 0; i < cameras.Length; ++i)
		{
			if (cameras[i].enabled && (cameras[i].cullingMask & mask) != 0) return cameras[i];
		}
		return null;
	}
}
