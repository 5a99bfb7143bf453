// Stand-in for IsoTools' internal vector helpers that src/Assets/scripts/Lobby/IsoStaticObject.cs calls.
using UnityEngine;

namespace IsoTools.Internal
{
	public static class IsoUtils
	{
		public static Vector3 Vec3FromX(float x) { return new Vector3(x, 0f, 0f); }
		public static Vector3 Vec3FromY(float y) { return new Vector3(0f, y, 0f); }
		public static Vector3 Vec3FromXZ(float x, float z) { return new Vector3(x, 0f, z); }
		public static Vector3 Vec3FromYZ(float y, float z) { return new Vector3(0f, y, z); }
	}
}
