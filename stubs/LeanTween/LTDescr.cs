// Stand-in for LeanTween's LTDescr: one tween, its settings (ease, delay, callbacks, loops) chained by the
// set* calls, and the frame step that moves its value. Start values are read when the delay has passed.
using System;
using UnityEngine;

public class LTDescr
{
	internal enum Kind
	{
		Move, MoveX, MoveY, MoveLocal, MoveLocalX, MoveLocalY, MovePath, Scale, ScaleX, ScaleY, Rotate, RotateLocal, RotateZ, Alpha, Value, Call
	}

	public readonly int id;
	public Transform trans;
	/// <summary>Seconds the tween runs, once its delay is over.</summary>
	public float time;
	/// <summary>Seconds still to wait before it starts.</summary>
	public float delay;
	/// <summary>Seconds run so far (counting back down on the way back of a ping-pong).</summary>
	public float passed;
	/// <summary>1 running forward, -1 on the way back of a ping-pong, 0 paused.</summary>
	public float direction = 1;
	public Action onComplete;
	public Action<object> onCompleteObject;
	public object onCompleteParam;
	public bool ignoreTimeScale;

	internal readonly Kind kind;
	internal Transform toTransform;
	internal LTBezierPath path;
	internal LTSpline spline;
	internal Action<float> onUpdateFloat;
	private readonly bool hasTarget;
	private Vector3 from, to;
	private bool fromSet, started, orientToPath, orientToPath2d;
	private LeanTweenType easeType = LeanTweenType.linear;
	public AnimationCurve animationCurve;
	private Action onStart;
	private int pingPongs;
	private float directionBeforePause = 1;

	internal LTDescr(int id, GameObject gameObject, Kind kind, float time)
	{
		this.id = id;
		this.kind = kind;
		this.time = time;
		hasTarget = gameObject != null;
		trans = hasTarget ? gameObject.transform : null;
	}

	/// <summary>
	/// In this stub the unique id is just the running number that LeanTween's Add hands out, unlike
	/// LeanTween, which packs a slot index and a reuse counter into it.
	/// </summary>
	public int uniqueId
	{
		get { return id; }
	}

	internal bool TargetLost
	{
		get { return hasTarget && trans == null; }
	}

	internal LTDescr SetTo(Vector3 value)
	{
		to = value;
		return this;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		this.easeType = easeType;
		animationCurve = null;
		return this;
	}

	/// <summary>The curve maps the share of time passed to the share of the change made.</summary>
	public LTDescr setEase(AnimationCurve easeCurve)
	{
		animationCurve = easeCurve;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	public LTDescr setFrom(Vector3 from)
	{
		this.from = from;
		fromSet = true;
		return this;
	}

	public LTDescr setFrom(float from)
	{
		return setFrom(new Vector3(from, 0, 0));
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	public LTDescr setOnComplete(Action<object> onComplete)
	{
		onCompleteObject = onComplete;
		return this;
	}

	public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam)
	{
		onCompleteObject = onComplete;
		this.onCompleteParam = onCompleteParam;
		return this;
	}

	public LTDescr setOnCompleteParam(object onCompleteParam)
	{
		this.onCompleteParam = onCompleteParam;
		return this;
	}

	public LTDescr setOnStart(Action onStart)
	{
		this.onStart = onStart;
		return this;
	}

	public LTDescr setIgnoreTimeScale(bool ignoreTimeScale)
	{
		this.ignoreTimeScale = ignoreTimeScale;
		return this;
	}

	/// <summary>
	/// This stub only stores the flag and Apply never reads it, so a tween along a path does not
	/// turn the object to face the way it moves, unlike LeanTween, which keeps it looking along the
	/// path while setOrientToPath2d turns it only about z.
	/// </summary>
	public LTDescr setOrientToPath(bool orientToPath)
	{
		this.orientToPath = orientToPath;
		return this;
	}

	/// <summary>Along a path, turns the object about z to face the way it moves.</summary>
	public LTDescr setOrientToPath2d(bool orientToPath2d)
	{
		this.orientToPath2d = orientToPath2d;
		return this;
	}

	/// <summary>Goes there and back again, loops times, before it completes.</summary>
	public LTDescr setLoopPingPong(int loops)
	{
		pingPongs = loops;
		return this;
	}

	public LTDescr pause()
	{
		if (direction != 0)
		{
			directionBeforePause = direction;
			direction = 0;
		}
		return this;
	}

	public LTDescr resume()
	{
		if (direction == 0)
			direction = directionBeforePause;
		return this;
	}

	/// <summary>Advances the tween by deltaTime; true when it has finished.</summary>
	internal bool Step(float deltaTime)
	{
		if (direction == 0)
			return false;
		if (delay > 0)
		{
			delay -= deltaTime;
			if (delay > 0)
				return false;
			deltaTime = -delay;
			delay = 0;
		}
		if (!started)
		{
			started = true;
			if (!fromSet)
				from = Read();
			if (onStart != null)
				onStart();
		}

		bool finished = false;
		passed += deltaTime * direction;
		if (direction > 0 && passed >= time)
		{
			passed = time;
			if (pingPongs > 0)
				direction = -1;
			else
				finished = true;
		}
		else if (direction < 0 && passed <= 0)
		{
			passed = 0;
			pingPongs--;
			if (pingPongs > 0)
				direction = 1;
			else
				finished = true;
		}
		Apply(time > 0 ? passed / time : 1);
		return finished;
	}

	internal void Complete()
	{
		if (onComplete != null)
			onComplete();
		if (onCompleteObject != null)
			onCompleteObject(onCompleteParam);
	}

	private float Ease(float ratio)
	{
		if (animationCurve != null)
			return animationCurve.Evaluate(ratio);
		switch (easeType)
		{
			case LeanTweenType.easeInCubic:
				return ratio * ratio * ratio;
			case LeanTweenType.easeOutCubic:
				return 1 - Mathf.Pow(1 - ratio, 3);
			case LeanTweenType.easeInOutCubic:
				return ratio < 0.5f ? 4 * ratio * ratio * ratio : 1 - Mathf.Pow(2 - 2 * ratio, 3) / 2;
			case LeanTweenType.easeInOutSine:
				return (1 - Mathf.Cos(Mathf.PI * ratio)) / 2;
			case LeanTweenType.easeInOutCirc:
				return ratio < 0.5f
					? (1 - Mathf.Sqrt(1 - 4 * ratio * ratio)) / 2
					: (1 + Mathf.Sqrt(1 - Mathf.Pow(2 - 2 * ratio, 2))) / 2;
			default:
				return ratio;
		}
	}

	// The start value, read when the tween starts.
	private Vector3 Read()
	{
		switch (kind)
		{
			case Kind.Move:
			case Kind.MovePath:
				return trans.position;
			case Kind.MoveX:
				return new Vector3(trans.position.x, 0, 0);
			case Kind.MoveY:
				return new Vector3(trans.position.y, 0, 0);
			case Kind.MoveLocal:
				return trans.localPosition;
			case Kind.MoveLocalX:
				return new Vector3(trans.localPosition.x, 0, 0);
			case Kind.MoveLocalY:
				return new Vector3(trans.localPosition.y, 0, 0);
			case Kind.Scale:
				return trans.localScale;
			case Kind.ScaleX:
				return new Vector3(trans.localScale.x, 0, 0);
			case Kind.ScaleY:
				return new Vector3(trans.localScale.y, 0, 0);
			case Kind.Rotate:
				return trans.eulerAngles;
			case Kind.RotateLocal:
				return trans.localEulerAngles;
			case Kind.RotateZ:
				return new Vector3(trans.localEulerAngles.z, 0, 0);
			case Kind.Alpha:
				return new Vector3(ReadAlpha(), 0, 0);
			default:
				return Vector3.zero;
		}
	}

	private void Apply(float ratio)
	{
		float e = Ease(ratio);
		Vector3 target = to;
		if (kind == Kind.Rotate || kind == Kind.RotateLocal || kind == Kind.RotateZ)
			target = new Vector3(from.x + Mathf.DeltaAngle(from.x, to.x), from.y + Mathf.DeltaAngle(from.y, to.y), from.z + Mathf.DeltaAngle(from.z, to.z));
		if (toTransform != null)
			target = toTransform.position;
		Vector3 v = from + (target - from) * e;
		switch (kind)
		{
			case Kind.Move:
				trans.position = v;
				break;
			case Kind.MoveX:
				trans.position = new Vector3(v.x, trans.position.y, trans.position.z);
				break;
			case Kind.MoveY:
				trans.position = new Vector3(trans.position.x, v.x, trans.position.z);
				break;
			case Kind.MoveLocal:
				trans.localPosition = v;
				break;
			case Kind.MoveLocalX:
				trans.localPosition = new Vector3(v.x, trans.localPosition.y, trans.localPosition.z);
				break;
			case Kind.MoveLocalY:
				trans.localPosition = new Vector3(trans.localPosition.x, v.x, trans.localPosition.z);
				break;
			case Kind.MovePath:
				Vector3 last = trans.position;
				trans.position = path != null ? path.point(e) : spline.point(e);
				Vector3 moved = trans.position - last;
				if (orientToPath2d && moved.sqrMagnitude > 0)
					trans.eulerAngles = new Vector3(0, 0, Mathf.Atan2(moved.y, moved.x) * Mathf.Rad2Deg);
				break;
			case Kind.Scale:
				trans.localScale = v;
				break;
			case Kind.ScaleX:
				trans.localScale = new Vector3(v.x, trans.localScale.y, trans.localScale.z);
				break;
			case Kind.ScaleY:
				trans.localScale = new Vector3(trans.localScale.x, v.x, trans.localScale.z);
				break;
			case Kind.Rotate:
				trans.eulerAngles = v;
				break;
			case Kind.RotateLocal:
				trans.localEulerAngles = v;
				break;
			case Kind.RotateZ:
				Vector3 angles = trans.localEulerAngles;
				trans.localEulerAngles = new Vector3(angles.x, angles.y, v.x);
				break;
			case Kind.Alpha:
				WriteAlpha(v.x);
				break;
			case Kind.Value:
				if (onUpdateFloat != null)
					onUpdateFloat(v.x);
				break;
		}
	}

	private float ReadAlpha()
	{
		var sprite = trans.GetComponent<SpriteRenderer>();
		if (sprite != null)
			return sprite.color.a;
		var renderer = trans.GetComponent<Renderer>();
		return renderer != null ? renderer.material.color.a : 1;
	}

	private void WriteAlpha(float alpha)
	{
		var sprite = trans.GetComponent<SpriteRenderer>();
		if (sprite != null)
		{
			Color color = sprite.color;
			color.a = alpha;
			sprite.color = color;
			return;
		}
		var renderer = trans.GetComponent<Renderer>();
		if (renderer != null)
		{
			Color color = renderer.material.color;
			color.a = alpha;
			renderer.material.color = color;
		}
	}
}
