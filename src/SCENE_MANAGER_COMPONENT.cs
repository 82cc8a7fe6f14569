using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SCENE_MANAGER_COMPONENT : MonoBehaviour
{
	#region private fields
	string LoadedLevelScene;
	#endregion

	#region public methods
	public void LoadScene(string sceneToLoad)
	{
		StartCoroutine(LoadSceneAsync(sceneToLoad));
	}
	#endregion

	#region private methods
	// The level scenes come on top of the scene that holds the game controller; the previous level goes first.
	IEnumerator LoadSceneAsync(string scene_to_load)
	{
		BroadcastMessage("OnSceneStartedLoading", scene_to_load);

		if (LoadedLevelScene != null)
		{
			SceneManager.UnloadScene(LoadedLevelScene);
		}

		yield return SceneManager.LoadSceneAsync(scene_to_load, LoadSceneMode.Additive);
		SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene_to_load));

		LoadedLevelScene = scene_to_load;
		BroadcastMessage("OnSceneFinishedLoading", scene_to_load);
	}
	#endregion
}
