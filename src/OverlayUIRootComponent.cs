/*
 * Singleton on the overlay UI root, whose transform the loader factories use as the parent for
 * loading screens.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

[RequireComponent(typeof(UIRoot))]
public class OverlayUIRootComponent : Singleton<OverlayUIRootComponent>
{
	public UIPanel flyingObjectsPanel;
}
