using UnityEngine;

public class PopupBlackout2D : PopupBlackout { //отнаследован от PopupBlacout, просто включает/выключает бокс 2D

	public Collider2D _collider2d;

	/// <summary>
	/// Toggles only the 2D collider, ignoring a null one; _collider stays untouched.
	/// </summary>
	public override void setCollider (bool isEnable)
	{
		if (_collider2d != null)
			_collider2d.enabled = isEnable;
	}
}
