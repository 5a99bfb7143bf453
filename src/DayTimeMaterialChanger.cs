/*
 * Tints the first material of every child skinned mesh through a named shader property. It uses
 * the day color or night color on the FX controller's day and night events. When the IsoAlive's
 * rig changes, it reapplies whichever color matches the current time.
 */
using UnityEngine;

public class DayTimeMaterialChanger : MonoBehaviour {
	[SerializeField]
	private string parameterName;

	[SerializeField]
	private Color dayColor;
	[SerializeField]
	private Color nightColor;

	[SerializeField]
	private IsoAlive alive;

	private void Start () {
		FXController controller = FXController.Instance;

		// Without an FX controller no handler is attached, the rigChanged one included.
		if (controller == null) return;

		controller.DayStarted += DayStarted;
		controller.NightStarted += NightStarted;

		// The serialized reference is replaced by the IsoAlive on this same object.
		alive = GetComponent(typeof(IsoAlive)) as IsoAlive;
		alive.rigChanged += RigChanged;
	}

	private void RigChanged() {
		if (FXController.Instance.IsDay) {

			DayStarted();

		} else {

			NightStarted();

		}		
	}

	private void DayStarted() {
		SetColor(dayColor);
	}

	private void SetColor(Color color) {
		Component[] meshes = gameObject.GetComponentsInChildren(typeof(SkinnedMeshRenderer));

		for (int i = 0; i < meshes.Length; i++) {
			var mesh = meshes[i] as SkinnedMeshRenderer;
			// Reading materials gives each renderer its own instances, so the shared material
			// asset keeps its color.
			mesh.materials[0].SetColor(parameterName, color);
		}
	}

	private void NightStarted() {
		SetColor(nightColor);
	}

	private void OnDestroy() {
		if (alive != null)
			alive.rigChanged -= RigChanged;

		FXController controller = FXController.Instance;
		if (controller != null) {
			controller.DayStarted -= DayStarted;
			controller.NightStarted -= NightStarted;
		}
	}
}
