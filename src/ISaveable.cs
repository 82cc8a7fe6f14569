/// <summary>
/// A manager that keeps its state in its own save file.
/// </summary>
public interface ISaveable
{
	/// <summary>Name of the save file</summary>
	string SaveFileName { get; }

	/// <summary>Loads the save file if it exists, else starts from the default state</summary>
	void InitializeSave();

	void Load();

	void Save();
}
