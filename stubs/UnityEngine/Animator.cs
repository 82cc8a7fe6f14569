// Stand-in for UnityEngine's Animator and AnimatorStateInfo: parameters and states kept as set, and the host's animation events (AddEvent) sent to its object after a trigger or state, or repeatedly while a bool or int holds.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		readonly string StateName;

		internal AnimatorStateInfo(string state_name)
		{
			StateName = state_name;
		}

		public bool IsName(string name)
		{
			return StateName == name;
		}
	}

	public class Animator : Behaviour
	{
		enum ParameterKind
		{
			Float,
			Int,
			Bool,
			Trigger
		}

		struct Parameter
		{
			public string Name;
			public ParameterKind Kind;
			public float Value;
		}

		struct RegisteredEvent
		{
			public string Key;
			public string Method;
			public float Delay;
			public object Argument;
			public float Timer;
		}

		struct PendingEvent
		{
			public string Method;
			public object Argument;
			public float TimeLeft;
		}

		// Lists of structs, so that Instantiate gives each copy its own parameters and events; Play sets the base layer's state.
		List<Parameter> Parameters = new List<Parameter>();
		string BaseLayerState = "";
		List<RegisteredEvent> Events = new List<RegisteredEvent>();
		List<PendingEvent> Pending = new List<PendingEvent>();

		public float speed { get; set; } = 1f;

		#region parameters
		int IndexOf(string name)
		{
			return Parameters.FindIndex(parameter => parameter.Name == name);
		}

		float Get(string name)
		{
			int index = IndexOf(name);
			// An unknown name reads 0 without a warning, where Unity logs that the parameter does
			// not exist.
			return index < 0 ? 0f : Parameters[index].Value;
		}

		void Set(string name, ParameterKind kind, float value)
		{
			int index = IndexOf(name);
			// A name set for the first time is created silently; Unity's Animator only has its
			// controller's parameters and warns about any other.
			Parameter parameter = index < 0 ? new Parameter { Name = name } : Parameters[index];
			bool it_starts_holding = parameter.Value == 0f && value != 0f;
			parameter.Kind = kind;
			parameter.Value = value;
			if (index < 0)
			{
				Parameters.Add(parameter);
			}
			else
			{
				Parameters[index] = parameter;
			}
			if (it_starts_holding)
			{
				for (int i = 0; i < Events.Count; i++)
				{
					if (Events[i].Key == name)
					{
						RegisteredEvent registered = Events[i];
						registered.Timer = 0f;
						Events[i] = registered;
					}
				}
			}
		}

		bool IsHeld(string name)
		{
			int index = IndexOf(name);
			return index >= 0 && (Parameters[index].Kind == ParameterKind.Bool || Parameters[index].Kind == ParameterKind.Int) && Parameters[index].Value != 0f;
		}

		public bool GetBool(string name)
		{
			return Get(name) != 0f;
		}

		public float GetFloat(string name)
		{
			return Get(name);
		}

		public int GetInteger(string name)
		{
			return (int)Get(name);
		}

		public void SetBool(string name, bool value)
		{
			Set(name, ParameterKind.Bool, value ? 1f : 0f);
		}

		public void SetFloat(string name, float value)
		{
			Set(name, ParameterKind.Float, value);
		}

		public void SetInteger(string name, int value)
		{
			Set(name, ParameterKind.Int, value);
		}

		public void SetTrigger(string name)
		{
			// The trigger is never cleared: it reads 1 from then on, whereas Unity resets a
			// trigger once a transition uses it.
			Set(name, ParameterKind.Trigger, 1f);
			Schedule(name);
		}
		#endregion

		#region states
		public void Play(string stateName)
		{
			// The state is taken at once, with no transition, and the name is not checked against
			// any controller.
			BaseLayerState = stateName;
			Schedule(stateName);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(layerIndex == 0 ? BaseLayerState : "");
		}
		#endregion

		#region events
		// Stand-in only: an animation event. After a trigger or a state it is sent once, delay seconds later; for a bool or int
		// parameter it is sent every delay seconds while the parameter is true / non-zero. The time runs with the animator's speed.
		public void AddEvent(string parameter_or_state, string method_name, float delay, object argument = null)
		{
			Events.Add(new RegisteredEvent { Key = parameter_or_state, Method = method_name, Delay = delay, Argument = argument });
		}

		void Schedule(string key)
		{
			foreach (RegisteredEvent registered in Events)
			{
				if (registered.Key == key)
				{
					Pending.Add(new PendingEvent { Method = registered.Method, Argument = registered.Argument, TimeLeft = registered.Delay });
				}
			}
		}

		void Fire(string method, object argument)
		{
			if (!IsDestroyed)
			{
				gameObject.SendMessage(method, argument);
			}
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
			float step = Time.deltaTime * speed;
			PendingEvent[] waiting = Pending.ToArray();
			Pending.Clear();
			List<PendingEvent> due = new List<PendingEvent>();
			foreach (PendingEvent pending in waiting)
			{
				PendingEvent next = pending;
				next.TimeLeft -= step;
				(next.TimeLeft <= 0f ? due : Pending).Add(next);
			}
			foreach (PendingEvent pending in due)
			{
				Fire(pending.Method, pending.Argument);
			}
			for (int i = 0; i < Events.Count; i++)
			{
				RegisteredEvent registered = Events[i];
				if (!IsHeld(registered.Key))
				{
					registered.Timer = 0f;
					Events[i] = registered;
					continue;
				}
				if (registered.Delay <= 0f)
				{
					Fire(registered.Method, registered.Argument);
					continue;
				}
				registered.Timer += step;
				Events[i] = registered;
				while (i < Events.Count && Events[i].Timer >= Events[i].Delay && IsHeld(Events[i].Key))
				{
					registered = Events[i];
					registered.Timer -= registered.Delay;
					Events[i] = registered;
					Fire(registered.Method, registered.Argument);
				}
			}
		}
		#endregion
	}
}
