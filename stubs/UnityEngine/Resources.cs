// Stand-in for UnityEngine.Resources and TextAsset: text assets are the files of src/Resources copied next to the program;
// any other asset is what the host registered under its path, else (when an asset type is asked for) a blank placeholder of that
// type; a missing prefab (a component type) is null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string Text;

		public TextAsset(string text)
		{
			Text = text;
		}

		public string text
		{
			get { return Text; }
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		internal static void Register(string path, Object asset)
		{
			Assets[path] = asset;
		}

		internal static void Clear()
		{
			Assets.Clear();
		}

		public static Object Load(string path)
		{
			Object asset;
			if (Assets.TryGetValue(path, out asset))
			{
				return asset;
			}
			return LoadText(path);
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = Load(path);
			if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
			{
				return asset;
			}
			if (asset is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				return ((GameObject)asset).GetComponent(systemTypeInstance);
			}
			if (systemTypeInstance == typeof(TextAsset) || typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				return null;
			}
			// Unity returns null for a path with no asset of the asked type. Here a blank instance
			// is made and stored under the path instead, replacing anything registered there, so
			// later loads of that path return it whatever type they ask for.
			asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
			asset.name = Path.GetFileName(path);
			if (asset is GameObject)
			{
				Engine.MakeAsset((GameObject)asset);
			}
			Assets[path] = asset;
			return asset;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> found = new List<T>();
			string folder = Path.Combine(Folder, path.Trim('/'));
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder))
				{
					found.Add((T)LoadText(Path.GetRelativePath(Folder, Path.ChangeExtension(file, null))));
				}
			}
			foreach (KeyValuePair<string, Object> pair in Assets)
			{
				if (pair.Value is T && !(pair.Value is TextAsset) && pair.Key.StartsWith(path.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
				{
					found.Add((T)pair.Value);
				}
			}
			return found.ToArray();
		}

		static Object LoadText(string path)
		{
			string directory = Path.GetDirectoryName(Path.Combine(Folder, path));
			string file_name = Path.GetFileName(path);
			if (!Directory.Exists(directory))
			{
				return null;
			}
			foreach (string file in Directory.GetFiles(directory, file_name + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) == file_name)
				{
					TextAsset asset = new TextAsset(File.ReadAllText(file));
					asset.name = file_name;
					Assets[path] = asset;
					return asset;
				}
			}
			return null;
		}
	}
}
