/*
 * Mutable holder for one sampled curve point and the travel time of the segment that ends there.
 */
using UnityEngine;

namespace Assets.scripts.controllers
{
	public class BezierPointData
	{
		public Vector3 position;

		public float t;
	}
}
