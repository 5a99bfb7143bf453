using UnityEngine;

namespace PixelCrushers.DialogueSystem
{

	/// <summary>
	/// Add this component to an Actor GameObject to tell cameras what angle to set
	/// if they're in "Default Angle" mode. Cameras may check for this 
	/// component's cameraAngle value on the actor.
	/// </summary>
	[AddComponentMenu("Dialogue System/Actor/Default Camera Angle")]
    public class DefaultCameraAngle : MonoBehaviour
    {

		/// <summary>
		/// The actor's default camera angle.
		/// </summary>
        public string cameraAngle = "Closeup";

	}
}
