using UnityEngine;

namespace Lobby
{
    /// <summary>
    /// Keeps an animated character on its iso position: after the animator has moved the rig's
    /// bone root, the offset from its rest pose on the chosen axes is cancelled, the position by
    /// moving posComp and the angles by turning the rig the other way. The character's root and
    /// its rotatable body are left to the code that moves and turns it.
    /// </summary>
    public class AnimatorTransformCompensator : MonoBehaviour
    {
        public Transform boneRoot;

        public bool xPos;
        public bool yPos;
        public bool zPos;

        /// <summary>
        /// Angles are read in the bone's parent space when set, in world space otherwise.
        /// </summary>
        public bool localAngles;
        public bool xRot;
        public bool yRot;
        public bool zRot;

        private Transform rig;
        private Transform posComp;
        private Animator animator;

        private Vector3 restPosition;
        private Vector3 restAngles;
        private Vector3 posCompRestPosition;
        private Vector3 rigRestAngles;
        private bool inited;

        public void Init(Transform root, Transform rotatableBody, Transform rig, Transform posComp, Animator animator)
        {
            this.rig = rig;
            this.posComp = posComp;
            this.animator = animator;

            if (boneRoot == null || rig == null)
            {
                return;
            }

            restPosition = boneRoot.localPosition;
            restAngles = BoneAngles();
            posCompRestPosition = posComp != null ? posComp.localPosition : Vector3.zero;
            rigRestAngles = rig.localEulerAngles;
            inited = true;
        }

        private void LateUpdate()
        {
            if (!inited || boneRoot == null || (animator != null && !animator.enabled))
            {
                return;
            }

            if (posComp != null)
            {
                Vector3 offset = boneRoot.localPosition - restPosition;
                Vector3 compensation = new Vector3(xPos ? -offset.x : 0f, yPos ? -offset.y : 0f, zPos ? -offset.z : 0f);
                posComp.localPosition = posCompRestPosition + compensation;
            }

            Vector3 angles = BoneAngles() - restAngles;
            Vector3 turn = new Vector3(xRot ? -Mathf.DeltaAngle(0f, angles.x) : 0f,
                                       yRot ? -Mathf.DeltaAngle(0f, angles.y) : 0f,
                                       zRot ? -Mathf.DeltaAngle(0f, angles.z) : 0f);
            rig.localEulerAngles = rigRestAngles + turn;
        }

        private Vector3 BoneAngles()
        {
            return localAngles ? boneRoot.localEulerAngles : boneRoot.eulerAngles;
        }
    }
}
