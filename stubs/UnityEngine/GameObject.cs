// Stand-in for UnityEngine.GameObject: components, tags, activation with its messages, and the scene queries by name, path and tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the transform as the first component and tells Engine of each added component and each
	/// activation change, and Engine then sends Awake, OnEnable and OnDisable. The static queries
	/// search Engine's live objects.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> Components = new List<Component>();
		internal bool ActiveSelf = true;
		internal bool IsAsset;
		internal bool IsLive;
		internal bool Persistent;
		internal string SceneName;
		string Tag = "Untagged";

		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool it_is_live)
		{
			this.name = name;
			Transform transform_component = new Transform();
			transform_component.OwnerObject = this;
			Components.Add(transform_component);
			if (it_is_live)
			{
				Engine.Register(this);
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return (Transform)Components[0]; }
		}

		public string tag
		{
			get { return Tag; }
			// Any string is accepted as a tag here, while Unity throws when the tag is not defined
			// in its tag manager.
			set { Tag = value; }
		}

		public bool activeSelf
		{
			get { return ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!ActiveSelf || IsAsset || IsDestroyed)
				{
					return false;
				}
				Transform parent = transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public bool CompareTag(string tag)
		{
			return Tag == tag;
		}

		public void SetActive(bool value)
		{
			if (ActiveSelf == value)
			{
				return;
			}
			bool was_active = activeInHierarchy;
			ActiveSelf = value;
			Engine.OnHierarchyActivationChanged(this, was_active);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type component_type)
		{
			foreach (RequireComponent requirement in component_type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(requirement.m_Type0) == null)
				{
					AddComponent(requirement.m_Type0);
				}
			}
			Component component = (Component)Activator.CreateInstance(component_type, true);
			component.OwnerObject = this;
			Components.Add(component);
			Engine.OnComponentAdded(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in Components)
			{
				if (component is T && IsAlive(component))
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in Components)
			{
				if (type.IsInstanceOfType(component) && IsAlive(component))
				{
					return component;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component component in Components)
			{
				if (component is T && IsAlive(component))
				{
					found.Add((T)(object)component);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(transform, includeInactive, found);
			return found.ToArray();
		}

		static void CollectInChildren<T>(Transform current, bool include_inactive, List<T> found)
		{
			if (!include_inactive && !current.gameObject.activeInHierarchy)
			{
				return;
			}
			found.AddRange(current.gameObject.GetComponents<T>());
			for (int i = 0; i < current.childCount; i++)
			{
				CollectInChildren(current.GetChild(i), include_inactive, found);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform current = transform; current != null; current = current.parent)
			{
				if (!current.gameObject.activeInHierarchy)
				{
					continue;
				}
				T found = current.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null);
		}

		/// <summary>
		/// A method name that no script declares is skipped silently here. Unity's SendMessage,
		/// with its default RequireReceiver option, logs an error when no component receives the
		/// message.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (Component component in Components.ToArray())
			{
				Engine.SendMessageTo(component, methodName, value);
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			if (!activeInHierarchy)
			{
				return;
			}
			SendMessage(methodName, parameter);
			for (int i = 0; i < transform.childCount; i++)
			{
				transform.GetChild(i).gameObject.BroadcastMessage(methodName, parameter);
			}
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				Transform found = Engine.FindPath(name, false);
				return found != null ? found.gameObject : null;
			}
			foreach (GameObject game_object in Engine.LiveObjects())
			{
				if (game_object.name == name && game_object.activeInHierarchy)
				{
					return game_object;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] found = FindGameObjectsWithTag(tag);
			return found.Length > 0 ? found[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject game_object in Engine.LiveObjects())
			{
				if (game_object.Tag == tag && game_object.activeInHierarchy)
				{
					found.Add(game_object);
				}
			}
			return found.ToArray();
		}
	}
}
