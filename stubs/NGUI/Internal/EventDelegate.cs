// Stand-in for NGUI: EventDelegate, the callback lists of buttons, toggles, inputs, popup lists,
// progress bars and tweens (Add, Set, Remove, Execute, one-shot entries).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	// A callback on a script is kept as the script and the method name too, so that a copy made
	// by Instantiate calls the copied script, as the serializer does; a lambda is kept only as it is.
	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[NonSerialized] Callback mCachedCallback;

	public bool oneShot = false;

	public EventDelegate() { }

	public EventDelegate(Callback call) { Set(call); }

	void Set(Callback call)
	{
		mCachedCallback = call;
		MonoBehaviour mb = call != null ? call.Target as MonoBehaviour : null;
		if (mb != null)
		{
			mTarget = mb;
			mMethodName = call.Method.Name;
		}
		else
		{
			mTarget = null;
			mMethodName = null;
		}
	}

	Callback Resolve()
	{
		if (mCachedCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			MethodInfo mi = null;
			for (Type t = mTarget.GetType(); t != null && mi == null; t = t.BaseType)
				mi = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (mi != null) mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, mi);
		}
		return mCachedCallback;
	}

	/// <summary>
	/// Calls the callback; false when there is nothing to call or its script is gone.
	/// </summary>
	public bool Execute()
	{
		if (mTarget == null && !ReferenceEquals(mTarget, null)) return false;
		Callback call = Resolve();
		if (call == null) return false;
		call();
		return true;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return false;
		if (obj is Callback)
		{
			Callback call = (Callback)obj;
			if (call.Equals(Resolve())) return true;
			MonoBehaviour mb = call.Target as MonoBehaviour;
			return mb != null && mTarget == mb && mMethodName == call.Method.Name;
		}
		EventDelegate del = obj as EventDelegate;
		if (del == null) return false;
		if (ReferenceEquals(del, this)) return true;
		if (mTarget != null || del.mTarget != null)
			return mTarget == del.mTarget && mMethodName == del.mMethodName;
		return Equals(mCachedCallback, del.mCachedCallback);
	}

	public override int GetHashCode() { return mMethodName != null ? mMethodName.GetHashCode() : 0; }

	/// <summary>
	/// Runs the delegates of the list in order; a one-shot delegate is taken out after it ran.
	/// A callback may change the list: one it took out does not run, one it added runs next time.
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		EventDelegate[] snapshot = list.ToArray();
		for (int i = 0; i < snapshot.Length; ++i)
		{
			EventDelegate del = snapshot[i];
			if (del == null || IndexOf(list, del) < 0) continue;
			del.Execute();
			if (del.oneShot)
			{
				int at = IndexOf(list, del);
				if (at >= 0) list.RemoveAt(at);
			}
		}
	}

	static int IndexOf(List<EventDelegate> list, EventDelegate del)
	{
		for (int i = 0; i < list.Count; ++i)
			if (ReferenceEquals(list[i], del)) return i;
		return -1;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	/// <summary>
	/// Adds the callback unless the list holds it already (then that entry is returned).
	/// </summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(callback)) return d;
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(ev)) return;
		// The list keeps its own copy, so the one-shot flag of the given delegate stays as it was.
		EventDelegate copy = new EventDelegate();
		copy.mTarget = ev.mTarget;
		copy.mMethodName = ev.mMethodName;
		copy.mCachedCallback = ev.mCachedCallback;
		copy.oneShot = oneShot;
		list.Add(copy);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
