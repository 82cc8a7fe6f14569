// Stand-in for UnityEngine.Object: names, Unity's null rule for destroyed objects, Instantiate, Destroy and the object queries;
// the scripts' finalizers are not run (they would touch the game from the finalizer thread, beside the frame loop).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int NextInstanceId;
		readonly int InstanceId = ++NextInstanceId;
		string ObjectName = "";
		internal bool IsDestroyed;

		public Object()
		{
			GC.SuppressFinalize(this);
		}

		public virtual string name
		{
			get { return ObjectName; }
			set { ObjectName = value; }
		}

		public int GetInstanceID()
		{
			return InstanceId;
		}

		internal static bool IsAlive(Object value)
		{
			return (object)value != null && !value.IsDestroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool x_alive = IsAlive(x);
			bool y_alive = IsAlive(y);
			if (!x_alive || !y_alive)
			{
				return x_alive == y_alive;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return IsAlive(exists);
		}

		public override bool Equals(object other)
		{
			if (other == null)
			{
				return IsDestroyed;
			}
			return other is Object && this == (Object)other;
		}

		public override int GetHashCode()
		{
			return InstanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// Copy of an asset that is not a GameObject (materials and the like).
		internal virtual Object CloneAsset()
		{
			return (Object)MemberwiseClone();
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsAlive(obj))
			{
				Engine.ScheduleDestroy(obj, t);
			}
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsAlive(obj))
			{
				Engine.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject game_object = target as GameObject;
			if (target is Component)
			{
				game_object = ((Component)target).gameObject;
			}
			if (game_object != null)
			{
				game_object.transform.root.gameObject.Persistent = true;
			}
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Clone(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Clone(original, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Engine.Clone(original, position, rotation);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] found = FindObjectsOfType<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject game_object in Engine.LiveObjects())
			{
				if (!game_object.activeInHierarchy)
				{
					continue;
				}
				// When a GameObject is itself a T, as with T = Object, its components are skipped.
				// Unity's FindObjectsOfType<Object>() also returns the components.
				if (game_object is T)
				{
					found.Add(game_object as T);
					continue;
				}
				foreach (Component component in game_object.Components)
				{
					if (component is T && IsAlive(component))
					{
						found.Add(component as T);
					}
				}
			}
			return found.ToArray();
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	public abstract class PropertyAttribute : Attribute
	{
	}

	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;

		public TooltipAttribute(string tooltip)
		{
			this.tooltip = tooltip;
		}
	}

	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}
}

namespace UnityEngine.Serialization
{
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class FormerlySerializedAsAttribute : System.Attribute
	{
		/// <summary>
		/// The old name is dropped here. Unity keeps it and exposes it as the attribute's oldName
		/// property.
		/// </summary>
		public FormerlySerializedAsAttribute(string oldName)
		{
		}
	}
}
