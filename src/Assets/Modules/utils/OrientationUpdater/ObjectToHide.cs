using System;
using UnityEngine;

namespace Assets.Modules.utils.OrientationUpdater
{
    /// <summary>
    /// A component shown only in one orientation: in landscape when showInLandscape is set, in
    /// portrait otherwise.
    /// </summary>
    [Serializable]
    public class ObjectToHide
    {
        public Behaviour targetObject;
        public bool showInLandscape;
    }
}
