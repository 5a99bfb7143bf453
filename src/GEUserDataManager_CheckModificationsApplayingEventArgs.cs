/*
 * Carries a dictionary of UDModification keys, each with a bool, to event handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GEUserDataManager_CheckModificationsApplayingEventArgs : EventArgs
{
	public Dictionary<UDModification, bool> checks { get; set; }

	public GEUserDataManager_CheckModificationsApplayingEventArgs(Dictionary<UDModification, bool> checks)
	{
		this.checks = checks;
	}
}
