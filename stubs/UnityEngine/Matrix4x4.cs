// Stand-in for the Unity engine: Matrix4x4 as far as the game uses it (TRS, transforming points and vectors).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		// Translation, then rotation, then scale: M = T * R * S.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			var r0 = q * Vector3.right;
			var r1 = q * Vector3.up;
			var r2 = q * Vector3.forward;
			var m = new Matrix4x4();
			m.m00 = r0.x * s.x; m.m01 = r1.x * s.y; m.m02 = r2.x * s.z; m.m03 = pos.x;
			m.m10 = r0.y * s.x; m.m11 = r1.y * s.y; m.m12 = r2.y * s.z; m.m13 = pos.y;
			m.m20 = r0.z * s.x; m.m21 = r1.z * s.y; m.m22 = r2.z * s.z; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}
	}
}
