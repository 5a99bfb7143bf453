// Stand-in for the Unity engine: AnimationCurve, keys evaluated by cubic Hermite interpolation
// from each key's tangents, clamped outside the first and last key.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] private List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys)
		{
			if (keys != null)
				this.keys = keys;
		}

		public AnimationCurve()
		{
		}

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys.Clear();
				if (value != null)
					m_Keys.AddRange(value);
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_Keys.Count; } }

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			var tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		// Adds the key in time order; -1 when a key already sits at that time.
		public int AddKey(Keyframe key)
		{
			var index = 0;
			while (index < m_Keys.Count && m_Keys[index].time < key.time)
				index++;
			if (index < m_Keys.Count && m_Keys[index].time == key.time)
				return -1;
			m_Keys.Insert(index, key);
			return index;
		}

		// Adds a key whose tangents (and its neighbours') are made smooth.
		public int AddKey(float time, float value)
		{
			var index = AddKey(new Keyframe(time, value));
			if (index < 0)
				return index;
			for (var i = Math.Max(0, index - 1); i <= Math.Min(m_Keys.Count - 1, index + 1); i++)
				SmoothTangents(i);
			return index;
		}

		private void SmoothTangents(int index)
		{
			if (m_Keys.Count < 2)
				return;
			var prev = m_Keys[Math.Max(0, index - 1)];
			var next = m_Keys[Math.Min(m_Keys.Count - 1, index + 1)];
			var slope = (next.value - prev.value) / (next.time - prev.time);
			var key = m_Keys[index];
			key.inTangent = slope;
			key.outTangent = slope;
			m_Keys[index] = key;
		}

		public float Evaluate(float time)
		{
			var count = m_Keys.Count;
			if (count == 0)
				return 0f;
			// Outside the first and last key the value is always clamped here. Unity clamps only
			// by default and can instead loop or ping-pong by the curve's preWrapMode and
			// postWrapMode, which this stub does not have.
			if (time <= m_Keys[0].time)
				return m_Keys[0].value;
			if (time >= m_Keys[count - 1].time)
				return m_Keys[count - 1].value;
			var i = 1;
			while (m_Keys[i].time < time)
				i++;
			var k0 = m_Keys[i - 1];
			var k1 = m_Keys[i];
			var dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;
			var s = (time - k0.time) / dt;
			var s2 = s * s;
			var s3 = s2 * s;
			var h00 = 2f * s3 - 3f * s2 + 1f;
			var h10 = s3 - 2f * s2 + s;
			var h01 = -2f * s3 + 3f * s2;
			var h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
