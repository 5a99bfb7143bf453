// Stand-in for the Unity engine: MonoBehaviour, the game's scripts (coroutines, Invoke/InvokeRepeating, print);
// its messages (Awake, Start, Update...) are called by the frame loop in Engine.cs.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_EnableCalled;
		internal bool m_Started;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public static void print(object message) { Debug.Log(message); }

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			object result = value != null ? Messages.Call(this, methodName, value) : Messages.Call(this, methodName);
			IEnumerator routine = result as IEnumerator;
			if (routine == null)
			{
				if (!Messages.Has(this, methodName)) Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine(routine, methodName);
		}

		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null) throw new System.NullReferenceException("routine is null");
			if (m_Destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, methodName);
			m_Coroutines.Add(c);
			Coroutines.Start(c);
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_Owner == this) routine.Stop();
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
				if (c.m_Routine == routine) c.Stop();
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
				if (c.m_MethodName == methodName) c.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
		}

		// ---- Invoke ----

		public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate) { Invokes.Add(this, methodName, time, repeatRate); }

		public void CancelInvoke() { Invokes.Cancel(this, null); }

		public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }

		public bool IsInvoking() { return Invokes.IsInvoking(this, null); }

		public bool IsInvoking(string methodName) { return Invokes.IsInvoking(this, methodName); }
	}
}
