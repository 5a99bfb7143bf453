// Stand-in for the Unity engine: UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode).
// No scene file is here, so a scene loads empty; a Single load destroys every object not kept by
// DontDestroyOnLoad. Loads happen at the start of the next frame, as the engine does. Build indexes are
// given to scene names in the order the game first names them (the first scene has index 0). A start builds a
// loading scene's objects in SceneObjects.Build (UnityEngine.StandIn), called before activeSceneChanged and
// sceneLoaded are raised, as the engine has a scene's objects awake before both.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		readonly SceneData m_Data;

		internal Scene(SceneData data) { m_Data = data; }

		internal SceneData data { get { return m_Data; } }

		public int handle { get { return m_Data != null ? m_Data.handle : 0; } }

		public string name { get { return m_Data != null ? m_Data.name : null; } }

		public int buildIndex { get { return m_Data != null ? m_Data.buildIndex : -1; } }

		public bool isLoaded { get { return m_Data != null && m_Data.isLoaded; } }

		public bool IsValid() { return m_Data != null; }

		public GameObject[] GetRootGameObjects() { return m_Data != null ? m_Data.roots.ToArray() : new GameObject[0]; }

		public static bool operator ==(Scene lhs, Scene rhs) { return lhs.handle == rhs.handle; }

		public static bool operator !=(Scene lhs, Scene rhs) { return lhs.handle != rhs.handle; }

		public override bool Equals(object other) { return other is Scene && this == (Scene)other; }

		public override int GetHashCode() { return handle; }
	}

	public class SceneManager
	{
		sealed class Load
		{
			public string name;
			public LoadSceneMode mode;
			public AsyncOperation op;
			public SceneData unload;
		}

		static readonly List<string> s_BuildNames = new List<string>();
		static readonly List<Load> s_Loads = new List<Load>();

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static event UnityAction<Scene> sceneUnloaded;

		public static event UnityAction<Scene, Scene> activeSceneChanged;

		internal static void Reset()
		{
			s_Loads.Clear();
			s_BuildNames.Clear();
			s_BuildNames.Add(World.ActiveScene.name);
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
			SceneObjects.Build = null;
		}

		public static int sceneCount { get { return World.Scenes.Count; } }

		public static Scene GetActiveScene() { return new Scene(World.ActiveScene); }

		public static Scene GetSceneAt(int index) { return new Scene(World.Scenes[index]); }

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneData s in World.Scenes)
				if (s.name == name) return new Scene(s);
			return new Scene(null);
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (scene.data == null || !scene.data.isLoaded) return false;
			Scene old = GetActiveScene();
			World.ActiveScene = scene.data;
			if (old != scene) RaiseActiveSceneChanged(old, scene);
			return true;
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode, null); }

		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Queue(NameOf(sceneBuildIndex), mode, null); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			return Queue(sceneName, mode, op) ? op : null;
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByName(NameOf(sceneBuildIndex))); }

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (scene.data == null || !scene.data.isLoaded || World.Scenes.Count < 2) return null;
			AsyncOperation op = new AsyncOperation();
			s_Loads.Add(new Load { unload = scene.data, op = op });
			return op;
		}

		static string NameOf(int buildIndex)
		{
			return buildIndex >= 0 && buildIndex < s_BuildNames.Count ? s_BuildNames[buildIndex] : null;
		}

		static bool Queue(string name, LoadSceneMode mode, AsyncOperation op)
		{
			if (name == null)
			{
				Debug.LogError("Scene couldn't be loaded because it has not been added to the build settings.");
				return false;
			}
			if (!s_BuildNames.Contains(name)) s_BuildNames.Add(name);
			s_Loads.Add(new Load { name = name, mode = mode, op = op });
			return true;
		}

		// At the start of a frame: the loads asked for before it (an async load waits for allowSceneActivation).
		internal static void ProcessLoads()
		{
			foreach (Load load in s_Loads.ToArray())
			{
				if (load.op != null && !load.op.allowSceneActivation)
				{
					load.op.SetProgress(0.9f);
					continue;
				}
				s_Loads.Remove(load);
				if (load.unload != null) Unload(load.unload);
				else LoadNow(load.name, load.mode);
				if (load.op != null) load.op.Complete();
			}
		}

		static void Unload(SceneData scene)
		{
			World.DestroyScene(scene);
			scene.isLoaded = false;
			World.Scenes.Remove(scene);
			Raise(sceneUnloaded, h => h(new Scene(scene)));
			if (World.ActiveScene == scene)
			{
				World.ActiveScene = World.Scenes[0];
				RaiseActiveSceneChanged(new Scene(scene), GetActiveScene());
			}
		}

		static void LoadNow(string name, LoadSceneMode mode)
		{
			SceneData scene = new SceneData { name = name, path = name, buildIndex = s_BuildNames.IndexOf(name), isLoaded = true };
			if (mode == LoadSceneMode.Additive)
			{
				World.Scenes.Add(scene);
				BuildObjects(scene);
				Raise(sceneLoaded, h => h(new Scene(scene), mode));
				return;
			}
			Scene old = GetActiveScene();
			foreach (SceneData s in World.Scenes.ToArray())
			{
				World.DestroyScene(s);
				s.isLoaded = false;
				World.Scenes.Remove(s);
				Raise(sceneUnloaded, h => h(new Scene(s)));
			}
			World.Scenes.Add(scene);
			World.ActiveScene = scene;
			BuildObjects(scene);
			RaiseActiveSceneChanged(old, new Scene(scene));
			Raise(sceneLoaded, h => h(new Scene(scene), mode));
		}

		// The scene's objects, made in that scene (an additive load's scene is not the active one).
		static void BuildObjects(SceneData scene)
		{
			SceneData active = World.ActiveScene;
			World.ActiveScene = scene;
			try { Raise(SceneObjects.Build, h => h(new Scene(scene))); }
			finally { World.ActiveScene = active; }
		}

		// Each handler is called on its own; an exception is logged and the others still run.
		static void Raise<T>(T handlers, System.Action<T> call) where T : System.Delegate
		{
			if (handlers == null) return;
			foreach (System.Delegate d in handlers.GetInvocationList())
			{
				try { call((T)d); }
				catch (System.Exception e) { Debug.LogException(e); }
			}
		}

		static void RaiseActiveSceneChanged(Scene old, Scene current)
		{
			Raise(activeSceneChanged, h => h(old, current));
		}
	}
}

namespace UnityEngine.StandIn
{
	// The stand-in's hook into a scene load: no scene file is here, so a start (or a test) builds the objects of a
	// loading scene in Build, which is called once the scene is loaded and before activeSceneChanged and sceneLoaded
	// are raised. Cleared with the world (Engine.Init).
	public static class SceneObjects
	{
		public static System.Action<SceneManagement.Scene> Build;
	}
}
