/*
 * Tracks a single finger and reports its drags to listeners in world units. A Began touch starts
 * tracking by storing its fingerId and position. Each Moved phase then reports the step since the
 * last position, and Ended reports a final throw. A second touch, no touch, or any other finger
 * resets tracking to -1, and a Stationary phase reports nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollGesture : MonoBehaviour
{
	public interface ScrollGestureListener
	{
		void onMove(Vector2 d);
		void onThrow(Vector2 d);
	}
	
	List<ScrollGestureListener> listeners = new List<ScrollGestureListener> ();
	
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Input.touchCount == 1)
		{

			Touch t = Input.GetTouch (0);
			Vector2 touchPos = Input.GetTouch (0).position;

			if (t.fingerId == fingerId)
			{
				Vector2 screenDelta = touchPos - lastTouchPos;
				// Listeners get the delta in world units from Camera.main, while screenDelta is measured in
				// screen pixels.
				Vector2 worldDelta = Camera.main.ScreenToWorldPoint (touchPos) - Camera.main.ScreenToWorldPoint (lastTouchPos);

				switch (t.phase)
				{
					case TouchPhase.Moved:
					// lastTouchPos advances even below the one-pixel threshold, so tiny steps are
					// dropped rather than summed.
					if (screenDelta.magnitude > 1)
					{
						foreach (ScrollGestureListener l in listeners)
						{
							l.onMove (worldDelta);
						}
					}

					lastTouchPos = touchPos;
					break;
				
					case TouchPhase.Ended:
					// The throw delta is only the last step before lift-off, not the whole drag.
					if (screenDelta.magnitude > 1)
					{
						foreach (ScrollGestureListener l in listeners)
						{
							l.onThrow (worldDelta);
						}
					}
					fingerId = -1;
					break;
				}
			}
			else if (t.phase == TouchPhase.Began)
			{
				lastTouchPos = touchPos;
				fingerId = t.fingerId;
			}
			else
			{
				fingerId = -1;
			}
		}
		else
		{
			fingerId = -1;
		}
	}
	
	public void addScrollGestureListener(ScrollGestureListener l)
	{
		if (l == null)
			return;
		listeners.Add (l);
	}
	
	Vector2 lastMousePos;
	bool mouseMove;
	
	int fingerId = -1;
	Vector2 lastTouchPos;
}
