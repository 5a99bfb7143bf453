// Stand-in for LeanTween's paths: LTBezierPath (cubic bezier segments, four points each: start, control
// near the start, control near the end, end) walked at an even speed, and LTSpline (a Catmull-Rom curve
// through its inner points, the first and last points only steering it).
using System;
using UnityEngine;

public class LTBezierPath
{
	private const int SamplesPerSegment = 30;

	private readonly Vector3[] pts;
	// Arc length from the path's start at each sample; sample k is at segment k / SamplesPerSegment.
	private readonly float[] distances;

	public LTBezierPath(Vector3[] pts)
	{
		if (pts.Length < 4 || pts.Length % 4 != 0)
			throw new ArgumentException("LTBezierPath needs its points in groups of four", "pts");
		this.pts = pts;
		int segments = pts.Length / 4;
		distances = new float[segments * SamplesPerSegment + 1];
		Vector3 last = pts[0];
		for (int k = 1; k < distances.Length; k++)
		{
			Vector3 p = At((float)k / SamplesPerSegment);
			distances[k] = distances[k - 1] + (p - last).magnitude;
			last = p;
		}
	}

	public float length
	{
		get { return distances[distances.Length - 1]; }
	}

	/// <summary>The point at the given share of the path's length (clamped to its ends).</summary>
	public Vector3 point(float ratio)
	{
		float target = Mathf.Clamp01(ratio) * length;
		int k = Array.BinarySearch(distances, target);
		if (k >= 0)
			return At((float)k / SamplesPerSegment);
		k = ~k;
		if (k >= distances.Length)
			return pts[pts.Length - 1];
		float span = distances[k] - distances[k - 1];
		float within = span > 0 ? (target - distances[k - 1]) / span : 0;
		return At((k - 1 + within) / SamplesPerSegment);
	}

	// Position at a path parameter: its whole part picks the segment, the rest is the bezier parameter.
	private Vector3 At(float parameter)
	{
		int segment = Math.Min((int)parameter, pts.Length / 4 - 1);
		float t = parameter - segment;
		float u = 1 - t;
		int i = segment * 4;
		return pts[i] * (u * u * u) + pts[i + 1] * (3 * u * u * t) + pts[i + 2] * (3 * u * t * t) + pts[i + 3] * (t * t * t);
	}
}

public class LTSpline
{
	private readonly Vector3[] pts;

	public LTSpline(Vector3[] pts)
	{
		if (pts.Length < 4)
			throw new ArgumentException("LTSpline needs at least four points", "pts");
		this.pts = pts;
	}

	/// <summary>The point at the given share of the way from the second point to the last but one.</summary>
	public Vector3 point(float ratio)
	{
		int segments = pts.Length - 3;
		float parameter = Mathf.Clamp01(ratio) * segments;
		int segment = Math.Min((int)parameter, segments - 1);
		float t = parameter - segment;
		Vector3 p0 = pts[segment], p1 = pts[segment + 1], p2 = pts[segment + 2], p3 = pts[segment + 3];
		return 0.5f * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * (t * t) + (3 * p1 - p0 - 3 * p2 + p3) * (t * t * t));
	}
}
