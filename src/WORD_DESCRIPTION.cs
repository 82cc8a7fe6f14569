using UnityEngine;

/// <summary>
/// Where and how a word object of an INTERACTABLE_TEXT is displayed (computed, then applied or moved to).
/// </summary>
public struct WORD_DESCRIPTION
{
	public Color color;
	public Vector3 position;
	public float size;
	public MonoBehaviour text_object;
}
