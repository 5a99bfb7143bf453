// Stand-in for LeanTween: tweens of a GameObject's position, scale, rotation and alpha, of plain values and
// of delayed calls, moved over the engine's frames by a hidden runner object, with easing, delay, ping-pong
// loops, pausing and completion callbacks (the calls the game makes).
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
	notUsed, linear, easeInCubic, easeOutCubic, easeInOutCubic, easeInOutSine, easeInOutCirc
}

public class LeanTween : MonoBehaviour
{
	private static readonly List<LTDescr> tweens = new List<LTDescr>();
	private static LeanTween runner;
	private static int lastId;

	// The runner object lives across scene loads; a new one (after the world was cleared) starts with no tweens.
	private static LTDescr Add(GameObject gameObject, LTDescr.Kind kind, float time)
	{
		if (runner == null)
		{
			tweens.Clear();
			var runnerObject = new GameObject("~LeanTween");
			runner = runnerObject.AddComponent<LeanTween>();
			DontDestroyOnLoad(runnerObject);
		}
		var descr = new LTDescr(++lastId, gameObject, kind, time);
		tweens.Add(descr);
		return descr;
	}

	private void Update()
	{
		foreach (LTDescr descr in tweens.ToArray())
		{
			if (!tweens.Contains(descr))
				continue;
			if (descr.TargetLost)
			{
				tweens.Remove(descr);
				continue;
			}
			if (descr.Step(descr.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime))
			{
				tweens.Remove(descr);
				descr.Complete();
			}
		}
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Move, time).SetTo(to);
	}

	/// <summary>Follows the transform: the end point is read again every frame.</summary>
	public static LTDescr move(GameObject gameObject, Transform to, float time)
	{
		LTDescr descr = Add(gameObject, LTDescr.Kind.Move, time);
		descr.toTransform = to;
		return descr;
	}

	/// <summary>Along a bezier path given in groups of four points: start, control, control, end.</summary>
	public static LTDescr move(GameObject gameObject, Vector3[] path, float time)
	{
		return move(gameObject, new LTBezierPath(path), time);
	}

	public static LTDescr move(GameObject gameObject, LTBezierPath path, float time)
	{
		LTDescr descr = Add(gameObject, LTDescr.Kind.MovePath, time);
		descr.path = path;
		return descr;
	}

	public static LTDescr move(GameObject gameObject, LTSpline spline, float time)
	{
		LTDescr descr = Add(gameObject, LTDescr.Kind.MovePath, time);
		descr.spline = spline;
		return descr;
	}

	public static LTDescr moveX(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveX, time).SetTo(new Vector3(to, 0, 0));
	}

	public static LTDescr moveY(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveY, time).SetTo(new Vector3(to, 0, 0));
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveLocal, time).SetTo(to);
	}

	public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveLocalX, time).SetTo(new Vector3(to, 0, 0));
	}

	public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveLocalY, time).SetTo(new Vector3(to, 0, 0));
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Scale, time).SetTo(to);
	}

	public static LTDescr scaleX(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.ScaleX, time).SetTo(new Vector3(to, 0, 0));
	}

	public static LTDescr scaleY(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.ScaleY, time).SetTo(new Vector3(to, 0, 0));
	}

	/// <summary>To the given world euler angles, each axis turning the short way round.</summary>
	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Rotate, time).SetTo(to);
	}

	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.RotateLocal, time).SetTo(to);
	}

	public static LTDescr rotateZ(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.RotateZ, time).SetTo(new Vector3(to, 0, 0));
	}

	/// <summary>The alpha of the object's sprite renderer, or else of its renderer's material colour.</summary>
	public static LTDescr alpha(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Alpha, time).SetTo(new Vector3(to, 0, 0));
	}

	/// <summary>Calls onUpdate with the value going from from to to.</summary>
	public static LTDescr value(GameObject gameObject, Action<float> onUpdate, float from, float to, float time)
	{
		LTDescr descr = Add(gameObject, LTDescr.Kind.Value, time).SetTo(new Vector3(to, 0, 0)).setFrom(from);
		descr.onUpdateFloat = onUpdate;
		return descr;
	}

	/// <summary>Calls onUpdate with the value and the tweened object.</summary>
	public static LTDescr value(GameObject gameObject, Action<float, object> onUpdate, float from, float to, float time)
	{
		return value(gameObject, v => onUpdate(v, gameObject), from, to, time);
	}

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return Add(null, LTDescr.Kind.Call, delayTime).setOnComplete(callback);
	}

	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		return Add(gameObject, LTDescr.Kind.Call, delayTime).setOnComplete(callback);
	}

	/// <summary>The running or waiting tween with this id, or null.</summary>
	public static LTDescr descr(int uniqueId)
	{
		return tweens.Find(d => d.id == uniqueId);
	}

	public static bool isTweening(int uniqueId)
	{
		return descr(uniqueId) != null;
	}

	public static bool isTweening(GameObject gameObject)
	{
		return gameObject != null && tweens.Exists(d => d.trans == gameObject.transform);
	}

	public static void cancel(GameObject gameObject)
	{
		cancel(gameObject, false);
	}

	/// <summary>Stops every tween of the object where it is; callOnComplete runs their completion callbacks.</summary>
	public static void cancel(GameObject gameObject, bool callOnComplete)
	{
		if (gameObject == null)
			return;
		Transform trans = gameObject.transform;
		foreach (LTDescr d in tweens.FindAll(d => d.trans == trans))
			Cancel(d, callOnComplete);
	}

	public static void cancel(int uniqueId)
	{
		cancel(uniqueId, false);
	}

	public static void cancel(int uniqueId, bool callOnComplete)
	{
		LTDescr d = descr(uniqueId);
		if (d != null)
			Cancel(d, callOnComplete);
	}

	private static void Cancel(LTDescr descr, bool callOnComplete)
	{
		if (!tweens.Remove(descr))
			return;
		if (callOnComplete)
			descr.Complete();
	}
}
