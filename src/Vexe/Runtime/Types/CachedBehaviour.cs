/*
 * Caches a behaviour's name and transform and exposes transform members as shorthand properties.
 * Every transform-based property goes through the cached transform getter, so the base lookup runs
 * only when the cached reference is unset or destroyed.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Vexe.Runtime.Types
{
    /// <summary>
    /// Same as BaseBehaviour, but with some of the frequently used components/properties cached (name, transform, etc)
    /// </summary>
  	public class CachedBehaviour : BaseBehaviour
    {
        /// <summary>
        /// NonSerialized keeps both caches out of serialized data, so they are filled lazily at run
        /// time.
        /// </summary>
        [NonSerialized] private string cachedName;
        [NonSerialized] private Transform cachedTransform;

        public new string name
        {
            get
            {
                // The name is read from the base once. A rename made outside this setter is not
                // seen afterwards.
                if (cachedName == null)
                    cachedName = base.name;
                return cachedName;
            }
            set
            {
                // Setting the current name returns early and skips the write to base.name.
                if (name == value)
                    return;
                cachedName = value;
                base.name = value;
            }
        }
		/// <summary>
		/// Unity's bool conversion treats an unset or destroyed Transform as false, which triggers
		/// a fresh fetch.
		/// </summary>
		public new Transform transform { get { if (!cachedTransform) cachedTransform = base.transform; return cachedTransform; } }
        /// <summary>
        /// This is null when the transform is not a RectTransform.
        /// </summary>
        public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Transform parent { get { return transform.parent; } }
		public int childCount { get { return transform.childCount; } }
		public Vector3 forward { get { return transform.forward; } set { transform.forward = value; } }
		public Vector3 right { get { return transform.right; } set { transform.right = value; } }
		/// <summary>
		/// left, back and down are negations of right, forward and up, so setting left to (1,0,0)
		/// sets right to (-1,0,0).
		/// </summary>
		public Vector3 left { get { return -right; } set { right = -value; } }
		public Vector3 up { get { return transform.up; } set { transform.up = value; } }
		public Vector3 back { get { return -forward; } set { forward = -value; } }
		public Vector3 down { get { return -up; } set { up = -value; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Vector3 localPosition { get { return transform.localPosition; } set { transform.localPosition = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public Quaternion localRotation { get { return transform.localRotation; } set { transform.localRotation = value; } }
		public Vector3 eulerAngles { get { return transform.eulerAngles; } set { transform.eulerAngles = value; } }
		public Vector3 localEulerAngles { get { return transform.localEulerAngles; } set { transform.localEulerAngles = value; } }
		public Vector3 localScale { get { return transform.localScale; } set { transform.localScale = value; } }
    }
}
