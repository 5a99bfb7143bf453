/*
 * An edit-mode helper for authoring camera move animations. Child transforms hold the path points
 * and a relative target, and DoTest plays them on a camera controller. Save and Load move a
 * description to and from AnimationDescrKeeper by name.
 */
using UnityEngine;
using System.Collections.Generic;

[ ExecuteInEditMode ]
public class CameraDescrTest : MonoBehaviour
{
	public CameraController cam;
	public Transform relativeTransform;
	public AnimationCurve easing;
	public List<Transform> points = new List<Transform>();
	public float time = 7.0f;
	
	public void DoTest () {
		// Positions are read when the call runs, so moving the point objects in the editor changes
		// the next test.
		List<Vector3> vectorPoints = new List<Vector3>();
		for ( int i = 0; i < points.Count; i++ ) {
			vectorPoints.Add( points[i].transform.position );
		}
		
		CameraMoveAnimDescr descr = new CameraMoveAnimDescr{
			points = vectorPoints,
			relativePosition = relativeTransform.position,
			duration = time,
			easing = easing
		};
		
		if ( cam == null ) {
			// Falls back to the first CameraController in the scene; with none, the test does
			// nothing.
			cam = GameObject.FindObjectOfType<CameraController>();
		}
		if ( cam == null ) {
			return;
		}
		
		cam.ApplyMovingDescr( descr, relativeTransform.position );
	}
	
	public void Load ( string Name ) {
		// Cleared before the lookup, so an unknown name leaves the list empty but keeps the
		// existing children and relative transform.
		points.Clear();
		CameraMoveAnimDescr descr = AnimationDescrKeeper.Instance.GetDescr( Name );
		if ( descr == null ) {
			return;
		}
		
		NGUITools.DestroyChildren(transform);
		
		easing = descr.easing;
		time = descr.duration;
		
		for ( int i = 0; i < descr.points.Count; i++ ) {
			// Children are named 1, 2, 3 and so on, in path order, and become the new points.
			GameObject obj = new GameObject( (i+1).ToString() );
			obj.transform.parent = transform;
			obj.transform.position = descr.points[i];
			points.Add( obj.transform );
		}
		
		GameObject relative = new GameObject("target");
		relative.transform.parent = transform;
		relative.transform.position = descr.relativePosition;
		
		relativeTransform = relative.transform;
	}
	
	public void Save (string Name)
	{
		List<Vector3> vectorPoints = new List<Vector3>();
		for ( int i = 0; i < points.Count; i++ ) {
			vectorPoints.Add( points[i].transform.position );
		}
	
		CameraMoveAnimDescr descr = new CameraMoveAnimDescr{
			points = vectorPoints,
			relativePosition = relativeTransform.position,
			duration = time,
			easing = easing,
			Name = Name
		};
		
		AnimationDescrKeeper.Instance.AddDescr( descr );
	}
}
