// Stand-in for NGUI: UIRoot, the top of a UI: it scales its object so that the UI's units are
// pixels of a screen of the chosen height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	bool constrained
	{
		get
		{
#if UNITY_IPHONE || UNITY_ANDROID
			return scalingStyle != Scaling.Flexible;
#else
			return scalingStyle == Scaling.Constrained;
#endif
		}
	}

	/// <summary>
	/// The screen height the UI is laid out for.
	/// </summary>
	public int activeHeight
	{
		get
		{
			if (constrained) return manualHeight;
			return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
		}
	}

	/// <summary>
	/// UI units a screen pixel, for a screen of the given height.
	/// </summary>
	public float GetPixelSizeAdjustment(int height)
	{
		height = Mathf.Max(2, height);
		if (constrained) return (float)manualHeight / height;
		if (height < minimumHeight) return (float)minimumHeight / height;
		if (height > maximumHeight) return (float)maximumHeight / height;
		return 1f;
	}

	void Start()
	{
		UpdateScale();
	}

	void Update()
	{
		UpdateScale();
	}

	void UpdateScale()
	{
		float size = 2f / activeHeight;
		Vector3 ls = transform.localScale;
		if (Mathf.Abs(ls.x - size) > float.Epsilon || Mathf.Abs(ls.y - size) > float.Epsilon || Mathf.Abs(ls.z - size) > float.Epsilon)
			transform.localScale = new Vector3(size, size, size);
	}
}
