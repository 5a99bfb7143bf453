/*
 * Fits this camera's viewport each frame to the screen rectangle spanned by two world-space
 * markers as seen by sourceCamera, which defaults to the main camera.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start ()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			// While the top-left marker is inactive, the camera is disabled instead.
			if (topLeft.gameObject.activeInHierarchy)
			{
				var tl = sourceCamera.WorldToScreenPoint(topLeft.position);
				var br = sourceCamera.WorldToScreenPoint(bottomRight.position);
				// Screen y grows upward, so the bottom-right marker gives the rect's y; e.g.
				// markers at (100,500) and (300,200) on a 1000x1000 screen give (0.1, 0.2, 0.2,
				// 0.3).
				var rect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

				// fullSize 1 and a rect 0.3 high give an orthographic size of 0.3.
				float height = fullSize * rect.height;
				if (rect != mCam.rect) mCam.rect = rect;
				if (mCam.orthographicSize != height) mCam.orthographicSize = height;
				mCam.enabled = true;
			}
			else mCam.enabled = false;
		}
	}
}
