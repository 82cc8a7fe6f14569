using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads and unloads the FMOD sound banks of the scenes (on the GameController object).
/// </summary>
public class AUDIO_MANAGER : MonoBehaviour
{
	#region Public Members

	/// <summary>Names of the banks currently loaded</summary>
	public List<string> LoadedBankArray = new List<string>();

	#endregion

	#region Public Methods

	public void LoadBank(string bank_name)
	{
		LoadedBankArray.Add(bank_name);
	}

	public void UnloadBank(string bank_name)
	{
		LoadedBankArray.Remove(bank_name);
	}

	#endregion
}
