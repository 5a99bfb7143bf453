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
	/// <summary>
	/// Moves a piece along a cubic Bezier path whose pacing comes from maxSpeed scaled by
	/// speedCurve over the fraction of path travelled.
	/// </summary>
	public class FlyingToTargetSpeedAnimation : AbstractTweenParams
	{
		/// <summary>
		/// Set in Awake, so GetInstance returns null before any instance has woken and the last one
		/// to wake otherwise.
		/// </summary>
		private static FlyingToTargetSpeedAnimation _self;

		[Tooltip("Коэффициенты координат, использующиеся для нахождения промежуточной точки")]
		public Vector3 bezierCPK1 = new Vector3(0.2f, 0.6f, 1f);

		[Tooltip("Коэффициенты координат, использующиеся для нахождения промежуточной точки")]
		public Vector3 bezierCPK2 = new Vector3(0.7f, 0.2f, 1f);

		[Tooltip("Максимальная скорость")]
		public float maxSpeed = 30f;

		[Tooltip("Звук полета")]
		public AudioSource flyingSound;

		[Tooltip("Глубина рекурсии при расчете кривой")]
		public int partitionOrder = 3;

		[Tooltip("Кривая скорости")]
		public AnimationCurve speedCurve;

		private CellPosition leftmostCellPosition;

		private CellPosition rightmostCellPosition;

		private InGameGrid grid;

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
		/// Runtime copies of the inspector coefficients, set in Awake; changing them affects later
		/// flights only.
		/// </summary>
		public Vector3 BezierCPK1 { get; set; }

		public Vector3 BezierCPK2 { get; set; }

		public static FlyingToTargetSpeedAnimation GetInstance()
		{
			return _self;
		}

		public float ApplyFlyingAnimation(GameObject targetGameObject, Vector3 sourcePosition, Vector3 destinationPosition, Action callBack)
		{
			Vector3 sourcePosition2 = sourcePosition;
			Vector3 vector = destinationPosition;
			// The destination takes the source depth so the whole path lies in one z plane.
			vector.Set(vector.x, vector.y, sourcePosition.z);
			Vector3 vector2 = vector - sourcePosition2;
			// Control point offset from the source by the travel vector scaled per axis, e.g.
			// travel (10, 5) with (0.2, 0.6) gives an offset of (2, 3).
			Vector3 cp = sourcePosition + new Vector3(vector2.x * this.BezierCPK1.x, vector2.y * this.BezierCPK1.y, sourcePosition.z);
			Vector3 vector3 = -vector2;
			// Second control point offset back from the destination along the reversed travel
			// vector.
			Vector3 cp2 = vector + new Vector3(vector3.x * this.BezierCPK2.x, vector3.y * this.BezierCPK2.y, sourcePosition.z);
			LinkedList<BezierPointData> linkedList = this.InitializePointsList(sourcePosition, cp, cp2, vector);
			float bezierLength = this.GetBezierLength(linkedList);
			// Must run before GetAnimCurve, which reads the per-segment times this stores on each
			// point.
			float bezierTotalTime = this.GetBezierTotalTime(linkedList, bezierLength);
			AnimationCurve animCurve = this.GetAnimCurve(linkedList, bezierLength, bezierTotalTime);
			// With start and end approximately equal no tween runs and the callback fires at once,
			// without the landing sound.
			if (!sourcePosition.ApproxEqual(vector))
			{
				// LeanTween reads a four-point bezier path as start, control, control, end, so cp2
				// is given before cp.
				LTDescr lTDescr = LeanTween.move(targetGameObject, new Vector3[]
				{
					sourcePosition,
					cp2,
					cp,
					vector
				}, bezierTotalTime).setEase(animCurve).setOrientToPath(false).setOnComplete(callBack);
				// Added after setOnComplete so the landing sound is added alongside the caller's
				// callback.
				lTDescr.onComplete += this.PlayCompleteSound;
			}
			else
			{
				callBack.Invoke();
			}
			// The flight sound plays even when the move was skipped.
			if (this.flyingSound != null)
			{
				this.flyingSound.Play();
			}
			return bezierTotalTime;
		}

		public float ApplyFlyingAnimation(GameObject targetGameObject, Vector3 sourcePosition, Vector3 destinationPosition, Action<object> callBack, object callBackParam)
		{
			Vector3 sourcePosition2 = sourcePosition;
			Vector3 vector = destinationPosition;
			vector.Set(vector.x, vector.y, sourcePosition.z);
			Vector3 vector2 = vector - sourcePosition2;
			Vector3 cp = sourcePosition + new Vector3(vector2.x * this.BezierCPK1.x, vector2.y * this.BezierCPK1.y, sourcePosition.z);
			Vector3 vector3 = -vector2;
			Vector3 cp2 = vector + new Vector3(vector3.x * this.BezierCPK2.x, vector3.y * this.BezierCPK2.y, sourcePosition.z);
			LinkedList<BezierPointData> linkedList = this.InitializePointsList(sourcePosition, cp, cp2, vector);
			float bezierLength = this.GetBezierLength(linkedList);
			float bezierTotalTime = this.GetBezierTotalTime(linkedList, bezierLength);
			AnimationCurve animCurve = this.GetAnimCurve(linkedList, bezierLength, bezierTotalTime);
			if (!sourcePosition.ApproxEqual(vector))
			{
				LTDescr lTDescr = LeanTween.move(targetGameObject, new Vector3[]
				{
					sourcePosition,
					cp2,
					cp,
					vector
				}, bezierTotalTime).setEase(animCurve).setOrientToPath(false).setOnComplete(callBack).setOnCompleteParam(callBackParam);
				lTDescr.onComplete += this.PlayCompleteSound;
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

		public float CustomApply(GameObject targetObject, Vector3 from, Vector3 to, Vector3 customBezierCPK1, Vector3 customBezierCPK2, float flyTime, Action<object> callBack, object callBackParam)
		{
			Vector3 sourcePosition = from;
			Vector3 vector = to;
			vector.Set(vector.x, vector.y, from.z);
			Vector3 vector2 = vector - sourcePosition;
			Vector3 cp = from + new Vector3(vector2.x * customBezierCPK1.x, vector2.y * customBezierCPK1.y, from.z);
			Vector3 vector3 = -vector2;
			Vector3 cp2 = vector + new Vector3(vector3.x * customBezierCPK2.x, vector3.y * customBezierCPK2.y, from.z);
			LinkedList<BezierPointData> linkedList = this.InitializePointsList(from, cp, cp2, vector);
			float bezierLength = this.GetBezierLength(linkedList);
			// A zero-length path leaves the total time at zero instead of dividing by zero length.
			float num = 0f;
			if (bezierLength != 0f)
			{
				num = this.GetBezierTotalTime(linkedList, bezierLength);
			}
			AnimationCurve animCurve = this.GetAnimCurve(linkedList, bezierLength, num);
			// The tween uses the caller's flyTime; the computed total time only shapes the easing
			// curve.
			if (!from.ApproxEqual(vector))
			{
				LeanTween.move(targetObject, new Vector3[]
				{
					from,
					cp2,
					cp,
					vector
				}, flyTime).setEase(animCurve).setOrientToPath(false).setOnComplete(callBack).setOnCompleteParam(callBackParam);
				return flyTime;
			}
			callBack.Invoke(callBackParam);
			return 0f;
		}

		/// <summary>
		/// The given inner points are used as control points without scaling.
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

		protected void Awake()
		{
			_self = this;
			this.BezierCPK1 = this.bezierCPK1;
			this.BezierCPK2 = this.bezierCPK2;
		}

		/// <summary>
		/// Builds the source and destination nodes, then fills the points between them by
		/// subdivision; the list order runs from source to destination.
		/// </summary>
		private LinkedList<BezierPointData> InitializePointsList(Vector3 sourcePosition, Vector3 cp1, Vector3 cp2, Vector3 destinationPosition)
		{
			LinkedList<BezierPointData> linkedList = new LinkedList<BezierPointData>();
			Vector3 position = sourcePosition;
			Vector3 position2 = destinationPosition;
			position2.Set(position2.x, position2.y, position.z);
			BezierPointData value = new BezierPointData
			{
				position = 
				{
					x = position2.x,
					y = position2.y,
					z = position2.z
				}
			};
			BezierPointData value2 = new BezierPointData
			{
				position = 
				{
					x = position.x,
					y = position.y,
					z = position.z
				}
			};
			linkedList.AddFirst(value2);
			linkedList.AddLast(value);
			// partitionOrder 3 means recursion through depths 3 to -1, five levels, giving 31
			// inner points.
			this.recursive_bezier(position.x, position.y, cp1.x, cp1.y, cp2.x, cp2.y, position2.x, position2.y, this.partitionOrder, linkedList.Last);
			return linkedList;
		}

		/// <summary>
		/// Sums the segments from the first node up to the node before the last, so the final
		/// segment into the destination is left out.
		/// </summary>
		private float GetBezierLength(LinkedList<BezierPointData> pointsList)
		{
			float num = 0f;
			for (LinkedListNode<BezierPointData> linkedListNode = pointsList.First.Next; linkedListNode.Next != null; linkedListNode = linkedListNode.Next)
			{
				float num2 = Vector3.Distance(linkedListNode.Previous.Value.position, linkedListNode.Value.position);
				num += num2;
			}
			return num;
		}

		private float GetBezierTotalTime(LinkedList<BezierPointData> points, float totalLength)
		{
			float num = 0f;
			float num2 = 0f;
			for (LinkedListNode<BezierPointData> linkedListNode = points.First.Next; linkedListNode.Next != null; linkedListNode = linkedListNode.Next)
			{
				float num3 = Vector3.Distance(linkedListNode.Previous.Value.position, linkedListNode.Value.position);
				num += num3;
				// Fraction of the path travelled so far, used to sample speedCurve between 0 and
				// 1.
				float num4 = num / totalLength;
				float num5 = this.maxSpeed * this.speedCurve.Evaluate(num4);
				// Abs keeps the time positive for a curve that dips below zero; a curve value of
				// zero gives an infinite time.
				linkedListNode.Value.t = num3 / Math.Abs(num5);
				num2 += linkedListNode.Value.t;
			}
			return num2;
		}

		private AnimationCurve GetAnimCurve(LinkedList<BezierPointData> pointsList, float totalLength, float totalTime)
		{
			float num = 0f;
			float num2 = 0f;
			AnimationCurve animationCurve = new AnimationCurve();
			for (LinkedListNode<BezierPointData> linkedListNode = pointsList.First.Next; linkedListNode.Next != null; linkedListNode = linkedListNode.Next)
			{
				float num3 = Vector3.Distance(linkedListNode.Previous.Value.position, linkedListNode.Value.position);
				num += num3;
				float timeValue = num / totalLength;
				num2 += linkedListNode.Value.t;
				float valueValue = num2 / totalTime;
				// Keys map the fraction of elapsed time to the fraction of distance, which turns
				// the speed profile into an easing curve.
				animationCurve.AddKey(valueValue, timeValue);
			}
			return animationCurve;
		}

		/// <summary>
		/// De Casteljau split at t = 0.5: the midpoint goes before rightPoint, then each half is
		/// split again, left half first.
		/// </summary>
		private void recursive_bezier(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, int depth, LinkedListNode<BezierPointData> rightPoint)
		{
			float num = (x1 + x2) / 2f;
			float num2 = (y1 + y2) / 2f;
			float num3 = (x2 + x3) / 2f;
			float num4 = (y2 + y3) / 2f;
			float num5 = (x3 + x4) / 2f;
			float num6 = (y3 + y4) / 2f;
			float num7 = (num + num3) / 2f;
			float num8 = (num2 + num4) / 2f;
			float num9 = (num3 + num5) / 2f;
			float num10 = (num4 + num6) / 2f;
			float num11 = (num7 + num9) / 2f;
			float num12 = (num8 + num10) / 2f;
			BezierPointData value = new BezierPointData
			{
				position = 
				{
					x = num11,
					y = num12,
					z = 0f
				}
			};
			rightPoint.List.AddBefore(rightPoint, value);
			LinkedListNode<BezierPointData> rightPoint2 = rightPoint.Previous;
			// Recursion continues down to depth -1, so each call level adds one more split.
			if (depth >= 0)
			{
				this.recursive_bezier(x1, y1, num, num2, num7, num8, num11, num12, depth - 1, rightPoint2);
				this.recursive_bezier(num11, num12, num9, num10, num5, num6, x4, y4, depth - 1, rightPoint);
			}
		}
	}
}
