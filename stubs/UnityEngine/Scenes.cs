// Stand-in for UnityEngine.SceneManagement: scenes are not written, so a load asks the builder that the host registers
// (Engine.SceneBuilder) for the scene's objects, at the start of the next frame; a single load first destroys the objects
// of the scenes before (not those kept with DontDestroyOnLoad). New objects go to the active scene; an unload destroys
// the objects of its scene.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal SceneManagement.LoadSceneMode Mode;

		public bool isDone { get; internal set; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		internal static readonly List<string> LoadedScenes = new List<string>();

		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			LoadSceneAsync(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation operation = new AsyncOperation();
			operation.Mode = mode;
			Engine.QueueSceneLoad(sceneName, operation);
			return operation;
		}

		public static Scene GetSceneByName(string name)
		{
			// Any name gives a scene here; Unity gives an invalid scene for one that is not
			// loaded.
			Scene scene = new Scene();
			scene.name = name;
			return scene;
		}

		// The scene that Instantiate and new GameObject put their objects in.
		public static bool SetActiveScene(Scene scene)
		{
			if (!LoadedScenes.Contains(scene.name))
			{
				return false;
			}
			Engine.ActiveScene = scene.name;
			return true;
		}

		public static bool UnloadScene(string sceneName)
		{
			Engine.UnloadScene(sceneName);
			return true;
		}
	}
}
