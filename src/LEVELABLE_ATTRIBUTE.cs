/// <summary>
/// Skills of the hero: the values 0..11 index the skill arrays of SKILL_MANAGER and the columns of the skill canvas,
/// in the order of the hero level file; None is no skill.
/// </summary>
public enum LEVELABLE_ATTRIBUTE
{
	Velocity,
	Agility,
	Intensity,
	Precision,
	Fire,
	Ice,
	Lightning,
	Wind,
	Knowledge,
	Instinct,
	Knockback,
	Teleport,
	None
}
