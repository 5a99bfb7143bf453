using System;
using UnityEngine;

namespace Assets.Modules.utils.OrientationUpdater
{
    /// <summary>
    /// A widget anchored differently in each orientation. A side whose object is not set keeps
    /// its anchor.
    /// </summary>
    [Serializable]
    public class ObjectToReposition
    {
        /// <summary>
        /// The anchors of the four sides for one orientation: target, relative point and pixels.
        /// </summary>
        [Serializable]
        public class AnchorOffsets
        {
            public Transform bottomObject;
            public float botRelative;
            public int bottom;

            public Transform topObject;
            public float topRelative = 1f;
            public int top;

            public Transform leftObject;
            public float leftRelative;
            public int left;

            public Transform rightObject;
            public float rightRelative = 1f;
            public int right;
        }

        public UIRect targetObject;
        public AnchorOffsets landscapeOffsets = new AnchorOffsets();
        public AnchorOffsets portraitOffsets = new AnchorOffsets();
    }
}
