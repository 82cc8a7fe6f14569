/// <summary>
/// How a sentence appears or disappears: character by character, or with a fade.
/// </summary>
public enum SENTENCE_MODIFICATION_TYPE
{
	PerCharacter,
	Fade
}
