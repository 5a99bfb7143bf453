/*
 * Keeps a registry of map fragments and loads or unloads them around the camera. Each camera move
 * reported by the camera controller loads fragments visible within the view circle and unloads the
 * rest. Start subscribes to those reports, waits four frames, enables ground on the registered
 * fragments and runs a first visibility pass from the main camera. Other methods push water and
 * ground material settings to the fragments and compute the map's corner bounds from child
 * fragments.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;


public class LobbyMapController : MonoBehaviour {
	
	private List<LobbyMapFragment> fragments = new List<LobbyMapFragment>();
	
	private IEnumerator Start()
	{
		DebugConsole.Log("LobbyMapController::Start");
		(SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController).OnCameraPosChanged += OnCameraPosChanged;
		
		// The first pass runs four frames after Start; fragments registered by then take part in
		// it.
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		
		EnableGround();

		Vector3 camCentr = Camera.main.transform.position;
		camCentr.z = 0;
		Vector3 camRightUp = Camera.main.ViewportToWorldPoint(new Vector3(1f, 1f, Camera.main.nearClipPlane));
		camRightUp.z = 0;
		// Half the view diagonal on the z=0 plane. Example: a 16 by 9 view gives about 9.18.
		float camRadius = (camRightUp - camCentr).magnitude;

		OnCameraPosChanged(camRadius, camCentr);

    }

	public void DisableGround()
	{
		DebugConsole.Log("LobbyMapController::DisableGround");
		foreach (var fragment in fragments)
		{
			fragment.DisableGround();
		}
	}

	public void EnableGround()
	{
		DebugConsole.Log("LobbyMapController::EnableGround");
		foreach (var fragment in fragments)
		{
			fragment.EnableGround();
		}
	}

	public void RegisterFragment(LobbyMapFragment fragment) {
		fragments.Add(fragment);
	}

	/// <summary>
	/// The map's corners are the outermost fragment centres, left-top and right-bottom; extents is
	/// the largest fragment extent, by which a fragment reaches past its centre.
	/// </summary>
	public void CalculateBorders(out Vector2 leftTop, out Vector2 rightBottom, out float extents) {
		leftTop = Vector2.zero;
		rightBottom = Vector2.zero;
		extents = 0f;
		// Scans child fragments, inactive ones included, rather than the registered list. With no
		// children all three outputs stay zero.
		LobbyMapFragment[] mapFragments = GetComponentsInChildren<LobbyMapFragment>(true);
		for (int i = 0; i < mapFragments.Length; i++) {
			Vector3 pos = mapFragments[i].transform.position;
			// The first fragment seeds both corners. Example: centres at (0,0) and (10,-5) give
			// leftTop (0,0) and rightBottom (10,-5).
			leftTop = i == 0 ? new Vector2(pos.x, pos.y) : new Vector2(Mathf.Min(leftTop.x, pos.x), Mathf.Max(leftTop.y, pos.y));
			rightBottom = i == 0 ? new Vector2(pos.x, pos.y) : new Vector2(Mathf.Max(rightBottom.x, pos.x), Mathf.Min(rightBottom.y, pos.y));
			extents = Mathf.Max(extents, mapFragments[i].extents);
		}
	}

	private void OnCameraPosChanged(float camRadius, Vector3 camCentr) {
		foreach (var fragment in fragments) {
			if (fragment.IsVisible(camCentr, camRadius))
				fragment.Load();
			else
				fragment.Unload();
		}
	}

	// set water's tint, gloss and specular values
	public void SetWater(Color tint, float gloss, float spec) {
		// Setting values on sharedMaterial changes every renderer that uses that material,
		// including renderers outside these fragments.
		for (int i = fragments.Count - 1; i >= 0; --i) {
			LobbyMapFragment fragment = fragments[i];

			if ((fragment.waterRenderer == null) || (fragment.waterRenderer.sharedMaterial == null))
				continue;

			fragment.waterRenderer.color = tint;
			fragment.waterRenderer.sharedMaterial.SetColor("_color", tint);
			fragment.waterRenderer.sharedMaterial.SetFloat("_gloss", gloss);
			fragment.waterRenderer.sharedMaterial.SetFloat("_spec", spec);
		}
	}

	// set ground's tint and desaturation 
	public void SetGround(Color tint, float desature) {
		for (int i = fragments.Count - 1; i >= 0; --i) {
			LobbyMapFragment fragment = fragments[i];

			// Fragments lacking a ground renderer or its material are skipped.
			if ((fragment.groundRenderer == null) || (fragment.groundRenderer.sharedMaterial == null))
				continue;

			fragment.groundRenderer.sharedMaterial.SetFloat("_desature", desature);
			fragment.groundRenderer.sharedMaterial.color = tint;
		}
	}

	// simply set ground's tint 
	public void SetSimpleGround(Color tint) {
		for (int i = fragments.Count - 1; i >= 0; --i) {
			// Fragments without a simple ground renderer are skipped.
			if (fragments[i].groundSimpleRenderer == null)
				continue;

			fragments[i].groundSimpleRenderer.color = tint;
		}
	}
}
