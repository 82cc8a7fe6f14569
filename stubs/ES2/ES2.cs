// Replacement for Easy Save 2 (ES2, ES2Writer): a real file store under Application.persistentDataPath, one JSON file per save name, values by tag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

public static class ES2
{
	internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
	{
		IncludeFields = true,
		IgnoreReadOnlyProperties = true,
		NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
		WriteIndented = true
	};

	public static bool Exists(string identifier)
	{
		string file, tag;
		Split(identifier, out file, out tag);
		string path = PathOf(file);
		if (!File.Exists(path))
		{
			return false;
		}
		return tag == null || ReadFile(path).ContainsKey(tag);
	}

	public static T Load<T>(string identifier)
	{
		JsonNode node = Find(identifier);
		try
		{
			return node == null ? default(T) : node.Deserialize<T>(Options);
		}
		catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is NotSupportedException)
		{
			throw new InvalidOperationException("ES2: the value at '" + identifier + "' cannot be read as " + typeof(T).Name + ": " + e.Message, e);
		}
	}

	public static T[] LoadArray<T>(string identifier)
	{
		return Load<T[]>(identifier);
	}

	public static List<T> LoadList<T>(string identifier)
	{
		return Load<List<T>>(identifier);
	}

	public static HashSet<T> LoadHashSet<T>(string identifier)
	{
		return Load<HashSet<T>>(identifier);
	}

	public static Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>(string identifier)
	{
		return Load<Dictionary<TKey, TValue>>(identifier);
	}

	public static void Save<T>(T param, string identifier)
	{
		string file, tag;
		Split(identifier, out file, out tag);
		if (tag == null)
		{
			throw new ArgumentException("ES2: no tag given in '" + identifier + "' (expected \"file?tag=name\").");
		}
		JsonObject tags = new JsonObject();
		tags[tag] = JsonSerializer.SerializeToNode<T>(param, Options);
		Merge(file, tags);
	}

	public static string[] GetTags(string path)
	{
		string file, tag;
		Split(path, out file, out tag);
		string full = PathOf(file);
		if (!File.Exists(full))
		{
			throw new FileNotFoundException("ES2: file '" + file + "' does not exist.", full);
		}
		List<string> tags = new List<string>();
		foreach (KeyValuePair<string, JsonNode> pair in ReadFile(full))
		{
			tags.Add(pair.Key);
		}
		return tags.ToArray();
	}

	public static void DeleteDefaultFolder()
	{
		string folder = Folder();
		if (!Directory.Exists(folder))
		{
			return;
		}
		// Only the files directly in the folder are deleted, leaving the folder and its subfolders
		// in place, whereas Easy Save 2 deletes the default folder itself.
		foreach (string path in Directory.GetFiles(folder))
		{
			File.Delete(path);
		}
	}

	internal static void Split(string identifier, out string file, out string tag)
	{
		if (string.IsNullOrEmpty(identifier))
		{
			throw new ArgumentException("ES2: empty identifier.");
		}
		// Everything after the first "?tag=" is taken as the tag. Further parameters that Easy
		// Save 2 reads from an identifier, such as encrypt or password, therefore become part of
		// the tag name.
		int index = identifier.IndexOf("?tag=", StringComparison.Ordinal);
		if (index < 0)
		{
			file = identifier;
			tag = null;
		}
		else
		{
			file = identifier.Substring(0, index);
			tag = identifier.Substring(index + 5);
		}
		if (file.Length == 0)
		{
			throw new ArgumentException("ES2: no file name in '" + identifier + "'.");
		}
	}

	internal static string PathOf(string file)
	{
		return Path.Combine(Folder(), file);
	}

	internal static void Merge(string file, JsonObject tags)
	{
		string path = PathOf(file);
		JsonObject root = File.Exists(path) ? ReadFile(path) : new JsonObject();
		foreach (KeyValuePair<string, JsonNode> pair in tags)
		{
			root[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
		}
		Directory.CreateDirectory(Folder());
		string temp = path + ".tmp";
		// The file is JSON text rather than the binary format Easy Save 2 writes, so neither can
		// read the other's saves.
		File.WriteAllText(temp, root.ToJsonString(Options));
		File.Move(temp, path, true);
	}

	private static string Folder()
	{
		string folder = UnityEngine.Application.persistentDataPath;
		if (string.IsNullOrEmpty(folder))
		{
			throw new InvalidOperationException("ES2: Application.persistentDataPath is not set.");
		}
		return folder;
	}

	private static JsonObject ReadFile(string path)
	{
		try
		{
			JsonObject root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
			if (root == null)
			{
				throw new InvalidDataException("ES2: '" + path + "' is not a save file (no JSON object).");
			}
			return root;
		}
		catch (JsonException e)
		{
			throw new InvalidDataException("ES2: '" + path + "' is not a valid save file: " + e.Message, e);
		}
	}

	private static JsonNode Find(string identifier)
	{
		string file, tag;
		Split(identifier, out file, out tag);
		if (tag == null)
		{
			throw new ArgumentException("ES2: no tag given in '" + identifier + "' (expected \"file?tag=name\").");
		}
		string path = PathOf(file);
		if (!File.Exists(path))
		{
			throw new FileNotFoundException("ES2: file '" + file + "' does not exist (loading '" + identifier + "').", path);
		}
		JsonNode node;
		if (!ReadFile(path).TryGetPropertyValue(tag, out node))
		{
			throw new KeyNotFoundException("ES2: tag '" + tag + "' does not exist in file '" + file + "'.");
		}
		return node;
	}
}

public class ES2Writer
{
	private readonly string FileName;
	private JsonObject Pending = new JsonObject();

	private ES2Writer(string file)
	{
		FileName = file;
	}

	public static ES2Writer Create(string identifier)
	{
		string file, tag;
		ES2.Split(identifier, out file, out tag);
		return new ES2Writer(file);
	}

	public void Write<T>(T param, string tag)
	{
		Put(tag, JsonSerializer.SerializeToNode<T>(param, ES2.Options));
	}

	public void Write<T>(List<T> param, string tag)
	{
		Put(tag, JsonSerializer.SerializeToNode<List<T>>(param, ES2.Options));
	}

	public void Save()
	{
		ES2.Merge(FileName, Pending);
		Pending = new JsonObject();
	}

	private void Put(string tag, JsonNode node)
	{
		if (string.IsNullOrEmpty(tag))
		{
			throw new ArgumentException("ES2Writer: empty tag.");
		}
		Pending[tag] = node;
	}
}
