/*
 * Moves a GameObject along a cubic Bezier from a source to a destination, timing the flight so its
 * speed follows speedCurve scaled by maxSpeed. Each launch builds control points from the travel
 * vector and the coefficients, then samples the curve into a linked list of BezierPointData by
 * recursive halving. Three passes follow over that list: total length, per-segment times stored in
 * each point's t, and a time-to-distance AnimationCurve. LeanTween then runs the path with that
 * curve as its ease, so the computed timing becomes the motion. The static instance is set in
 * Awake and read through GetInstance.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using Assets.Scripts.inGame.grid;
using Tweeners;
using UnityEngine;
using Vexe.Runtime.Extensions;

namespace Assets.scripts.controllers
{
	public class FlyingToTargetSpeedAnimation : AbstractTweenParams
	{
		/// <summary>
		/// Set to the last instance that ran Awake; GetInstance returns null before any has.
		/// </summary>
		private static FlyingToTargetSpeedAnimation _self;

		/// <summary>
		/// Scales the x and y of the travel vector to place the start-side control point; it is
		/// copied into BezierCPK1 only in Awake, so later edits here do not reach the launch
		/// methods.
		/// </summary>
		[Tooltip("Коэффициенты координат, использующиеся для нахождения промежуточной точки")]
		public Vector3 bezierCPK1 = new Vector3(0.2f, 0.6f, 1f);

		/// <summary>
		/// Places the destination-side control point, measured back from the destination along the
		/// reversed travel vector.
		/// </summary>
		[Tooltip("Коэффициенты координат, использующиеся для нахождения промежуточной точки")]
		public Vector3 bezierCPK2 = new Vector3(0.7f, 0.2f, 1f);

		[Tooltip("Максимальная скорость")]
		public float maxSpeed = 30f;

		[Tooltip("Звук полета")]
		public AudioSource flyingSound;

		/// <summary>
		/// Recursion continues while depth is at least 0, so a value n inserts 2^(n+2)-1 points;
		/// the default 3 gives 31 inner points and 33 in the list.
		/// </summary>
		[Tooltip("Глубина рекурсии при расчете кривой")]
		public int partitionOrder = 3;

		/// <summary>
		/// Sampled at the fraction of path length travelled, from 0 to 1; its value multiplies
		/// maxSpeed.
		/// </summary>
		[Tooltip("Кривая скорости")]
		public AnimationCurve speedCurve;

		private CellPosition leftmostCellPosition;

		private CellPosition rightmostCellPosition;

		private InGameGrid grid;

		/// <summary>
		/// Resolved through SceneComponentProvider on first use and cached once non-null; a null
		/// result is looked up again on the next read.
		/// </summary>
		private InGameGrid Grid
		{
			get
			{
				if (this.grid != null)
				{
					return this.grid;
				}
				this.grid = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
				return this.grid;
			}
		}

		/// <summary>
		/// Runtime coefficients read by both ApplyFlyingAnimation overloads; CustomApply takes its
		/// own instead.
		/// </summary>
		public Vector3 BezierCPK1 { get; set; }

		public Vector3 BezierCPK2 { get; set; }

		public static FlyingToTargetSpeedAnimation GetInstance()
		{
			return _self;
		}

		public float ApplyFlyingAnimation(GameObject targetGameObject, Vector3 sourcePosition, Vector3 destinationPosition, Action callBack)
		{
			// The destination takes the source's z, so the travel vector has no z part.
			Vector3 destination = destinationPosition;
			destination.Set(destination.x, destination.y, sourcePosition.z);
			Vector3 travel = destination - sourcePosition;
			// Example: source (0,0) and destination (10,4) with K1 (0.2,0.6) put cp at (2,2.4);
			// with K2 (0.7,0.2), cp2 = (10,4) + (-7,-0.8) = (3,3.2).
			Vector3 cp = sourcePosition + new Vector3(travel.x * this.BezierCPK1.x, travel.y * this.BezierCPK1.y, sourcePosition.z);
			Vector3 reversedTravel = -travel;
			Vector3 cp2 = destination + new Vector3(reversedTravel.x * this.BezierCPK2.x, reversedTravel.y * this.BezierCPK2.y, sourcePosition.z);
			LinkedList<BezierPointData> linkedList = this.InitializePointsList(sourcePosition, cp, cp2, destination);
			// The order matters: the time pass writes t into each point, and the curve pass reads
			// it.
			float bezierLength = this.GetBezierLength(linkedList);
			float bezierTotalTime = this.GetBezierTotalTime(linkedList, bezierLength);
			AnimationCurve animCurve = this.GetAnimCurve(linkedList, bezierLength, bezierTotalTime);
			// A zero-length flight skips the tween and runs the callback at once, yet the flying
			// sound below still plays and the computed time is still returned.
			if (!sourcePosition.ApproxEqual(destination))
			{
				// LeanTween reads a four-point path as start, end-side control, start-side
				// control, end, which is why cp2 comes before cp.
				LTDescr tween = LeanTween.move(targetGameObject, new Vector3[]
				{
					sourcePosition,
					cp2,
					cp,
					destination
				}, bezierTotalTime).setEase(animCurve).setOrientToPath(false).setOnComplete(callBack);
				// Adds the landing sound to the tween's completion handlers, so it plays only when
				// the move ends.
				tween.onComplete += this.PlayCompleteSound;
			}
			else
			{
				callBack.Invoke();
			}
			if (this.flyingSound != null)
			{
				this.flyingSound.Play();
			}
			return bezierTotalTime;
		}

		/// <summary>
		/// Same flow as the overload above, but the callback gets callBackParam, both from the
		/// tween and on the zero-length path.
		/// </summary>
		public float ApplyFlyingAnimation(GameObject targetGameObject, Vector3 sourcePosition, Vector3 destinationPosition, Action<object> callBack, object callBackParam)
		{
			Vector3 destination = destinationPosition;
			destination.Set(destination.x, destination.y, sourcePosition.z);
			Vector3 travel = destination - sourcePosition;
			Vector3 cp = sourcePosition + new Vector3(travel.x * this.BezierCPK1.x, travel.y * this.BezierCPK1.y, sourcePosition.z);
			Vector3 reversedTravel = -travel;
			Vector3 cp2 = destination + new Vector3(reversedTravel.x * this.BezierCPK2.x, reversedTravel.y * this.BezierCPK2.y, sourcePosition.z);
			LinkedList<BezierPointData> linkedList = this.InitializePointsList(sourcePosition, cp, cp2, destination);
			float bezierLength = this.GetBezierLength(linkedList);
			float bezierTotalTime = this.GetBezierTotalTime(linkedList, bezierLength);
			AnimationCurve animCurve = this.GetAnimCurve(linkedList, bezierLength, bezierTotalTime);
			if (!sourcePosition.ApproxEqual(destination))
			{
				LTDescr tween = LeanTween.move(targetGameObject, new Vector3[]
				{
					sourcePosition,
					cp2,
					cp,
					destination
				}, bezierTotalTime).setEase(animCurve).setOrientToPath(false).setOnComplete(callBack).setOnCompleteParam(callBackParam);
				tween.onComplete += this.PlayCompleteSound;
			}
			else
			{
				callBack.Invoke(callBackParam);
			}
			if (this.flyingSound != null)
			{
				this.flyingSound.Play();
			}
			return bezierTotalTime;
		}

		/// <summary>
		/// Takes its own coefficients and duration: flyTime sets how long the tween runs, while the
		/// ease still comes from speedCurve and maxSpeed, so only the shape of the speed profile is
		/// kept. No sounds play, and 0 is returned when no move happens.
		/// </summary>
		public float CustomApply(GameObject targetObject, Vector3 from, Vector3 to, Vector3 customBezierCPK1, Vector3 customBezierCPK2, float flyTime, Action<object> callBack, object callBackParam)
		{
			Vector3 destination = to;
			destination.Set(destination.x, destination.y, from.z);
			Vector3 travel = destination - from;
			Vector3 cp = from + new Vector3(travel.x * customBezierCPK1.x, travel.y * customBezierCPK1.y, from.z);
			Vector3 reversedTravel = -travel;
			Vector3 cp2 = destination + new Vector3(reversedTravel.x * customBezierCPK2.x, reversedTravel.y * customBezierCPK2.y, from.z);
			LinkedList<BezierPointData> linkedList = this.InitializePointsList(from, cp, cp2, destination);
			float bezierLength = this.GetBezierLength(linkedList);
			float bezierTotalTime = 0f;
			// Skips the time pass for a zero-length path, where travelled / totalLength would be
			// 0/0.
			if (bezierLength != 0f)
			{
				bezierTotalTime = this.GetBezierTotalTime(linkedList, bezierLength);
			}
			AnimationCurve animCurve = this.GetAnimCurve(linkedList, bezierLength, bezierTotalTime);
			if (!from.ApproxEqual(destination))
			{
				LeanTween.move(targetObject, new Vector3[]
				{
					from,
					cp2,
					cp,
					destination
				}, flyTime).setEase(animCurve).setOrientToPath(false).setOnComplete(callBack).setOnCompleteParam(callBackParam);
				return flyTime;
			}
			callBack.Invoke(callBackParam);
			return 0f;
		}

		/// <summary>
		/// Uses the two control points as given and does not flatten the destination's z. The tween
		/// runs for the computed total time, which stays 0 when the sampled length is 0.
		/// </summary>
		public float CustomApplyByPoints(GameObject targetObject, Vector3 from, Vector3 to, Vector3 innerPoint1, Vector3 innerPoint2, Action<object> callBack, object callBackParam)
		{
			LinkedList<BezierPointData> linkedList = this.InitializePointsList(from, innerPoint1, innerPoint2, to);
			float bezierLength = this.GetBezierLength(linkedList);
			float bezierTotalTime = 0f;
			if (bezierLength != 0f)
			{
				bezierTotalTime = this.GetBezierTotalTime(linkedList, bezierLength);
			}
			AnimationCurve animCurve = this.GetAnimCurve(linkedList, bezierLength, bezierTotalTime);
			if (!from.ApproxEqual(to))
			{
				LeanTween.move(targetObject, new Vector3[]
				{
					from,
					innerPoint2,
					innerPoint1,
					to
				}, bezierTotalTime).setEase(animCurve).setOrientToPath(false).setOnComplete(callBack).setOnCompleteParam(callBackParam);
			}
			else
			{
				callBack.Invoke(callBackParam);
			}
			return bezierTotalTime;
		}

		private void PlayCompleteSound()
		{
			Singleton<AudioManager>.Instance.SoundController.Play("targetLanding", null);
		}

		/// <summary>
		/// Registers the static instance and seeds the runtime coefficients from the serialized
		/// ones.
		/// </summary>
		protected void Awake()
		{
			_self = this;
			this.BezierCPK1 = this.bezierCPK1;
			this.BezierCPK2 = this.bezierCPK2;
		}

		/// <summary>
		/// Returns the source node first and the flattened destination last, with the sampled
		/// points between them in curve order.
		/// </summary>
		private LinkedList<BezierPointData> InitializePointsList(Vector3 sourcePosition, Vector3 cp1, Vector3 cp2, Vector3 destinationPosition)
		{
			LinkedList<BezierPointData> linkedList = new LinkedList<BezierPointData>();
			Vector3 destination = destinationPosition;
			destination.Set(destination.x, destination.y, sourcePosition.z);
			BezierPointData destinationPoint = new BezierPointData
			{
				position = 
				{
					x = destination.x,
					y = destination.y,
					z = destination.z
				}
			};
			BezierPointData sourcePoint = new BezierPointData
			{
				position = 
				{
					x = sourcePosition.x,
					y = sourcePosition.y,
					z = sourcePosition.z
				}
			};
			linkedList.AddFirst(sourcePoint);
			linkedList.AddLast(destinationPoint);
			// Sampling inserts before the last node, so both end nodes must already be in the
			// list.
			this.recursive_bezier(sourcePosition.x, sourcePosition.y, cp1.x, cp1.y, cp2.x, cp2.y, destination.x, destination.y, this.partitionOrder, linkedList.Last);
			return linkedList;
		}

		/// <summary>
		/// Sums the distances between neighbouring points, from the second node up to the node
		/// before the last. The time and curve passes walk the same nodes, so their running ratios
		/// end at exactly 1.
		/// </summary>
		private float GetBezierLength(LinkedList<BezierPointData> pointsList)
		{
			float length = 0f;
			for (LinkedListNode<BezierPointData> linkedListNode = pointsList.First.Next; linkedListNode.Next != null; linkedListNode = linkedListNode.Next)
			{
				float segmentLength = Vector3.Distance(linkedListNode.Previous.Value.position, linkedListNode.Value.position);
				length += segmentLength;
			}
			return length;
		}

		/// <summary>
		/// Gives each segment a duration equal to its length over the speed at that point of the
		/// path. Example: maxSpeed 30, a curve value of 0.5 and a segment of 0.3 give speed 15 and
		/// t 0.02. The absolute value keeps the time positive for a negative curve value.
		/// </summary>
		private float GetBezierTotalTime(LinkedList<BezierPointData> points, float totalLength)
		{
			float travelled = 0f;
			float totalTime = 0f;
			for (LinkedListNode<BezierPointData> linkedListNode = points.First.Next; linkedListNode.Next != null; linkedListNode = linkedListNode.Next)
			{
				float segmentLength = Vector3.Distance(linkedListNode.Previous.Value.position, linkedListNode.Value.position);
				travelled += segmentLength;
				float travelledFraction = travelled / totalLength;
				float speed = this.maxSpeed * this.speedCurve.Evaluate(travelledFraction);
				linkedListNode.Value.t = segmentLength / Math.Abs(speed);
				totalTime += linkedListNode.Value.t;
			}
			return totalTime;
		}

		/// <summary>
		/// Builds an ease that maps the fraction of time elapsed to the fraction of distance
		/// covered. Example: a point at 40% of the length reached after 25% of the time adds the
		/// key (0.25, 0.4), so the tween covers ground faster there.
		/// </summary>
		private AnimationCurve GetAnimCurve(LinkedList<BezierPointData> pointsList, float totalLength, float totalTime)
		{
			float travelled = 0f;
			float elapsed = 0f;
			AnimationCurve animationCurve = new AnimationCurve();
			for (LinkedListNode<BezierPointData> linkedListNode = pointsList.First.Next; linkedListNode.Next != null; linkedListNode = linkedListNode.Next)
			{
				float segmentLength = Vector3.Distance(linkedListNode.Previous.Value.position, linkedListNode.Value.position);
				travelled += segmentLength;
				float distanceFraction = travelled / totalLength;
				elapsed += linkedListNode.Value.t;
				float timeFraction = elapsed / totalTime;
				animationCurve.AddKey(timeFraction, distanceFraction);
			}
			return animationCurve;
		}

		/// <summary>
		/// Splits the cubic once at its midpoint: the averages of averages give the curve point at
		/// t = 0.5, which goes just before rightPoint, and the two halves' control points feed the
		/// recursion. Example: x values 0, 0, 1, 1 give x12 0, x23 0.5, x34 1, x123 0.25, x234 0.75
		/// and x1234 0.5.
		/// </summary>
		private void recursive_bezier(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, int depth, LinkedListNode<BezierPointData> rightPoint)
		{
			float x12 = (x1 + x2) / 2f;
			float y12 = (y1 + y2) / 2f;
			float x23 = (x2 + x3) / 2f;
			float y23 = (y2 + y3) / 2f;
			float x34 = (x3 + x4) / 2f;
			float y34 = (y3 + y4) / 2f;
			float x123 = (x12 + x23) / 2f;
			float y123 = (y12 + y23) / 2f;
			float x234 = (x23 + x34) / 2f;
			float y234 = (y23 + y34) / 2f;
			float x1234 = (x123 + x234) / 2f;
			float y1234 = (y123 + y234) / 2f;
			// Only x and y are interpolated; inserted points get a z of 0.
			BezierPointData bp = new BezierPointData
			{
				position = 
				{
					x = x1234,
					y = y1234,
					z = 0f
				}
			};
			rightPoint.List.AddBefore(rightPoint, bp);
			LinkedListNode<BezierPointData> middlePoint = rightPoint.Previous;
			if (depth >= 0)
			{
				// The left half inserts before middlePoint and the right half before rightPoint,
				// which keeps the list ordered along the curve.
				this.recursive_bezier(x1, y1, x12, y12, x123, y123, x1234, y1234, depth - 1, middlePoint);
				this.recursive_bezier(x1234, y1234, x234, y234, x34, y34, x4, y4, depth - 1, rightPoint);
			}
		}
	}
}
