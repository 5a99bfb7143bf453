using System;
using UnityEngine;

namespace Assets.Modules.utils.OrientationUpdater
{
    /// <summary>
    /// An object with a uniform scale for each orientation.
    /// </summary>
    [Serializable]
    public class ObjectToScale
    {
        public Transform targetObject;
        public float landscapeScale = 1f;
        public float portraitScale = 1f;
    }
}
