// Stand-in for UnityEngine's AnimationCurve and Keyframe: a key list evaluated by Hermite interpolation, clamped at both ends.
using System;

namespace UnityEngine
{
	public struct Keyframe
	{
		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			inTangent = 0f;
			outTangent = 0f;
		}

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	public class AnimationCurve
	{
		Keyframe[] m_Keys = new Keyframe[0];

		public AnimationCurve()
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set
			{
				Keyframe[] sorted = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(sorted, (p, q) => p.time.CompareTo(q.time));
				m_Keys = sorted;
			}
		}

		public int length
		{
			get { return m_Keys.Length; }
		}

		public float Evaluate(float time)
		{
			int n = m_Keys.Length;
			if (n == 0)
				return 0f;
			// Before the first key and after the last key, the value is held. Unity's curve does
			// this only under its default ClampForever wrap modes, and this stub has no
			// preWrapMode or postWrapMode to change it.
			if (time <= m_Keys[0].time)
				return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time)
				return m_Keys[n - 1].value;
			int i = 0;
			while (m_Keys[i + 1].time <= time)
				i++;
			Keyframe k0 = m_Keys[i];
			Keyframe k1 = m_Keys[i + 1];
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;
			float dt = k1.time - k0.time;
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
