// Stand-in for the Unity engine: coroutines and their yield instructions (null, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, nested IEnumerator,
// Coroutine, CustomYieldInstruction, AsyncOperation) and Invoke/InvokeRepeating, resumed by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal readonly string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
		internal bool m_Done;
		internal Coroutines.Wait m_Wait;
		internal object m_WaitOn;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner;
			m_Routine = routine;
			m_MethodName = methodName;
			m_Stack.Push(routine);
		}

		internal void Stop()
		{
			m_Done = true;
			m_Owner.m_Coroutines.Remove(this);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntil = -1f;

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_WaitUntil) return true;
				m_WaitUntil = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	// Work that finishes later (scene loads, resource and bundle loads, web requests); a coroutine yields on it.
	public class AsyncOperation : YieldInstruction
	{
		bool m_IsDone;
		float m_Progress;
		Action<AsyncOperation> m_Completed;

		public bool isDone { get { return m_IsDone; } }

		public float progress { get { return m_IsDone ? 1f : m_Progress; } }

		public bool allowSceneActivation { get; set; } = true;

		public int priority { get; set; }

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (m_IsDone) value(this);
				else m_Completed += value;
			}
			remove { m_Completed -= value; }
		}

		internal void SetProgress(float value) { m_Progress = value; }

		internal void Complete()
		{
			if (m_IsDone) return;
			m_IsDone = true;
			Action<AsyncOperation> handler = m_Completed;
			m_Completed = null;
			if (handler == null) return;
			try { handler(this); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}
}

namespace UnityEngine.StandIn
{
	internal static class Coroutines
	{
		internal enum Wait { Frame, Seconds, EndOfFrame, FixedUpdate, Coroutine, Async }

		static readonly List<Coroutine> s_Running = new List<Coroutine>();
		static bool s_InEndOfFrame;
		static bool s_InFixedUpdate;

		internal static void Reset() { s_Running.Clear(); }

		internal static void Start(Coroutine c)
		{
			s_Running.Add(c);
			Step(c);
		}

		// Runs the coroutine up to its next yield; a nested IEnumerator runs inside it. A yield comes back on a
		// later frame even when the nested one ends at once (so StartCoroutine returns before the caller ends).
		static void Step(Coroutine c)
		{
			int nestedHere = 0;
			while (c.m_Stack.Count > 0 && !c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e, c.m_Owner);
					Finish(c);
					return;
				}
				if (c.m_Done) return;
				if (!more)
				{
					c.m_Stack.Pop();
					if (nestedHere > 0)
					{
						SetWait(c, null);
						return;
					}
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					c.m_Stack.Push(nested);
					nestedHere++;
					continue;
				}
				SetWait(c, y);
				return;
			}
			Finish(c);
		}

		static void SetWait(Coroutine c, object y)
		{
			int frame = Time.frameCount;
			c.m_WaitOn = y;
			c.m_ResumeFrame = frame + 1;
			if (y is WaitForSeconds)
			{
				c.m_Wait = Wait.Seconds;
				c.m_ResumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
			}
			else if (y is WaitForEndOfFrame)
			{
				c.m_Wait = Wait.EndOfFrame;
				if (!s_InEndOfFrame) c.m_ResumeFrame = frame;
			}
			else if (y is WaitForFixedUpdate)
			{
				c.m_Wait = Wait.FixedUpdate;
				if (!s_InFixedUpdate) c.m_ResumeFrame = frame;
			}
			else if (y is Coroutine)
			{
				Coroutine other = (Coroutine)y;
				c.m_Wait = Wait.Coroutine;
				if (!other.m_Done) other.m_Waiters.Add(c);
			}
			else if (y is AsyncOperation) c.m_Wait = Wait.Async;
			else c.m_Wait = Wait.Frame;
		}

		static void Finish(Coroutine c)
		{
			if (!c.m_Done) c.Stop();
			s_Running.Remove(c);
			foreach (Coroutine w in c.m_Waiters.ToArray())
				if (!w.m_Done && w.m_Wait == Wait.Coroutine && w.m_WaitOn == c) Step(w);
			c.m_Waiters.Clear();
		}

		static bool Ready(Coroutine c)
		{
			switch (c.m_Wait)
			{
				case Wait.Frame: return Time.frameCount >= c.m_ResumeFrame;
				case Wait.Seconds: return Time.frameCount >= c.m_ResumeFrame && Time.time >= c.m_ResumeTime;
				case Wait.Coroutine: return ((Coroutine)c.m_WaitOn).m_Done;
				case Wait.Async: return Time.frameCount >= c.m_ResumeFrame && ((AsyncOperation)c.m_WaitOn).isDone;
				default: return false;
			}
		}

		static void Run(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Done) s_Running.Remove(c);
				else if (ready(c)) Step(c);
			}
		}

		// After Update: yield null, WaitForSeconds, finished coroutines and async operations.
		internal static void RunFrame() { Run(Ready); }

		internal static void RunFixedUpdate()
		{
			s_InFixedUpdate = true;
			try { Run(c => c.m_Wait == Wait.FixedUpdate && Time.frameCount >= c.m_ResumeFrame); }
			finally { s_InFixedUpdate = false; }
		}

		internal static void RunEndOfFrame()
		{
			s_InEndOfFrame = true;
			try { Run(c => c.m_Wait == Wait.EndOfFrame && Time.frameCount >= c.m_ResumeFrame); }
			finally { s_InEndOfFrame = false; }
		}
	}

	// Invoke and InvokeRepeating: a method called by name after a delay (scaled time).
	internal static class Invokes
	{
		sealed class Entry
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float rate;
			public int frame;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Reset() { s_Entries.Clear(); }

		internal static void Add(MonoBehaviour owner, string method, float time, float rate)
		{
			s_Entries.Add(new Entry { owner = owner, method = method, due = Time.time + Math.Max(0f, time), rate = rate, frame = Time.frameCount });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			s_Entries.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Entries.Exists(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		internal static void Run()
		{
			foreach (Entry e in s_Entries.ToArray())
			{
				if (!s_Entries.Contains(e)) continue;
				if (e.owner.m_Destroyed)
				{
					s_Entries.Remove(e);
					continue;
				}
				if (Time.frameCount <= e.frame || Time.time < e.due) continue;
				if (e.rate > 0f) e.due += e.rate;
				else s_Entries.Remove(e);
				Messages.Call(e.owner, e.method);
			}
		}
	}
}
