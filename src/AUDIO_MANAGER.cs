using UnityEngine;

/// <summary>
/// Loads and unloads the FMOD sound banks of the scenes (on the GameController object).
/// </summary>
public class AUDIO_MANAGER : MonoBehaviour
{
	#region Public Methods

	public void LoadBank(string bank_name)
	{
		FMOD.Studio.Bank bank;
		FMOD_StudioSystem.instance.System.loadBankFile(bank_name, FMOD.Studio.LOAD_BANK_FLAGS.NORMAL, out bank);
	}

	public void UnloadBank(string bank_name)
	{
		FMOD.Studio.Bank bank;
		if (FMOD_StudioSystem.instance.System.getBank("bank:/" + System.IO.Path.GetFileNameWithoutExtension(bank_name), out bank) == FMOD.RESULT.OK)
		{
			bank.unload();
		}
	}

	#endregion
}
