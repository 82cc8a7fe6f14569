// Stand-in for the Unity engine's player loop (not a Unity type): the live objects, messages by name, the frame loop with coroutines,
// end-of-frame destruction, Instantiate's copies, scene loading through a builder that the host registers, and the host's input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		static readonly List<Component> TickedComponents = new List<Component>();
		static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> PendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<KeyValuePair<string, AsyncOperation>> PendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly Dictionary<string, MethodInfo> MethodCache = new Dictionary<string, MethodInfo>();
		internal static string ActiveScene = "Boot";
		static string BuildingScene;

		// The host's part: the scene builder (scenes are not written), quitting, and the exceptions the scripts threw.
		public static Action<string> SceneBuilder;
		public static bool QuitRequested { get; internal set; }
		public static readonly List<Exception> Exceptions = new List<Exception>();

		// A fresh engine: every object is gone (and reads as destroyed), time, input, resources and scenes start again.
		// As when the player stops, the awake scripts of the live objects get their OnDestroy first.
		public static void Reset()
		{
			foreach (GameObject game_object in Objects.ToArray())
			{
				if (!game_object.IsDestroyed && game_object.transform.parent == null)
				{
					SendDestroy(game_object);
				}
			}
			foreach (GameObject game_object in Objects)
			{
				game_object.IsDestroyed = true;
				game_object.IsLive = false;
				foreach (Component component in game_object.Components)
				{
					component.IsDestroyed = true;
				}
			}
			Objects.Clear();
			Behaviours.Clear();
			TickedComponents.Clear();
			Coroutines.Clear();
			PendingDestroys.Clear();
			PendingLoads.Clear();
			Exceptions.Clear();
			ActiveScene = "Boot";
			BuildingScene = null;
			SceneBuilder = null;
			QuitRequested = false;
			Application.isEditor = false;
			Application.isPlaying = true;
			Time.ResetClock();
			Input.ResetKeys();
			Resources.Clear();
			MovieTexture.PlayingMovies.Clear();
			NavMesh.ClearAreas();
		}

		#region host input
		public static void Type(string typed)
		{
			Input.Typed += typed;
		}

		public static void Press(KeyCode key)
		{
			Input.Held.Add(key);
		}

		public static void Release(KeyCode key)
		{
			Input.Held.Remove(key);
		}
		#endregion

		#region assets
		public static void RegisterResource(string path, Object asset)
		{
			if (asset is GameObject)
			{
				MakeAsset((GameObject)asset);
			}
			Resources.Register(path, asset);
		}

		// Activates these roots as a scene load does: all of them are active before the first Awake runs, in the order given.
		public static void Activate(params GameObject[] roots)
		{
			foreach (GameObject root in roots)
			{
				root.ActiveSelf = true;
			}
			foreach (GameObject root in roots)
			{
				Activate(root);
			}
		}

		// A prefab: taken out of the scene, never awake, only copied by Instantiate.
		public static void MakeAsset(GameObject prefab)
		{
			prefab.IsAsset = true;
			prefab.ActiveSelf = true;
			RemoveLive(prefab);
		}

		static void RemoveLive(GameObject game_object)
		{
			Objects.Remove(game_object);
			game_object.IsLive = false;
			foreach (Component component in game_object.Components)
			{
				TickedComponents.Remove(component);
				if (component is MonoBehaviour)
				{
					Behaviours.Remove((MonoBehaviour)component);
				}
			}
			foreach (Transform child in game_object.transform.Children)
			{
				RemoveLive(child.gameObject);
			}
		}
		#endregion

		#region frame loop
		/// <summary>
		/// Frame itself sends only Start, Update and LateUpdate to scripts, with the host's delta
		/// as the only step. Unity's loop also sends FixedUpdate at its fixed step and OnGUI.
		/// </summary>
		public static void Frame(float delta_time)
		{
			Time.Advance(delta_time);
			Input.BeginFrame();
			LoadPendingScenes();
			RunStarts();
			foreach (Component component in TickedComponents.ToArray())
			{
				if (Object.IsAlive(component) && component.gameObject.activeInHierarchy)
				{
					component.Tick();
				}
			}
			MovieTexture.TickAll();
			foreach (MonoBehaviour behaviour in Behaviours.ToArray())
			{
				if (behaviour.Started && IsRunning(behaviour))
				{
					Call(behaviour, "Update");
				}
			}
			RunCoroutines(false);
			foreach (MonoBehaviour behaviour in Behaviours.ToArray())
			{
				if (behaviour.Started && IsRunning(behaviour))
				{
					Call(behaviour, "LateUpdate");
				}
			}
			RunCoroutines(true);
			RunDestroys();
			Input.EndFrame();
		}

		static bool IsRunning(MonoBehaviour behaviour)
		{
			return !behaviour.IsDestroyed && behaviour.Enabled && behaviour.OwnerObject.activeInHierarchy;
		}

		static void RunStarts()
		{
			bool started_one = true;
			while (started_one)
			{
				started_one = false;
				foreach (MonoBehaviour behaviour in Behaviours.ToArray())
				{
					if (!behaviour.Started && behaviour.Awoken && IsRunning(behaviour))
					{
						behaviour.Started = true;
						started_one = true;
						Call(behaviour, "Start");
					}
				}
			}
		}

		static void RunDestroys()
		{
			bool destroyed_one = true;
			while (destroyed_one)
			{
				destroyed_one = false;
				foreach (KeyValuePair<Object, float> pending in PendingDestroys.ToArray())
				{
					if (pending.Value <= Time.time)
					{
						PendingDestroys.Remove(pending);
						destroyed_one = true;
						if (Object.IsAlive(pending.Key))
						{
							DestroyNow(pending.Key);
						}
					}
				}
			}
		}
		#endregion

		#region objects and messages
		internal static List<GameObject> LiveObjects()
		{
			return Objects;
		}

		internal static void Register(GameObject game_object)
		{
			game_object.SceneName = BuildingScene ?? ActiveScene;
			Objects.Add(game_object);
			game_object.IsLive = true;
		}

		internal static void OnComponentAdded(Component component)
		{
			GameObject game_object = component.gameObject;
			if (!game_object.IsLive)
			{
				return;
			}
			Track(component);
			if (component is MonoBehaviour && game_object.activeInHierarchy)
			{
				Awake((MonoBehaviour)component);
			}
		}

		static void Track(Component component)
		{
			if (component.Ticks)
			{
				TickedComponents.Add(component);
			}
			if (component is MonoBehaviour)
			{
				Behaviours.Add((MonoBehaviour)component);
			}
		}

		static void Awake(MonoBehaviour behaviour)
		{
			if (!behaviour.Awoken)
			{
				behaviour.Awoken = true;
				Call(behaviour, "Awake");
			}
			if (behaviour.Enabled && !behaviour.IsDestroyed && behaviour.OwnerObject.activeInHierarchy)
			{
				Call(behaviour, "OnEnable");
			}
		}

		internal static void OnEnabledChanged(Behaviour behaviour)
		{
			MonoBehaviour script = behaviour as MonoBehaviour;
			if (script != null && script.Awoken && script.OwnerObject.activeInHierarchy && script.OwnerObject.IsLive)
			{
				Call(script, behaviour.Enabled ? "OnEnable" : "OnDisable");
			}
		}

		internal static void OnHierarchyActivationChanged(GameObject game_object, bool was_active)
		{
			bool is_active = game_object.activeInHierarchy;
			if (was_active == is_active || !game_object.IsLive)
			{
				return;
			}
			if (is_active)
			{
				Activate(game_object);
			}
			else
			{
				Deactivate(game_object);
			}
		}

		static void Activate(GameObject game_object)
		{
			if (!game_object.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in game_object.Components.ToArray())
			{
				if (component is MonoBehaviour && !component.IsDestroyed && game_object.activeInHierarchy)
				{
					Awake((MonoBehaviour)component);
				}
			}
			foreach (Transform child in game_object.transform.Children.ToArray())
			{
				Activate(child.gameObject);
			}
		}

		static void Deactivate(GameObject game_object)
		{
			foreach (Component component in game_object.Components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && behaviour.Awoken && behaviour.Enabled && !behaviour.IsDestroyed)
				{
					Call(behaviour, "OnDisable");
				}
				if (behaviour != null)
				{
					StopCoroutines(behaviour, null);
				}
			}
			foreach (Transform child in game_object.transform.Children.ToArray())
			{
				if (child.gameObject.ActiveSelf)
				{
					Deactivate(child.gameObject);
				}
			}
		}

		// A message goes to the most derived class that declares the method, private ones included.
		static MethodInfo FindMethod(System.Type type, string method_name, int argument_count)
		{
			string key = type.FullName + ":" + method_name + ":" + argument_count;
			MethodInfo found;
			if (MethodCache.TryGetValue(key, out found))
			{
				return found;
			}
			for (System.Type current = type; current != null && current != typeof(MonoBehaviour); current = current.BaseType)
			{
				foreach (MethodInfo method in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == method_name && method.GetParameters().Length == argument_count)
					{
						found = method;
						break;
					}
				}
				if (found != null)
				{
					break;
				}
			}
			MethodCache[key] = found;
			return found;
		}

		internal static bool Call(MonoBehaviour behaviour, string method_name, params object[] arguments)
		{
			MethodInfo method = FindMethod(behaviour.GetType(), method_name, arguments.Length);
			if (method == null)
			{
				return false;
			}
			object result = Invoke(method, behaviour, arguments);
			if (result is IEnumerator && (method_name == "Start" || method_name.StartsWith("On")))
			{
				StartCoroutine(behaviour, (IEnumerator)result);
			}
			return true;
		}

		static object Invoke(MethodInfo method, object target, object[] arguments)
		{
			try
			{
				return method.Invoke(target, arguments);
			}
			catch (TargetInvocationException exception)
			{
				ReportException(exception.InnerException);
				return null;
			}
		}

		static void ReportException(Exception exception)
		{
			Exceptions.Add(exception);
			Debug.Report(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
		}

		internal static void SendMessageTo(Component component, string method_name, object value)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour == null || behaviour.IsDestroyed)
			{
				return;
			}
			if (value == null || !Call(behaviour, method_name, value))
			{
				Call(behaviour, method_name);
			}
		}
		#endregion

		#region coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.OwnerObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine();
			coroutine.Owner = owner;
			coroutine.Root = routine;
			coroutine.Stack.Push(routine);
			Coroutines.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine coroutine in Coroutines)
			{
				if (coroutine.Owner == (object)owner && (routine == null || coroutine.Root == routine))
				{
					coroutine.Finished = true;
				}
			}
		}

		static void Advance(Coroutine coroutine)
		{
			while (!coroutine.Finished)
			{
				IEnumerator top = coroutine.Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception exception)
				{
					ReportException(exception);
					coroutine.Finished = true;
					return;
				}
				if (coroutine.Finished)
				{
					return;
				}
				if (!moved)
				{
					coroutine.Stack.Pop();
					if (coroutine.Stack.Count == 0)
					{
						coroutine.Finished = true;
					}
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator)
				{
					coroutine.Stack.Push((IEnumerator)yielded);
					continue;
				}
				coroutine.Waiting = yielded;
				coroutine.ResumeFrame = Time.frameCount + 1;
				if (yielded is WaitForSeconds)
				{
					coroutine.ResumeTime = Time.time + ((WaitForSeconds)yielded).Seconds;
				}
				return;
			}
		}

		static bool IsReady(Coroutine coroutine, bool end_of_frame)
		{
			object waiting = coroutine.Waiting;
			if (waiting is WaitForEndOfFrame)
			{
				return end_of_frame;
			}
			if (end_of_frame)
			{
				return false;
			}
			if (waiting is WaitForSeconds)
			{
				return Time.time >= coroutine.ResumeTime;
			}
			if (waiting is Coroutine)
			{
				return ((Coroutine)waiting).Finished;
			}
			if (waiting is AsyncOperation)
			{
				return ((AsyncOperation)waiting).isDone;
			}
			return Time.frameCount >= coroutine.ResumeFrame;
		}

		static void RunCoroutines(bool end_of_frame)
		{
			foreach (Coroutine coroutine in Coroutines.ToArray())
			{
				if (!coroutine.Finished && (coroutine.Owner.IsDestroyed || !coroutine.Owner.OwnerObject.activeInHierarchy))
				{
					coroutine.Finished = true;
				}
				if (!coroutine.Finished && IsReady(coroutine, end_of_frame))
				{
					Advance(coroutine);
				}
			}
			Coroutines.RemoveAll(coroutine => coroutine.Finished);
		}
		#endregion

		#region destruction
		internal static void ScheduleDestroy(Object target, float delay)
		{
			// Any other kind of object is marked destroyed at once and the delay is ignored.
			// Unity's Destroy waits until after the current Update loop, or for the given seconds,
			// for every kind of object.
			if (!(target is GameObject) && !(target is Component))
			{
				target.IsDestroyed = true;
				return;
			}
			PendingDestroys.Add(new KeyValuePair<Object, float>(target, Time.time + delay));
		}

		internal static void DestroyNow(Object target)
		{
			if (target is GameObject)
			{
				GameObject game_object = (GameObject)target;
				if (game_object.activeInHierarchy)
				{
					Deactivate(game_object);
				}
				SendDestroy(game_object);
				Transform parent = game_object.transform.parent;
				if (parent != null)
				{
					parent.Children.Remove(game_object.transform);
					game_object.transform.ParentTransform = null;
				}
			}
			else if (target is Component)
			{
				Component component = (Component)target;
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && behaviour.Awoken && behaviour.Enabled && behaviour.OwnerObject.activeInHierarchy)
				{
					Call(behaviour, "OnDisable");
				}
				if (behaviour != null && behaviour.Awoken)
				{
					Call(behaviour, "OnDestroy");
				}
				if (behaviour != null)
				{
					StopCoroutines(behaviour, null);
					Behaviours.Remove(behaviour);
				}
				component.OwnerObject.Components.Remove(component);
				TickedComponents.Remove(component);
			}
			target.IsDestroyed = true;
		}

		static void SendDestroy(GameObject game_object)
		{
			foreach (Component component in game_object.Components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && behaviour.Awoken && !behaviour.IsDestroyed)
				{
					Call(behaviour, "OnDestroy");
				}
			}
			foreach (Transform child in game_object.transform.Children.ToArray())
			{
				SendDestroy(child.gameObject);
			}
			foreach (Component component in game_object.Components)
			{
				if (component is MonoBehaviour)
				{
					StopCoroutines((MonoBehaviour)component, null);
					Behaviours.Remove((MonoBehaviour)component);
				}
				TickedComponents.Remove(component);
				component.IsDestroyed = true;
			}
			Objects.Remove(game_object);
			game_object.IsLive = false;
			game_object.IsDestroyed = true;
		}
		#endregion

		#region scenes
		internal static void QueueSceneLoad(string scene_name, AsyncOperation operation)
		{
			PendingLoads.Add(new KeyValuePair<string, AsyncOperation>(scene_name, operation));
		}

		static void LoadPendingScenes()
		{
			foreach (KeyValuePair<string, AsyncOperation> pending in PendingLoads.ToArray())
			{
				PendingLoads.Remove(pending);
				if (pending.Value.Mode == SceneManagement.LoadSceneMode.Single)
				{
					foreach (GameObject game_object in Objects.ToArray())
					{
						if (game_object.transform.parent == null && !game_object.Persistent && !game_object.IsDestroyed)
						{
							DestroyNow(game_object);
						}
					}
					ActiveScene = pending.Key;
				}
				BuildingScene = pending.Key;
				try
				{
					if (SceneBuilder != null)
					{
						SceneBuilder(pending.Key);
					}
				}
				finally
				{
					BuildingScene = null;
				}
				SceneManagement.SceneManager.LoadedScenes.Add(pending.Key);
				pending.Value.isDone = true;
			}
		}

		internal static void UnloadScene(string scene_name)
		{
			foreach (GameObject game_object in Objects.ToArray())
			{
				if (game_object.transform.parent == null && game_object.SceneName == scene_name && !game_object.Persistent && !game_object.IsDestroyed)
				{
					DestroyNow(game_object);
				}
			}
			SceneManagement.SceneManager.LoadedScenes.Remove(scene_name);
		}
		#endregion

		#region queries
		internal static Transform FindPath(string path, bool include_inactive)
		{
			bool absolute = path.StartsWith("/");
			string[] parts = path.Trim('/').Split('/');
			foreach (GameObject game_object in Objects)
			{
				if (game_object.name != parts[0] || (absolute && game_object.transform.parent != null))
				{
					continue;
				}
				Transform found = parts.Length == 1 ? game_object.transform : game_object.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
				if (found != null && (include_inactive || found.gameObject.activeInHierarchy))
				{
					return found;
				}
			}
			return null;
		}
		#endregion

		#region instantiate
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!Object.IsAlive(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			if (original is Component)
			{
				source = ((Component)original).gameObject;
			}
			if (source == null)
			{
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<object, object> copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyObject(source, copies);
			foreach (KeyValuePair<object, object> pair in copies)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), copies);
				}
			}
			copy.name = source.name + "(Clone)";
			copy.transform.position = position ?? source.transform.position;
			copy.transform.rotation = rotation ?? source.transform.rotation;
			copy.transform.localScale = source.transform.localScale;
			RegisterCopy(copy);
			if (copy.activeInHierarchy)
			{
				Activate(copy);
			}
			return original is Component ? (Object)copies[original] : copy;
		}

		static GameObject CopyObject(GameObject source, Dictionary<object, object> copies)
		{
			GameObject copy = new GameObject(source.name, false);
			copies[source] = copy;
			copies[source.transform] = copy.transform;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.isStatic = source.isStatic;
			copy.ActiveSelf = source.ActiveSelf;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component component in source.Components)
			{
				if (component is Transform)
				{
					continue;
				}
				Component component_copy = (Component)Activator.CreateInstance(component.GetType(), true);
				component_copy.OwnerObject = copy;
				copy.Components.Add(component_copy);
				copies[component] = component_copy;
			}
			foreach (Transform child in source.transform.Children)
			{
				GameObject child_copy = CopyObject(child.gameObject, copies);
				child_copy.transform.ParentTransform = copy.transform;
				copy.transform.Children.Add(child_copy.transform);
			}
			return copy;
		}

		static void RegisterCopy(GameObject copy)
		{
			Register(copy);
			foreach (Component component in copy.Components)
			{
				Track(component);
			}
			foreach (Transform child in copy.transform.Children)
			{
				RegisterCopy(child.gameObject);
			}
		}

		// Engine components keep all their state; scripts keep what Unity serializes (public or [SerializeField] fields).
		static void CopyFields(object source, object copy, System.Type type, Dictionary<object, object> copies)
		{
			for (System.Type current = type; current != null && current != typeof(Object); current = current.BaseType)
			{
				if (current == typeof(Component) || current == typeof(MonoBehaviour))
				{
					continue;
				}
				bool it_is_engine_type = current.Assembly == typeof(Engine).Assembly;
				foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!it_is_engine_type && !IsSerialized(field))
					{
						continue;
					}
					object value;
					if (TryCopyValue(field.GetValue(source), it_is_engine_type, copies, out value))
					{
						field.SetValue(copy, value);
					}
				}
			}
		}

		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)))
			{
				return false;
			}
			return field.IsPublic || field.IsDefined(typeof(SerializeField));
		}

		static bool TryCopyValue(object value, bool copy_everything, Dictionary<object, object> copies, out object copy)
		{
			copy = value;
			// A null field stays null in the copy. Unity's serializer instead gives the clone an
			// empty array or list, or a new instance of a [Serializable] class, where a script
			// field was null.
			if (value == null || value is string || value.GetType().IsValueType)
			{
				return true;
			}
			if (value is Object)
			{
				object mapped;
				if (copies.TryGetValue(value, out mapped))
				{
					copy = mapped;
				}
				return true;
			}
			System.Type type = value.GetType();
			// Arrays and generic lists are copied element by element at any depth, so a jagged
			// array or a list of lists reaches a clone's script fields. Unity's serializer does
			// not support nested containers and leaves such fields out.
			if (value is Array)
			{
				Array source_array = (Array)value;
				Array array = Array.CreateInstance(type.GetElementType(), source_array.Length);
				for (int i = 0; i < source_array.Length; i++)
				{
					object element;
					TryCopyValue(source_array.GetValue(i), copy_everything, copies, out element);
					array.SetValue(element, i);
				}
				copy = array;
				return true;
			}
			if (value is AnimationCurve)
			{
				copy = new AnimationCurve(((AnimationCurve)value).keys);
				return true;
			}
			if (value is IList && type.IsGenericType)
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object element in (IList)value)
				{
					object element_copy;
					TryCopyValue(element, copy_everything, copies, out element_copy);
					list.Add(element_copy);
				}
				copy = list;
				return true;
			}
			if (type.IsDefined(typeof(SerializableAttribute)) && !(value is Delegate) && type.GetConstructor(System.Type.EmptyTypes) != null && !(value is IEnumerable))
			{
				copy = Activator.CreateInstance(type);
				CopyFields(value, copy, type, copies);
				return true;
			}
			if (copy_everything && !(value is Delegate) && value is IEnumerable)
			{
				foreach (ConstructorInfo constructor in type.GetConstructors())
				{
					ParameterInfo[] parameters = constructor.GetParameters();
					if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(type))
					{
						copy = constructor.Invoke(new object[] { value });
						return true;
					}
				}
			}
			return copy_everything;
		}
		#endregion
	}
}
