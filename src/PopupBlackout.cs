using UnityEngine;

// Добавить панель (Black UI Panel), чтобы закрыть нах мышью всё, что под окном
// должна быть на самом верхнем слое, но быть сзади окна
// будет закрывать собой всё, что не относится к окну
// можно сделать её полупрозрачной чтобы визуально отделить окно от фона

public class PopupBlackout : GUILocker {

	public Collider _collider;

	/// <summary>
	/// Toggles the 3D collider that blocks input behind the window; _collider must be assigned.
	/// </summary>
	public virtual void setCollider (bool isEnable)
	{
		_collider.enabled = isEnable;
	}
}
