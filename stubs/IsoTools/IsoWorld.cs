// Stand-in for IsoTools' IsoWorld: the isometric grid of the lobby, converting iso coordinates (x, y on
// the ground in tiles, z in tile heights) to world ("screen") positions and back, as the callers use it.
// Iso x goes right and up, iso y left and up; a tile is tileSize wide and tileSize * tileRatio high.
using UnityEngine;

namespace IsoTools
{
	public class IsoWorld : MonoBehaviour
	{
		private static IsoWorld instance;

		public float tileSize = 1f;
		public float tileRatio = 0.5f;
		/// <summary>The camera's tilt over the ground, in degrees.</summary>
		public float tileAngle = 45f;
		/// <summary>World units of one iso z step.</summary>
		public float tileHeight = 1f;

		/// <summary>Whether objects are sorted every step; callers switch it off around bulk moves.</summary>
		public bool StepSortAllow
		{
			get { return stepSortAllow; }
			set { stepSortAllow = value; }
		}

		private bool stepSortAllow = true;

		public static IsoWorld Instance
		{
			get
			{
				if (instance == null)
					instance = FindObjectOfType<IsoWorld>();
				return instance;
			}
		}

		public Vector2 IsoToScreen(Vector3 iso)
		{
			return IsoToScreenVector(iso);
		}

		/// <summary>The world offset of an iso offset.</summary>
		public Vector2 IsoToScreenVector(Vector3 iso)
		{
			return new Vector2(
				(iso.x - iso.y) * tileSize * 0.5f,
				(iso.x + iso.y) * tileSize * tileRatio * 0.5f + iso.z * tileHeight);
		}

		public Vector3 ScreenToIso(Vector2 pos)
		{
			return ScreenToIso(pos, 0f);
		}

		/// <summary>The iso point at height isoZ that shows at the world position pos.</summary>
		public Vector3 ScreenToIso(Vector2 pos, float isoZ)
		{
			float xMinusY = pos.x / (tileSize * 0.5f);
			float xPlusY = (pos.y - isoZ * tileHeight) / (tileSize * tileRatio * 0.5f);
			return new Vector3((xPlusY + xMinusY) * 0.5f, (xPlusY - xMinusY) * 0.5f, isoZ);
		}

		/// <summary>The iso point at height isoZ under the mouse, through the main camera.</summary>
		public Vector3 MouseIsoPosition(float isoZ)
		{
			Vector3 world = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			return ScreenToIso(world, isoZ);
		}
	}
}
