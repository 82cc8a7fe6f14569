// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour: the owner object, component queries, enabling and coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject OwnerObject;

		public GameObject gameObject
		{
			get { return OwnerObject; }
		}

		public Transform transform
		{
			get { return OwnerObject.transform; }
		}

		public string tag
		{
			get { return OwnerObject.tag; }
			set { OwnerObject.tag = value; }
		}

		public override string name
		{
			get { return OwnerObject != null ? OwnerObject.name : base.name; }
			set { OwnerObject.name = value; }
		}

		public bool CompareTag(string tag)
		{
			return OwnerObject.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return OwnerObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return OwnerObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return OwnerObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return OwnerObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return OwnerObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return OwnerObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return OwnerObject.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			OwnerObject.SendMessage(methodName, null);
		}

		public void SendMessage(string methodName, object value)
		{
			OwnerObject.SendMessage(methodName, value);
		}

		public void BroadcastMessage(string methodName)
		{
			OwnerObject.BroadcastMessage(methodName, null);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			OwnerObject.BroadcastMessage(methodName, parameter);
		}

		// Built-in components that advance with time (animations, sounds, agents) override this; the frame loop calls it.
		internal virtual void Tick()
		{
		}

		internal virtual bool Ticks
		{
			get { return false; }
		}
	}

	public class Behaviour : Component
	{
		internal bool Enabled = true;

		public bool enabled
		{
			get { return Enabled; }
			set
			{
				if (Enabled == value)
				{
					return;
				}
				Enabled = value;
				Engine.OnEnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return Enabled && OwnerObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool Awoken;
		internal bool Started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.StopCoroutines(this, routine);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this, null);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Finished = true;
			}
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal IEnumerator Root;
		internal readonly System.Collections.Generic.Stack<IEnumerator> Stack = new System.Collections.Generic.Stack<IEnumerator>();
		internal object Waiting;
		internal float ResumeTime;
		internal int ResumeFrame;
		internal bool Finished;
	}
}
