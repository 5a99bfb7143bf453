using UnityEngine;
using System;
using PixelCrushers.DialogueSystem;
using Assets.Scripts.Lobby;
using Assets.Modules.utils.singletone;


/// <summary>
/// One camera move. The keeper finds it by Name.
/// </summary>
[Serializable]
public class CameraMoveAnimDescr
{
    public string Name = string.Empty;
    public Vector3 relativePosition = Vector3.zero;
    public System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();
    public float duration = 5.0f;
    public AnimationCurve easing = AnimationCurve.Linear(0, 0, 1, 1);
}


namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	/// <summary>
	/// Команда сиквенсора. Движения камеры на указанный анимационный дескриптор. 
	/// Дескрипторы анимации хранятся в ассете.
	/// Использование: 
	/// CameraMove(CarryAnimation, DATACARRY_01)
	///  ^                 ^             ^-Точка, которая будет восприниматься как начало координат.
	/// команда        имя дескриптора
	/// </summary>
	public class SequencerCommandCameraMove : SequencerCommand 
	{
		/// <summary>
		/// Stop() runs in the same Start, so the sequence goes on at once and does not wait for the
		/// camera move to end.
		/// </summary>
		void Start() 
		{
            var descrName = GetParameter(0);
			var objectName = GetParameter(1);
			var isoObject = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(objectName);
            // В случае, если точки не найдены, то будут перемещения по умолчанию, относительно стандартного положения камеры.
            var relativePoint = Vector3.zero;
            // When no field object has this name, the path is placed relative to the world origin.
            if (isoObject != null)
            {
                relativePoint = isoObject.transform.position;
            }

            // An unknown name logs an error and returns null. The camera then stays put, but the
            // command still stops.
            var descr = AnimationDescrKeeper.Instance.GetDescr(descrName);
            var cameraController = SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
            if (descr != null && cameraController != null)
            {
                cameraController.ApplyMovingDescr(descr, relativePoint);
            }
			Stop();
		}
	} 
}
