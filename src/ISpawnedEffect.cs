/// <summary>
/// An effect instantiated by an EFFECT_SPAWNER, set up by it right after its creation.
/// </summary>
public interface ISpawnedEffect
{
	void Setup(EFFECT_SPAWNER spawner);
}
