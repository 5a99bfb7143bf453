/*
 * In LateUpdate, after animation has moved the rig for the frame, places this object on the iso
 * ground under the rig's shadowFollowTarget. Init stores the rig and its parent IsoAlive only when
 * a follow target exists; otherwise the rig stays null and LateUpdate does nothing.
 */
using IsoTools;
using UnityEngine;
using Assets.Scripts.Lobby;

namespace Lobby
{
    public class ShadowFollowComponent : MonoBehaviour
    {
        private Assets.Scripts.Lobby.IsoAliveRig rig;
        private IsoAlive isoAlive;

        public void Init(Assets.Scripts.Lobby.IsoAliveRig rig)
		{
			if (rig == null || rig.shadowFollowTarget == null)
            {
                return;
            }
				
			this.rig = rig;
            this.isoAlive = rig.GetComponentInParent<IsoAlive>();
        }

        private void LateUpdate()
        {
            if (this.rig == null)
            {
                return;
            }

            var p = this.rig.shadowFollowTarget.position;
			var pos = this.isoAlive.transform.position;
			// The target's height is its offset from the IsoAlive measured along up tilted by
			// tileAngle. Divided by tileHeight, it turns the screen point into an iso point, whose
			// z is then zeroed to drop it to the ground.
			var normalUp = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(-IsoTools.IsoWorld.Instance.tileAngle, 0f, 0f), Vector3.one).MultiplyVector(Vector3.up).normalized;
			var zPos = Vector3.Dot(p - pos, normalUp);

            var center = IsoTools.IsoWorld.Instance.ScreenToIso(this.rig.shadowFollowTarget.position, zPos / IsoTools.IsoWorld.Instance.tileHeight);
            center.z = 0f;
            var shadowPos = (Vector3)IsoTools.IsoWorld.Instance.IsoToScreen(center);
            shadowPos.z = this.isoAlive.transform.position.z;
            base.transform.position = shadowPos;
        }
    }
}
