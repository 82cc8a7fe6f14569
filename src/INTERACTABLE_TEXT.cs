using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// <para> Base class of the interactable objects that hold words to type (INTERACTABLE_UI_TEXT, INTERACTABLE_WORLD_TEXT). </para>
/// <para> It holds the words and matches what the player types against the current one. A finished word is either 
/// completed at once or, when ItMustReceiveHit, waits for the spell to hit before the next word comes. Once 
/// GetNumberOfWordsRequired words are completed, the object goes to INTERACTION_MODE.Changing. </para>
/// </summary>
public abstract class INTERACTABLE_TEXT : INTERACTABLE_OBJECT
{
	#region enumerations

	/// <summary>
	/// How the typed text matches the current word
	/// </summary>
	public enum TEXT_COMPLETION
	{
		Mismatch,
		Incomplete,
		NextWord,
		Complete
	};

	/// <summary>
	/// How the words are laid out and revealed
	/// </summary>
	public enum TEXT_EFFECT
	{
		Linear,
		Circular,
		Letter
	};

	/// <summary>
	/// Direction in which the next words are laid out
	/// </summary>
	public enum TEXT_EFFECT_ORIENTATION
	{
		Up,
		Down,
		Left,
		Right
	};

	#endregion

	#region public fields

	/// <summary>
	/// Dictionary category the words are taken from
	/// </summary>
	public string DictionaryCategory;

	/// <summary>
	/// Magic the words belong to: only typeable when it is the selected magic (unless None)
	/// </summary>
	public MAGIC_TYPE MagicType;

	/// <summary>
	/// Whether a completed word waits for the spell to hit before the next word comes
	/// </summary>
	public bool ItMustReceiveHit;

	/// <summary>
	/// Whether the completed words stay displayed behind the current one
	/// </summary>
	public bool ItIsARibbon;

	/// <summary>
	/// Whether the object flies (effects are placed accordingly)
	/// </summary>
	public bool ItIsFlying;

	/// <summary>
	/// Template of the word objects (TextMeshPro in the world, TextMeshProUGUI in the interface)
	/// </summary>
	public MonoBehaviour TextTemplate;

	public TEXT_EFFECT TextEffect;

	public TEXT_EFFECT_ORIENTATION TextEffectOrientation;

	/// <summary>
	/// Part of the word visible with the Letter text effect
	/// </summary>
	public float LetterEffectVisibilityFalloff = 0.5f;

	/// <summary>
	/// Number of words displayed at once, the current one included
	/// </summary>
	public int WordPreviewCount = 3;

	/// <summary>
	/// Duration of the move to the next word
	/// </summary>
	public float WordTransitionTime = 0.25f;

	public Color32 WhiteColor = new Color32(255, 255, 255, 255);

	public Color32 GreyColor = new Color32(127, 127, 127, 255);

	public Color32 TypedColor = new Color32(0, 0, 0, 230);

	/// <summary>
	/// Fire particles of the object, stopped when it dies
	/// </summary>
	public ParticleSystem FireParticleEffect;

	/// <summary>
	/// Ice strike effect of the object
	/// </summary>
	public GameObject IceEffect;

	#endregion

	#region protected fields

	/// <summary>
	/// Whether the letters are currently rendered
	/// </summary>
	protected bool ItShouldRenderLetters;

	/// <summary>
	/// Time spent in the move to the next word
	/// </summary>
	protected float NextWordTimer;

	/// <summary>
	/// Number of letters of the current word already coloured as typed
	/// </summary>
	protected int PreviousTypingLength;

	/// <summary>
	/// Words to type, in order
	/// </summary>
	protected List<string> WordArray;

	/// <summary>
	/// Index of the current word in WordArray
	/// </summary>
	protected int WordIndex;

	/// <summary>
	/// Objects displaying the words
	/// </summary>
	protected List<MonoBehaviour> WordObjectArray;

	/// <summary>
	/// Index of the object displaying the current word
	/// </summary>
	protected int WordObjectIndex;

	#endregion

	#region public methods

	public abstract void ChangeRenderer(bool it_renders_letters);

	public abstract bool IsUI();

	/// <summary>
	/// Tells whether the current word still matches <c>current_typing</c> (spaces aside); 
	/// the letters of a word that does not match anymore are reset.
	/// </summary>
	public bool CheckLetters(string current_typing)
	{
		bool it_matches = current_typing.Length > 0
			&& GetCurrentText().Replace(" ", string.Empty).StartsWith(current_typing.Replace(" ", string.Empty), StringComparison.Ordinal);

		if (!it_matches && PreviousTypingLength > 0)
		{
			PreviousTypingLength = 0;
			ResetLetters(GetCurrentWordObject(), WordIndex);
		}

		return it_matches;
	}

	/// <summary>
	/// Gets the word to type, empty when there is none (all typed, waiting for a hit or dead).
	/// </summary>
	public string GetCurrentText()
	{
		if (WordArray == null || WordIndex >= WordArray.Count
			|| CurrentMode == INTERACTION_MODE.WaitingForHit || CurrentMode == INTERACTION_MODE.Dead)
		{
			return string.Empty;
		}

		return WordArray[WordIndex];
	}

	/// <summary>
	/// Gets the object displaying the current word, null when there is no current word.
	/// </summary>
	public MonoBehaviour GetCurrentWordObject()
	{
		if (WordObjectArray == null || WordArray == null || WordIndex >= WordArray.Count || WordObjectIndex >= WordObjectArray.Count)
		{
			return null;
		}

		return WordObjectArray[WordObjectIndex];
	}

	/// <summary>
	/// Gets the letter of the current word that follows <c>current_typing</c> (a space where the word has one), 
	/// '\0' at the end of the word.
	/// </summary>
	public char GetNextLetter(string current_typing)
	{
		string current_text = GetCurrentText();
		int letter_count = current_typing.Replace(" ", string.Empty).Length;
		int letter_index = 0;

		// The typed spaces are optional: only the letters are counted
		while (letter_count > 0 && letter_index < current_text.Length)
		{
			if (current_text[letter_index] != ' ')
			{
				letter_count--;
			}

			letter_index++;
		}

		if (current_typing.EndsWith(" "))
		{
			while (letter_index < current_text.Length && current_text[letter_index] == ' ')
			{
				letter_index++;
			}
		}

		return (letter_index < current_text.Length) ? current_text[letter_index] : '\0';
	}

	/// <summary>
	/// Marks the first letter of the current word: typing its second letter switches to this word.
	/// </summary>
	public void MarkPotentialSwitch()
	{
		UpdateLetters(1, true);
	}

	/// <summary>
	/// Removes the potential switch mark.
	/// </summary>
	public void RemovePotentialSwitch()
	{
		PreviousTypingLength = 0;
		ResetLetters(GetCurrentWordObject(), WordIndex);
	}

	/// <summary>
	/// Forgets what was typed of the current word.
	/// </summary>
	public virtual void Reset()
	{
		PreviousTypingLength = 0;
		ResetLetters(GetCurrentWordObject(), WordIndex);
	}

	/// <summary>
	/// The spell launched at this object hits it: the word waiting for it is completed and the effect of the selected magic starts.
	/// </summary>
	public virtual void SpellHit()
	{
		if (CurrentMode != INTERACTION_MODE.WaitingForHit)
		{
			return;
		}

		WordCompleted(false, true);

		switch (GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic)
		{
			case MAGIC_TYPE.Fire:
				StartFireEffect();
				break;
			case MAGIC_TYPE.Ice:
				StartIceEffect();
				break;
			case MAGIC_TYPE.Lightning:
				StartLightningEffect(GAMEOBJECT_MANAGER.SkillManager.GetLightningJumpCount(), Guid.NewGuid());
				break;
			case MAGIC_TYPE.Wind:
				StartWindEffect();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Matches the typed <c>text</c> (spaces removed, <c>length</c> letters) against the current word.
	/// Incomplete: the word starts with it; NextWord or Complete: the word is typed and more words 
	/// follow or it was the last one; Mismatch: the word does not start with it, or there is no word to type.
	/// </summary>
	public TEXT_COMPLETION UpdateText(string text, int length)
	{
		string current_word = GetCurrentText().Replace(" ", string.Empty);
		TEXT_COMPLETION completion;

		if (current_word.Length == 0 || !current_word.StartsWith(text, StringComparison.Ordinal))
		{
			return TEXT_COMPLETION.Mismatch;
		}

		UpdateLetters(length, false);

		if (length < current_word.Length)
		{
			return TEXT_COMPLETION.Incomplete;
		}

		completion = (WordIndex + 1 < GetNumberOfWordsRequired()) ? TEXT_COMPLETION.NextWord : TEXT_COMPLETION.Complete;

		WordCompleted(true, false);

		return completion;
	}

	#endregion

	#region protected methods

	protected abstract int GetNumberOfWordsRequired();

	protected abstract string GetPredefinedWord();

	protected abstract IEnumerator MoveWord(WORD_DESCRIPTION word_description);

	protected abstract void PrepareWords();

	protected abstract void ResetLetters(MonoBehaviour text_mesh, int word_index);

	protected abstract void ResetWords();

	protected abstract void UpdateLetters(int current_length, bool it_is_potential = false);

	protected abstract void UseNextWord();

	/// <summary>
	/// Fills WordArray with the words required: the predefined word if there is one, new words otherwise.
	/// </summary>
	protected virtual void FillWordArray()
	{
		WordArray = new List<string>(GetNumberOfWordsRequired());

		for (int i = 0; i < GetNumberOfWordsRequired(); ++i)
		{
			string predefined_word = GetPredefinedWord();

			WordArray.Add(predefined_word != null ? predefined_word : GetNewWord());
		}
	}

	/// <summary>
	/// Gets a new word from the dictionary category.
	/// </summary>
	protected virtual string GetNewWord()
	{
		return DictionaryList.GetRandomizedWord(DictionaryCategory);
	}

	/// <summary>
	/// Starts again from the first word.
	/// </summary>
	protected void HardReset()
	{
		WordIndex = 0;
		WordObjectIndex = 0;
		PreviousTypingLength = 0;
		ResetWords();
	}

	protected virtual void StartFireEffect()
	{
	}

	protected virtual void StartIceEffect()
	{
	}

	protected virtual void StartLightningEffect(int jump_count, Guid effect_guid)
	{
	}

	protected virtual void StartWindEffect()
	{
	}

	protected virtual void StartWordCompletedEffect()
	{
	}

	/// <summary>
	/// The current word is completed. Unless <c>it_is_hit</c>, a word that must receive a hit waits for it.
	/// Otherwise the next word comes, or the object goes to Changing after the last one.
	/// </summary>
	protected void WordCompleted(bool it_is_typed, bool it_is_hit)
	{
		if (it_is_typed)
		{
			StartWordCompletedEffect();
		}

		PreviousTypingLength = 0;

		if (ItMustReceiveHit && !it_is_hit)
		{
			SetMode(INTERACTION_MODE.WaitingForHit);
			return;
		}

		++WordIndex;
		SetMode(INTERACTION_MODE.WordComplete);

		if (WordIndex >= GetNumberOfWordsRequired())
		{
			SetMode(INTERACTION_MODE.Changing);
		}
		else
		{
			UseNextWord();
			SetMode(INTERACTION_MODE.Inactive);
		}
	}

	#endregion

	#region unity methods

	protected virtual void Start()
	{
		FillWordArray();

		WordObjectArray = new List<MonoBehaviour>(GetNumberOfWordsRequired());
		PrepareWords();
		ResetWords();
	}

	protected virtual void Update()
	{
	}

	#endregion
}
