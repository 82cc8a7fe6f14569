/// <summary>
/// A manager that keeps its state in its own save file.
/// </summary>
public interface ISaveable
{
}
