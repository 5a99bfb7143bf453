// Stand-in for the Unity engine: the frame loop and the clock, public so that the start program
// (stubs/Player) and the tests drive frames: Start, FixedUpdate, Update, Invoke, coroutines,
// LateUpdate, end of frame, pending Destroy, scene loads and finished async work, as the engine's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	public static class Engine
	{
		static bool s_FirstFrameDone;
		static bool s_QuitSent;

		public static bool QuitRequested { get; internal set; }

		// Resets the world (objects, scenes, clock, coroutines, invokes) and sets the Application folders.
		public static void Init(string dataPath, string persistentDataPath)
		{
			World.Reset();
			Coroutines.Reset();
			Invokes.Reset();
			Time.Reset();
			SceneManager.Reset();
			Pending.Reset();
			QuitRequested = false;
			s_FirstFrameDone = false;
			s_QuitSent = false;
			Application.SetFolders(dataPath, persistentDataPath);
			PlayerPrefs.Reload();
			Resources.Reset();
			AssetBundle.Reset();
		}

		public static void Frame(float deltaTime = 1f / 60f)
		{
			Application.MarkMainThread();
			SceneManager.ProcessLoads();
			Time.BeginFrame(deltaTime);
			Pending.Poll();

			if (!s_FirstFrameDone)
			{
				s_FirstFrameDone = true;
				foreach (MonoBehaviour mb in World.Behaviours())
					if (mb.isActiveAndEnabled)
					{
						Messages.Call(mb, "OnApplicationFocus", true);
						Messages.Call(mb, "OnApplicationPause", false);
					}
			}

			while (Time.BeginFixedStep())
			{
				try
				{
					StartPass();
					Pass("FixedUpdate");
					Coroutines.RunFixedUpdate();
				}
				finally { Time.EndFixedStep(); }
			}

			StartPass();
			Pass("Update");
			Invokes.Run();
			Coroutines.RunFrame();
			StartPass();
			Pass("LateUpdate");
			World.FlushDestroy();
			Coroutines.RunEndOfFrame();
			World.FlushDestroy();

			SendQuit();
		}

		// OnApplicationQuit once Application.Quit was called; PlayerPrefs are written then.
		static void SendQuit()
		{
			if (!QuitRequested || s_QuitSent) return;
			s_QuitSent = true;
			foreach (MonoBehaviour mb in World.Behaviours()) Messages.Call(mb, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		public static int RunFrames(int count, float deltaTime = 1f / 60f)
		{
			int run = 0;
			while (run < count && !QuitRequested)
			{
				Frame(deltaTime);
				run++;
			}
			SendQuit();
			return run;
		}

		public static bool RunUntil(Func<bool> done, int maxFrames, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				if (QuitRequested)
				{
					SendQuit();
					return false;
				}
				Frame(deltaTime);
			}
			return done();
		}

		// Start, once, before the first Update of an enabled script; a Start that is a coroutine is started.
		static void StartPass()
		{
			foreach (MonoBehaviour mb in World.Behaviours())
			{
				if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
				mb.m_Started = true;
				IEnumerator routine = Messages.Call(mb, "Start") as IEnumerator;
				if (routine != null && !mb.m_Destroyed) mb.StartCoroutine(routine);
			}
		}

		static void Pass(string message)
		{
			foreach (MonoBehaviour mb in World.Behaviours())
				if (mb.m_Started && mb.isActiveAndEnabled) Messages.Call(mb, message);
		}
	}

	// Work finished off the main thread (web requests, loads) handed back on the frame loop.
	internal static class Pending
	{
		static readonly List<Func<bool>> s_Polls = new List<Func<bool>>();

		internal static void Reset() { s_Polls.Clear(); }

		// poll returns true when it is finished; it is called once a frame until then.
		internal static void Add(Func<bool> poll) { s_Polls.Add(poll); }

		internal static void Poll()
		{
			foreach (Func<bool> p in s_Polls.ToArray())
			{
				bool finished;
				try { finished = p(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					finished = true;
				}
				if (finished) s_Polls.Remove(p);
			}
		}
	}
}
