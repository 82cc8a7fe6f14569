/*
 * A typeable interface label that the player activates by typing it. Awake swaps the label's text
 * for its localized sentence in upper case, keeps the lower-case original as a key, and fetches
 * the sentence again each time sentences are loaded. The typing manager lists the label only while
 * it renders letters and is typeable; ChangeRenderer, SetTypeable, OnEnable and OnDisable add or
 * remove it. Typing progress is shown by recolouring entries of the text mesh's character info:
 * white on reset, typed colour while typing, grey when disabled. PreviousTypingLength is the index
 * where the next recolour starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Any text element in the interface that must be typed in.
/// </summary>
public abstract class INTERACTABLE_UI_TEXT : INTERACTABLE_TEXT
{
	/// <summary>
	/// When false, ChangeRenderer removes the label from the typing manager even while letters
	/// render.
	/// </summary>
	private bool ItIsTypeable;

	/// <summary>
	/// Needed because Awake overwrites the displayed text, so the reload handler has no other way
	/// to find the sentence again.
	/// </summary>
	private string LocalizationTag; 

	private TYPING_MANAGER TypingManagerReference;

	public override void ChangeRenderer( bool it_renders_letters )
	{
		// Does nothing until Awake has cached the typing manager.
		if( TypingManagerReference != null )
		{
			ItShouldRenderLetters = it_renders_letters;

			if( ItShouldRenderLetters && ItIsTypeable )
			{
				TypingManagerReference.RegisterInterfaceText( this );
			}
			else
			{
				TypingManagerReference.RemoveInterfaceText( this );
			}

			for( int i = 0; i < WordObjectArray.Count; i++ )
			{
				( WordObjectArray[ i ] as TMPro.TextMeshProUGUI ).enabled = it_renders_letters;

				if( it_renders_letters )
				{
					// When showing, stops once WordPreviewCount words from the current one are
					// enabled: with WordObjectIndex 0 and WordPreviewCount 2, indices 0 and 1 are
					// enabled and then the loop breaks. When hiding, every word object is
					// disabled.
					if( i - WordObjectIndex >= WordPreviewCount - 1 )
					{
						break;
					}
				}
			}
		}
	}

	public override bool IsUI()
	{
		return true;
	}

	public override void ReactivateAfterLoad()
	{
		// No need to turn it on after load because will be turned on when text is typed.
	}

	public override void Reset()
	{
		// Clears progress, shows and re-registers the label, and drops an Active label back to
		// Inactive.
		HardReset();
		base.Reset();

		ChangeRenderer( true );

		if( CurrentMode == INTERACTION_MODE.Active )
		{
			SetMode( INTERACTION_MODE.Inactive );
		}
	}

	public void SetTypeable( bool it_is_typeable )
	{
		ItIsTypeable = it_is_typeable;

		// Turning typing off greys and unregisters at once. Turning it on registers nothing until
		// the next ChangeRenderer or OnEnable.
		if( !it_is_typeable )
		{
			OnDisable();
		}
	}

	protected override void Awake()
	{
		base.Awake();

		var text_mesh_pro = TextTemplate as TMPro.TextMeshProUGUI;
		text_mesh_pro.textInfo.keepTextInfoCache = true;
		text_mesh_pro.textInfo.overrideAllColor = true;

		// The key must be read before the next line replaces the text. Swapping the two lines
		// would store the translated sentence as the key.
		LocalizationTag = text_mesh_pro.text.Trim().ToLower();
		text_mesh_pro.text = TEXT_SENTENCE_MANAGER.GetSentence( text_mesh_pro.text.Trim().ToLower() ).ToUpper();

		WordObjectArray = new List<MonoBehaviour>();

		OnCurrentModeChanged += new CurrentModeChangedHandler( INTERACTABLE_UI_TEXT_OnCurrentModeChanged );

		ItShouldRenderLetters = true;
		ItIsTypeable = true;

		PrepareWords();
		// Assigned only here, so manager calls made earlier are skipped.
		TypingManagerReference = GAMEOBJECT_MANAGER.TypingManager;

		TEXT_SENTENCE_MANAGER.OnSentencesLoaded += new TEXT_SENTENCE_MANAGER.SentencesLoadedHandler( TEXT_SENTENCE_MANAGER_OnSentencesLoaded );
	}

	protected override string GetPredefinedWord()
	{
		var text_mesh_pro = TextTemplate as TMPro.TextMeshProUGUI;
		return text_mesh_pro.text.Trim().ToLower();
	}

	protected void GreyOutLetters()
	{
		// Guards calls that arrive before Awake has built the list.
		if( WordObjectArray == null )
		{
			return;
		}

		if( WordObjectIndex < WordObjectArray.Count )
		{
			var text_mesh_pro = WordObjectArray[ WordObjectIndex ] as TMPro.TextMeshProUGUI;
			for( int i = 0; i < text_mesh_pro.textInfo.characterInfo.Length; i++ )
			{
				text_mesh_pro.textInfo.characterInfo[ i ].color = GreyColor;
			}
			text_mesh_pro.ForceMeshUpdate();
		}

		// Lets the next round of typing recolour from the first character.
		PreviousTypingLength = 0;
	}

	protected override IEnumerator MoveWord( WORD_DESCRIPTION word_description )
	{
		return null;
	}

	protected override void PrepareWords()
	{
		WordObjectArray.Clear();
		WordObjectArray.Add( TextTemplate );
	}

	protected override void ResetLetters( MonoBehaviour text_mesh, int word_index )
	{
		// Recolours the object at WordObjectIndex, whichever text_mesh is passed.
		if( WordObjectIndex < WordObjectArray.Count )
		{
			var text_mesh_pro = WordObjectArray[ WordObjectIndex ] as TMPro.TextMeshProUGUI;
			for( int i = 0; i < text_mesh_pro.textInfo.characterInfo.Length; i++ )
			{
				text_mesh_pro.textInfo.characterInfo[ i ].color = WhiteColor;
			}
			text_mesh_pro.ForceMeshUpdate();
		}
	}

	protected override void ResetWords()
	{
		for( int i = 0; i < WordObjectArray.Count; i++ )
		{
			ResetLetters( WordObjectArray[ i ], i );
		}
	}

	protected override void UpdateLetters( int current_length, bool it_is_potential = false )
	{
		if( WordObjectIndex < WordObjectArray.Count )
		{
			var text_mesh_pro = WordObjectArray[ WordObjectIndex ] as TMPro.TextMeshProUGUI;
			// Spaces have no character to colour, so they are added to the typed length to keep the character indices aligned.
			int length = current_length + WordArray[ WordIndex ].Substring( 0, current_length ).CountOccurence( " " );
			// Starting at PreviousTypingLength skips characters already coloured. A shorter
			// current_length colours nothing and never turns characters back to white.
			for( int i = PreviousTypingLength; i < length; i++ )
			{
				text_mesh_pro.textInfo.characterInfo[ i ].color = TypedColor;
			}

			text_mesh_pro.ForceMeshUpdate();
			PreviousTypingLength = current_length > PreviousTypingLength ? current_length : PreviousTypingLength;
		}
	}

	protected override void UseNextWord()
	{
		Debug.LogError("Todo");
	}

	private void INTERACTABLE_UI_TEXT_OnCurrentModeChanged( INTERACTION_MODE new_mode, INTERACTION_MODE previous_mode )
	{
		if( new_mode == INTERACTION_MODE.Changing )
		{
			// Entering Changing restarts at the first word and whitens every letter.
			WordIndex = 0;
			WordObjectIndex = 0;
			WordObjectArray[ WordObjectIndex ].gameObject.SetActive( true );
			ResetWords();
		}
	}

	private void OnDestroy()
	{
		// A new delegate on the same instance and method equals the one added, so this removes it
		// from the static event.
		TEXT_SENTENCE_MANAGER.OnSentencesLoaded -= new TEXT_SENTENCE_MANAGER.SentencesLoadedHandler( TEXT_SENTENCE_MANAGER_OnSentencesLoaded );
	}
	
	private void OnDisable()
	{
		GreyOutLetters();
		PreviousTypingLength = 0;

		if( TypingManagerReference != null )
		{
			TypingManagerReference.RemoveInterfaceText( this );
		}
	}

	private void OnEnable()
	{
		ResetWords();

		if( ItShouldRenderLetters && TypingManagerReference != null )
		{
			TypingManagerReference.RegisterInterfaceText( this );
		}
	}

	private void TEXT_SENTENCE_MANAGER_OnSentencesLoaded()
	{
		if( WordObjectIndex < WordObjectArray.Count )
		{
			var text_mesh_pro = WordObjectArray[ WordObjectIndex ] as TMPro.TextMeshProUGUI;
			if( text_mesh_pro != null )
			{
				// Re-fetches the sentence by its stored key, then rebuilds WordArray with the new
				// lower-cased text as its only word.
				text_mesh_pro.text = TEXT_SENTENCE_MANAGER.GetSentence( LocalizationTag ).ToUpper();
				WordArray = new List<string>( GetNumberOfWordsRequired() );
				WordArray.Add( GetPredefinedWord() );
			}
			else
			{
				Debug.LogWarning( "Lost reference to word object: " + gameObject.name );
			}
		}
	}
}
