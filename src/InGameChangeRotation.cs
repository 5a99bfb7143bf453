/*
 * Re-lays the in-game UI for portrait or landscape whenever the resolution changes, choosing by
 * the width-to-height ratio. Awake subscribes to DeviceStatus resolution changes, Start applies
 * the current resolution once, and OnDestroy unsubscribes; all three do nothing when no
 * DeviceStatus instance existed in Awake. On each change, all template objects are hidden, the
 * cameras get the portrait or landscape size or field of view, the two grids switch arrangement
 * and reposition, and then the template named "Portrait" or "Landscape" is shown. Its same-named
 * children's transforms are copied onto the live elements. A ratio of exactly 1 matches neither
 * branch, so every template stays hidden and nothing else changes.
 */
using Assets.Modules.utils.DeviceStatus;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIGrid), typeof(Camera))]
public class InGameChangeRotation : MonoBehaviour {

	/// <summary>
	/// Template objects looked up by the names "Portrait" and "Landscape"; their children carry the
	/// target transforms, named after the live elements.
	/// </summary>
	[Header("AspectRatio elements")]
	[SerializeField]
	List<GameObject> AspectRatioElementsList;
	/// <summary>
	/// Live transforms that take their pose from same-named children of the active template. The
	/// left and right lists are only applied in landscape.
	/// </summary>
	[HideInInspector]
	public List<Transform> CommonElementsList;
	[HideInInspector]
	public List<Transform> LeftElementsList;
	[HideInInspector]
	public List<Transform> RightElementsList;

	[Header("Grids")]
	[SerializeField]
	private UIGrid _winConditionContainerGrid;
	[SerializeField]
	private UIGrid _boostPanel;

	[Header("Cameras")]
	[SerializeField]
	List<Camera> _cameras;
	/// <summary>
	/// Orthographic cameras receive the size values; perspective cameras receive the field-of-view
	/// values instead.
	/// </summary>
	[SerializeField]
	float _orthographicSizePortrait;
	[SerializeField]
	float _orthographicSizeLandscape;
	[SerializeField]
	float _fieldOfViewPortrait;
	[SerializeField]
	float _fieldOfViewLandscape;

	DeviceStatus _deviceStatus;

	void Awake() {

		_deviceStatus = DeviceStatus.Instance;
		if (_deviceStatus == null) {
			return;
		}

		_deviceStatus.OnResolutionChange += ResolutionChange;
	}

	void Start() {
		if (_deviceStatus == null) {
			return;
		}

		ResolutionChange(_deviceStatus.Resolution);
	}

	private void OnDestroy() {
		if (_deviceStatus == null) {
			return;
		}

		_deviceStatus.OnResolutionChange -= ResolutionChange;
	}

	void ResolutionChange(Vector2 resolution) {

		// For example, 1080 by 1920 gives 0.5625 (portrait) and 1920 by 1080 gives about 1.78
		// (landscape). A zero height with nonzero width gives infinity and takes the landscape
		// branch; 0 by 0 gives NaN and takes neither.
		float reso = resolution.x / resolution.y;

		// Everything is hidden first so that at most one template is active after the branch runs.
		foreach (GameObject element in AspectRatioElementsList) {
			element.SetActive(false);
		}

		if (reso < 1) {

			foreach (Camera _camera in _cameras) {
				if (_camera == null) {
					continue;
				}
				if (_camera.orthographic) {
					_camera.orthographicSize = _orthographicSizePortrait;
				} else {
					_camera.fieldOfView = _fieldOfViewPortrait;
				}
			}

			if (_boostPanel != null) {
				_boostPanel.arrangement = UIGrid.Arrangement.Horizontal;
				_boostPanel.Reposition();
			}

			if (_winConditionContainerGrid != null) {
				_winConditionContainerGrid.arrangement = UIGrid.Arrangement.Horizontal;
				_winConditionContainerGrid.Reposition();
			}

			SetResolution("Portrait");
		}

		if (reso > 1) {

			foreach (Camera _camera in _cameras) {
				if (_camera == null) {
					continue;
				}
				if (_camera.orthographic) {
					_camera.orthographicSize = _orthographicSizeLandscape;
				} else {
					_camera.fieldOfView = _fieldOfViewLandscape;
				}
			}

			if (_boostPanel != null) {
				_boostPanel.arrangement = UIGrid.Arrangement.Vertical;
				_boostPanel.Reposition();
			}

			if (_winConditionContainerGrid != null) {
				_winConditionContainerGrid.arrangement = UIGrid.Arrangement.Vertical;
				_winConditionContainerGrid.Reposition();
			}

			SetResolution("Landscape");
		}
	}

	/// <summary>
	/// Uses the first template whose name equals the orientation exactly. If none is found, the
	/// method returns with all templates hidden, although cameras and grids have already been
	/// switched.
	/// </summary>
	void SetResolution(string orientation) {

		GameObject resolutionTemplate = AspectRatioElementsList.Find(x => x.name.Equals(orientation));
		if (resolutionTemplate == null) {
			return;
		}
		resolutionTemplate.SetActive(true);

		SetCommonTransform(resolutionTemplate.transform);
		if (orientation == "Landscape") {
			SetLeftTransform(resolutionTemplate.transform);
			SetRightTransform(resolutionTemplate.transform);
		}
	}

	/// <summary>
	/// Copies local position, rotation and scale from the template child found by the element's
	/// name; null elements and names with no template child are skipped.
	/// </summary>
	void SetCommonTransform(Transform resolutionTransform) {
		foreach (Transform element in CommonElementsList) {
			if (element == null) {
				continue;
			}
			Transform resolutionElement = resolutionTransform.Find(element.name);
			if (resolutionElement == null) {
				continue;
			}
			element.localPosition = resolutionElement.localPosition;
			element.localRotation = resolutionElement.localRotation;
			element.localScale = resolutionElement.localScale;
		}
	}

	/// <summary>
	/// The UI width is taken as the canvas panel's window size times the UI camera's orthographic
	/// size. Each left element is placed halfway between its template x and the left edge: with
	/// width 1000 and template x 100, x = (100 - 500) / 2 = -200. The z position is set to 0.
	/// </summary>
	void SetLeftTransform(Transform resolutionTransform) {
		Camera ingameUiCam = GameObjectUtils.findComponent<Camera>("inGameUiCamera");
		GameObject ingameCanvasObj = ingameUiCam.transform.parent.gameObject;
		UIPanel ingameCanvasUIPanel = ingameCanvasObj.gameObject.GetComponent<UIPanel>();
		Vector2 ingameUiCamSize = ingameCanvasUIPanel.GetWindowSize() * ingameUiCam.orthographicSize;
		foreach (Transform element in LeftElementsList) {
			Transform resolutionElement = resolutionTransform.Find(element.name);
			if (resolutionElement == null) {
				continue;
			}
			float uiElementLocalPositionX = (resolutionElement.localPosition.x - ingameUiCamSize.x/2) / 2;
			element.localPosition = new Vector3(uiElementLocalPositionX, resolutionElement.localPosition.y);
			element.localRotation = resolutionElement.localRotation;
			element.localScale = resolutionElement.localScale;
		}
	}

	/// <summary>
	/// Mirror of the left case, halfway toward the right edge: with width 1000 and template x 100,
	/// x = (100 + 500) / 2 = 300. As on the left, z is set to 0.
	/// </summary>
	void SetRightTransform(Transform resolutionTransform) {
		Camera ingameUiCam = GameObjectUtils.findComponent<Camera>("inGameUiCamera");
		GameObject ingameCanvasObj = ingameUiCam.transform.parent.gameObject;
		UIPanel ingameCanvasUIPanel = ingameCanvasObj.gameObject.GetComponent<UIPanel>();
		Vector2 ingameUiCamSize = ingameCanvasUIPanel.GetWindowSize() * ingameUiCam.orthographicSize;
		foreach (Transform element in RightElementsList) {
			Transform resolutionElement = resolutionTransform.Find(element.name);
			if (resolutionElement == null) {
				continue;
			}
			float uiElementLocalPositionX =  (resolutionElement.localPosition.x + ingameUiCamSize.x/2) / 2;
			element.localPosition = new Vector3(uiElementLocalPositionX, resolutionElement.localPosition.y);
			element.localRotation = resolutionElement.localRotation;
			element.localScale = resolutionElement.localScale;
		}
	}
}
