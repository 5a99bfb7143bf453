/*
 * Turns two-finger pinches into scale factors for registered listeners. Each frame with exactly
 * two touches, the ratio of the current finger distance to last frame's is sent to every listener.
 * zoomIn and zoomOut send fixed factors of 1.1 and 0.9. Duplicate listeners are called once per
 * registration.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScaleGesture : MonoBehaviour
{
	public interface ScaleGestureListener
	{
		void onScale(float s);
	}
	
	List<ScaleGestureListener> listeners = new List<ScaleGestureListener> ();
	
	// Update is called once per frame
	void Update ()
	{
	if(Input.touchCount == 2)
	{
	    //store both touches.
	    Vector2 t1 = Input.GetTouch(0).position;
	    Vector2 oldt1 = t1 - Input.GetTouch(0).deltaPosition;
	    Vector2 t2 = Input.GetTouch(1).position;
	    Vector2 oldt2 = t2 - Input.GetTouch(1).deltaPosition;
	
	    //calculate the distance between the touches in each of the 2 frames
	    float previousDistance = Mathf.Sqrt((oldt1.x - oldt2.x) * (oldt1.x - oldt2.x) + (oldt1.y - oldt2.y) * (oldt1.y - oldt2.y));
	    float currentDistance = Mathf.Sqrt((t1.x - t2.x) * (t1.x - t2.x) + (t1.y - t2.y) * (t1.y - t2.y));
	
	    //get offset value
	    float scale = currentDistance/previousDistance;
		
		foreach (ScaleGestureListener l in listeners)
		{
			l.onScale (scale);
		}
	}
	
	}
	
	public void addScaleGestureListener(ScaleGestureListener l)
	{
		if (l == null)
			return;
		listeners.Add (l);
	}
	public void zoomIn()
	{
		foreach (ScaleGestureListener l in listeners)
		{
			l.onScale (1.1f);
		}
	}
	
	public void zoomOut()
	{
		foreach (ScaleGestureListener l in listeners)
		{
			l.onScale (0.9f);
		}
	}
}
