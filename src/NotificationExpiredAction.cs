/*
 * Abstract component with a serialized id; subclasses perform an action and receive an onDone
 * callback.
 */
using System;
using UnityEngine;

public abstract class NotificationExpiredAction : MonoBehaviour
{
	[SerializeField]
	public int id;

	public abstract void DoAction(System.Action onDone);
}
