// Stand-in for the Unity engine: Animator. No controller asset and no playback engine here: the
// animator keeps the parameters the game sets, the state it was last told to play on each layer
// (with a normalized time that runs on from Play, one second a loop, the
// length of a state that has no clip) and a cross-fade in progress, and reports them back.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	public class AnimatorControllerParameter
	{
		public string name = "";
		public AnimatorControllerParameterType type;
		public float defaultFloat;
		public int defaultInt;
		public bool defaultBool;

		public int nameHash { get { return Animator.StringToHash(name); } }
	}

	public struct AnimatorStateInfo
	{
		internal int m_Name;
		internal int m_FullPath;
		internal float m_NormalizedTime;
		internal float m_Length;

		public bool IsName(string name)
		{
			var hash = Animator.StringToHash(name);
			return hash == m_Name || hash == m_FullPath;
		}

		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
	}

	public struct AnimatorClipInfo
	{
		internal AnimationClip m_Clip;

		public AnimationClip clip { get { return m_Clip; } }
	}

	public class Animator : Behaviour
	{
		private const float StateLength = 1f;

		private class LayerState
		{
			public string name = "";
			public int nameHash;
			public float startTime;
			public float startNormalized;
			public float transitionEnd = float.NegativeInfinity;
			public float weight;
		}

		private RuntimeAnimatorController m_Controller;
		private bool m_LogWarnings = true;
		private Dictionary<int, AnimatorControllerParameter> m_Parameters = new Dictionary<int, AnimatorControllerParameter>();
		private List<int> m_ParameterOrder = new List<int>();
		private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		private Dictionary<int, int> m_Ints = new Dictionary<int, int>();
		private Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		private Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
		private List<string> m_LayerNames = new List<string> { "Base Layer" };

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		public bool logWarnings
		{
			get { return m_LogWarnings; }
			set { m_LogWarnings = value; }
		}

		// Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.
		public static int StringToHash(string name)
		{
			var crc = 0xFFFFFFFFu;
			foreach (var b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (var k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return unchecked((int)~crc);
		}

		// ---- parameters ----

		// The parameters this animator has: those the game has set, with their kind.
		public AnimatorControllerParameter[] parameters
		{
			get
			{
				var result = new AnimatorControllerParameter[m_ParameterOrder.Count];
				for (var i = 0; i < result.Length; i++)
					result[i] = m_Parameters[m_ParameterOrder[i]];
				return result;
			}
		}

		private void Declare(int id, string name, AnimatorControllerParameterType type)
		{
			if (m_Parameters.ContainsKey(id))
				return;
			m_Parameters[id] = new AnimatorControllerParameter { name = name ?? id.ToString(), type = type };
			m_ParameterOrder.Add(id);
		}

		/// <summary>
		/// Unlike Unity, which warns (while logWarnings is on) and sets nothing for a parameter the
		/// controller lacks, any name or id is accepted here and declared with the kind of its
		/// first setter. A parameter never set reads as 0 or false, with no warning.
		/// </summary>
		public void SetFloat(string name, float value) { Declare(StringToHash(name), name, AnimatorControllerParameterType.Float); m_Floats[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { Declare(id, null, AnimatorControllerParameterType.Float); m_Floats[id] = value; }
		public void SetInteger(string name, int value) { Declare(StringToHash(name), name, AnimatorControllerParameterType.Int); m_Ints[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { Declare(id, null, AnimatorControllerParameterType.Int); m_Ints[id] = value; }
		public void SetBool(string name, bool value) { Declare(StringToHash(name), name, AnimatorControllerParameterType.Bool); m_Bools[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { Declare(id, null, AnimatorControllerParameterType.Bool); m_Bools[id] = value; }

		// A trigger stays set until a transition uses it or it is reset; no transitions run here.
		public void SetTrigger(string name) { Declare(StringToHash(name), name, AnimatorControllerParameterType.Trigger); m_Bools[StringToHash(name)] = true; }
		public void SetTrigger(int id) { Declare(id, null, AnimatorControllerParameterType.Trigger); m_Bools[id] = true; }
		public void ResetTrigger(string name) { Declare(StringToHash(name), name, AnimatorControllerParameterType.Trigger); m_Bools[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { Declare(id, null, AnimatorControllerParameterType.Trigger); m_Bools[id] = false; }

		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

		// ---- states ----

		private LayerState Layer(int layer)
		{
			if (layer < 0)
				layer = 0;
			LayerState state;
			if (!m_Layers.TryGetValue(layer, out state))
			{
				state = new LayerState { weight = layer == 0 ? 1f : 0f };
				m_Layers[layer] = state;
			}
			return state;
		}

		/// <summary>
		/// Any state name is taken here. Unity logs a warning and leaves the layer as it is when
		/// the controller has no state by that name.
		/// </summary>
		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			Enter(Layer(layer), stateName, StringToHash(stateName), normalizedTime, 0f);
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			Enter(Layer(layer), null, stateNameHash, normalizedTime, 0f);
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration) { CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity); }
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { CrossFade(stateName, normalizedTransitionDuration, layer, float.NegativeInfinity); }

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTime)
		{
			Enter(Layer(layer), stateName, StringToHash(stateName), normalizedTime, normalizedTransitionDuration * StateLength);
		}

		// Entering a state; a negative-infinity time means "from the start, or go on if it is the state playing".
		private void Enter(LayerState state, string name, int hash, float normalizedTime, float fade)
		{
			var now = Time.time;
			if (float.IsNegativeInfinity(normalizedTime))
			{
				if (state.nameHash == hash)
					return;
				normalizedTime = 0f;
			}
			state.name = name ?? state.name;
			state.nameHash = hash;
			state.startTime = now;
			state.startNormalized = normalizedTime;
			state.transitionEnd = fade > 0f ? now + fade : float.NegativeInfinity;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var state = Layer(layerIndex);
			// Normalized time grows by one per second of game time, and length is always one
			// second, since no clip is known. In Unity both follow the state's clip, so a 2-second
			// clip reads 0.5 after one second, not 1.
			var normalized = state.startNormalized + (Time.time - state.startTime) / StateLength;
			return new AnimatorStateInfo
			{
				m_Name = state.nameHash,
				m_FullPath = StringToHash(LayerName(layerIndex) + "." + state.name),
				m_NormalizedTime = normalized,
				m_Length = StateLength
			};
		}

		// No state has a clip here: none is playing.
		// The behaviours attached to the controller's states: no controller asset is loaded here, so none.
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			return new T[0];
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return new AnimatorClipInfo[0];
		}

		public bool IsInTransition(int layerIndex)
		{
			return Time.time < Layer(layerIndex).transitionEnd;
		}

		// ---- layers ----

		private string LayerName(int layerIndex)
		{
			return layerIndex > 0 && layerIndex < m_LayerNames.Count ? m_LayerNames[layerIndex] : m_LayerNames[0];
		}

		// Layers are known by name: a name asked for gets the next index and keeps it.
		public int GetLayerIndex(string layerName)
		{
			// Unity returns -1 for a layer name its controller lacks. Here an unknown name is
			// appended and gets the next index, so a misspelt name still yields a valid-looking
			// index.
			var index = m_LayerNames.IndexOf(layerName);
			if (index < 0)
			{
				m_LayerNames.Add(layerName);
				index = m_LayerNames.Count - 1;
			}
			return index;
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			Layer(layerIndex).weight = layerIndex == 0 ? 1f : weight;
		}
	}

	public class Motion : Object
	{
	}

	public sealed class AnimationClip : Motion
	{
		private float m_Length;

		public float length
		{
			get { return m_Length; }
			internal set { m_Length = value; }
		}
	}

	public sealed class AnimationEvent
	{
		public string functionName = "";
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		public float time;
	}

	public class RuntimeAnimatorController : Object
	{
		internal AnimationClip[] m_Clips = new AnimationClip[0];

		public AnimationClip[] animationClips
		{
			get { return (AnimationClip[])m_Clips.Clone(); }
		}
	}

	// A controller whose clips are swapped for others.
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		private RuntimeAnimatorController m_Controller;
		private Dictionary<AnimationClip, AnimationClip> m_Overrides = new Dictionary<AnimationClip, AnimationClip>();

		public AnimatorOverrideController()
		{
		}

		public AnimatorOverrideController(RuntimeAnimatorController controller)
		{
			runtimeAnimatorController = controller;
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set
			{
				m_Controller = value;
				m_Overrides.Clear();
				Refresh();
			}
		}

		public AnimationClip this[AnimationClip clip]
		{
			get
			{
				AnimationClip replacement;
				return clip != null && m_Overrides.TryGetValue(clip, out replacement) ? replacement : null;
			}
			set
			{
				if (clip == null)
					return;
				if (value == null)
					m_Overrides.Remove(clip);
				else
					m_Overrides[clip] = value;
				Refresh();
			}
		}

		public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
		{
			foreach (var pair in overrides)
			{
				if (pair.Key == null)
					continue;
				if (pair.Value == null)
					m_Overrides.Remove(pair.Key);
				else
					m_Overrides[pair.Key] = pair.Value;
			}
			Refresh();
		}

		private void Refresh()
		{
			var source = m_Controller != null ? m_Controller.m_Clips : new AnimationClip[0];
			m_Clips = new AnimationClip[source.Length];
			for (var i = 0; i < source.Length; i++)
			{
				AnimationClip replacement;
				m_Clips[i] = source[i] != null && m_Overrides.TryGetValue(source[i], out replacement) ? replacement : source[i];
			}
		}
	}

	// Scripts on animator states: the engine calls these as states are entered, updated and left.
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
		{
		}
	}
}
