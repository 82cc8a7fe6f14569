// Stand-in for UnityEngine's Animation, AnimationClip and AnimationState: a played clip runs for its length at its state's speed, then stops (or wraps when it loops).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2
	}

	public sealed class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode;
	}

	// Serializable so that Instantiate gives each copy its own states.
	[Serializable]
	public sealed class AnimationState
	{
		internal AnimationClip Clip;
		internal string StateName;
		internal bool Playing;

		public float speed = 1f;
		public float time;

		public string name
		{
			get { return StateName; }
		}

		public float length
		{
			get { return Clip.length; }
		}

		public float normalizedTime
		{
			get { return Clip.length > 0f ? time / Clip.length : 0f; }
			set { time = value * Clip.length; }
		}

		// Moves the state on by its speed; false once it has run past either end of a clip that does not loop.
		internal bool Advance(float delta_time)
		{
			time += delta_time * speed;
			if ((speed >= 0f && time < Clip.length) || (speed < 0f && time > 0f))
			{
				return true;
			}
			if (Clip.wrapMode == WrapMode.Loop && Clip.length > 0f)
			{
				time = ((time % Clip.length) + Clip.length) % Clip.length;
				return true;
			}
			time = 0f;
			return false;
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> States = new List<AnimationState>();
		List<string> Queued = new List<string>();

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState state in States)
				{
					if (state.StateName == name)
					{
						return state;
					}
				}
				AnimationClip clip = new AnimationClip();
				clip.name = name;
				return AddState(clip, name);
			}
		}

		public bool isPlaying
		{
			get { return States.Exists(state => state.Playing); }
		}

		AnimationState AddState(AnimationClip clip, string name)
		{
			AnimationState state = new AnimationState();
			state.Clip = clip;
			state.StateName = name;
			States.Add(state);
			return state;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			foreach (AnimationState state in States)
			{
				if (state.StateName == newName)
				{
					state.Clip = clip;
					return;
				}
			}
			AddState(clip, newName);
		}

		// The default clip is the first one the animation holds.
		public bool Play()
		{
			if (States.Count == 0)
			{
				return false;
			}
			return Play(States[0].StateName, PlayMode.StopSameLayer);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		// All states share one layer, so both modes stop the others; a state that was stopped keeps its time.
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState played = this[animation];
			foreach (AnimationState state in States)
			{
				if (state != played)
				{
					state.Playing = false;
				}
			}
			Queued.Clear();
			played.Playing = true;
			return true;
		}

		public AnimationState PlayQueued(string animation)
		{
			AnimationState state = this[animation];
			if (isPlaying)
			{
				Queued.Add(animation);
			}
			else
			{
				Start(state);
			}
			return state;
		}

		public bool IsPlaying(string name)
		{
			foreach (AnimationState state in States)
			{
				if (state.StateName == name)
				{
					return state.Playing;
				}
			}
			return false;
		}

		void Start(AnimationState state)
		{
			state.time = state.speed < 0f ? state.Clip.length : 0f;
			state.Playing = true;
		}

		public IEnumerator GetEnumerator()
		{
			return States.ToArray().GetEnumerator();
		}

		internal override bool Ticks
		{
			get { return true; }
		}

		internal override void Tick()
		{
			if (!Enabled)
			{
				return;
			}
			foreach (AnimationState state in States.ToArray())
			{
				if (state.Playing && !state.Advance(Time.deltaTime))
				{
					state.Playing = false;
				}
			}
			if (Queued.Count > 0 && !isPlaying)
			{
				string next = Queued[0];
				Queued.RemoveAt(0);
				Start(this[next]);
			}
		}
	}
}
