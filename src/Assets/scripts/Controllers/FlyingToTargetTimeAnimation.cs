/*
 * Moves a GameObject along a cubic Bezier with a fixed ease curve, where the duration depends only
 * on the source's horizontal position. GetFlyingTime maps the source x between LeftLimit and
 * RightLimit onto minT..maxT. Those limits come from grid cell positions, or from fallbacks chosen
 * by screen shape. Control points are built from the travel vector and the coefficients, and a
 * zero-length flight runs the callback at once. Awake sets the static instance and the runtime
 * coefficients.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Tweeners;
using UnityEngine;
using Vexe.Runtime.Extensions;

namespace Assets.scripts.Controllers
{
	public class FlyingToTargetTimeAnimation : AbstractTweenParams
	{
		private static FlyingToTargetTimeAnimation _self;

		[Tooltip("Коэффициенты координат, использующиеся для нахождения промежуточной точки")]
		public Vector3 bezierCPK1 = new Vector3(0.2f, 0.6f, 1f);

		[Tooltip("Коэффициенты координат, использующиеся для нахождения промежуточной точки")]
		public Vector3 bezierCPK2 = new Vector3(0.7f, 0.2f, 1f);

		[Tooltip("Время полета от левой границы поля")]
		public float minT = 1f;

		[Tooltip("Время полета от правой границы поля")]
		public float maxT = 2f;

		[Tooltip("Кривая таймингов")]
		public AnimationCurve animCurve;

		[Tooltip("Звук полета")]
		public AudioSource flyingSound;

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
		/// The cell position is cached only once found, and until then the grid is queried on every
		/// read. With no grid or cell it returns -3 when the screen is wider than tall, else -1.2.
		/// </summary>
		public float LeftLimit
		{
			get
			{
				if (this.leftmostCellPosition != null)
				{
					return this.leftmostCellPosition.transform.position.x;
				}
				if (this.Grid != null)
				{
					this.leftmostCellPosition = this.Grid.SomeLeftCellPosition;
					if (this.leftmostCellPosition != null)
					{
						return this.leftmostCellPosition.transform.position.x;
					}
				}
				return (Screen.width > Screen.height) ? -3f : -1.2f;
			}
		}

		/// <summary>
		/// Mirrors LeftLimit, with fallbacks of 3 and 1.2.
		/// </summary>
		public float RightLimit
		{
			get
			{
				if (this.rightmostCellPosition != null)
				{
					return this.rightmostCellPosition.transform.position.x;
				}
				if (this.Grid != null)
				{
					this.rightmostCellPosition = this.Grid.SomeRightCellPosition;
					if (this.rightmostCellPosition != null)
					{
						return this.rightmostCellPosition.transform.position.x;
					}
				}
				return (Screen.width > Screen.height) ? 3f : 1.2f;
			}
		}

		public Vector3 BezierCPK1 { get; set; }

		public Vector3 BezierCPK2 { get; set; }

		public static FlyingToTargetTimeAnimation GetInstance()
		{
			return _self;
		}

		/// <summary>
		/// Mathf.Lerp clamps the fraction to 0..1, so sources beyond either limit get minT or maxT.
		/// Example: limits -3 and 3 with the defaults 1 and 2 give 1.5 for x = 0.
		/// </summary>
		public float GetFlyingTime(Vector3 sourcePosition)
		{
			float leftLimit = this.LeftLimit;
			float rightLimit = this.RightLimit;
			return Mathf.Lerp(this.minT, this.maxT, (sourcePosition.x - leftLimit) / (rightLimit - leftLimit));
		}

		public float ApplyFlyingAnimation(GameObject targetGameObject, Vector3 sourcePosition, Vector3 destinationPosition, Action callBack)
		{
			Vector3 destination = destinationPosition;
			destination.Set(destination.x, destination.y, sourcePosition.z);
			Vector3 travel = destination - sourcePosition;
			Vector3 cp = sourcePosition + new Vector3(travel.x * this.BezierCPK1.x, travel.y * this.BezierCPK1.y, sourcePosition.z);
			Vector3 reversedTravel = -travel;
			Vector3 cp2 = destination + new Vector3(reversedTravel.x * this.BezierCPK2.x, reversedTravel.y * this.BezierCPK2.y, sourcePosition.z);
			float flyingTime = this.GetFlyingTime(sourcePosition);
			float result = 0f;
			// The returned time stays 0 when no tween starts, marking an immediate completion.
			if (!sourcePosition.ApproxEqual(destination))
			{
				LeanTween.move(targetGameObject, new Vector3[]
				{
					sourcePosition,
					cp2,
					cp,
					destination
				}, flyingTime).setEase(this.animCurve).setOrientToPath(false).setOnComplete(callBack);
				result = flyingTime;
			}
			else
			{
				callBack.Invoke();
			}
			return result;
		}

		/// <summary>
		/// Works like ApplyFlyingAnimation but takes its own coefficients, duration and ease curve,
		/// and returns nothing.
		/// </summary>
		public void CustomApply(GameObject targetObject, Vector3 from, Vector3 to, Vector3 customBezierCPK1, Vector3 customBezierCPK2, float flyTime, AnimationCurve flyTimeCurve, Action<object> callBack, object callBackParam)
		{
			Vector3 destination = to;
			destination.Set(destination.x, destination.y, from.z);
			Vector3 travel = destination - from;
			Vector3 cp = from + new Vector3(travel.x * customBezierCPK1.x, travel.y * customBezierCPK1.y, from.z);
			Vector3 reversedTravel = -travel;
			Vector3 cp2 = destination + new Vector3(reversedTravel.x * customBezierCPK2.x, reversedTravel.y * customBezierCPK2.y, from.z);
			if (!from.ApproxEqual(destination))
			{
				LeanTween.move(targetObject, new Vector3[]
				{
					from,
					cp2,
					cp,
					destination
				}, flyTime).setEase(flyTimeCurve).setOrientToPath(false).setOnComplete(callBack).setOnCompleteParam(callBackParam);
			}
			else
			{
				callBack.Invoke(callBackParam);
			}
		}

		protected void Awake()
		{
			_self = this;
			this.BezierCPK1 = this.bezierCPK1;
			this.BezierCPK2 = this.bezierCPK2;
		}
	}
}
