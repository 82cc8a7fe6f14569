/*
 * Hides a TextMeshPro text after activation over TimeToDisappear. It either removes visible
 * characters one by one from the end or fades the text alpha to zero. Awake takes the first
 * sibling that has a TextMeshPro, unless ItUsesDistantText is set, in which case the TextToUse
 * assigned in the inspector is used. Update does nothing while the game is paused or before
 * activation, and it clears ItIsActivated once the text is fully hidden, so each activation runs
 * the effect through once.
 */
using UnityEngine;
using TMPro;

//--------------------------------------------------------------------------------
public class REWARD_SENTENCE_CONCEALER : REWARD
{
	public SENTENCE_MODIFICATION_TYPE ApparitionType;
	public bool ItUsesDistantText = false;
	public float TimeToDisappear = 3.0f;
	public TextMeshPro TextToUse;
	
	private float CharacterDisparitionTimer;
	private float TextAlphaTarget;
	private float TextAlphaBase;
	private bool ItIsActivated;
	
	private Renderer TextRenderer;
//--------------------------------------------------------------------------------
	protected override void ActivateAfterDelay(bool it_is_after_reload)
	{
		switch(ApparitionType)
		{
			case SENTENCE_MODIFICATION_TYPE.PerCharacter:
				if(TextToUse != null)
				{
					// This is the delay per character. For example, 3 s over 12 characters gives
					// 0.25 s. The text starts fully visible.
					CharacterDisparitionTimer = TimeToDisappear / TextToUse.textInfo.characterCount;
					TextToUse.maxVisibleCharacters = TextToUse.textInfo.characterCount;
				}
			break;
			
			case SENTENCE_MODIFICATION_TYPE.Fade:
				if(TextToUse != null)
				{
					TextAlphaTarget = 0.0f;
					// The fade starts from the text's current alpha, not from an opaque value.
					TextAlphaBase = TextToUse.color.a;
					CharacterDisparitionTimer = 0.0f;
				}
			break;
		}
		
		ItIsActivated = true;
	}
//--------------------------------------------------------------------------------
	protected override void Update()
	{
		base.Update();
		if(GAMEOBJECT_MANAGER.GameController != null)
		{
			if(GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			{
				return;
			}
		}
		
		if(!ItIsActivated)
		{
			return;
		}
		
		switch(ApparitionType)
		{
			case SENTENCE_MODIFICATION_TYPE.PerCharacter:
				// Once the count reaches zero the branch is skipped, even before the flag is
				// cleared.
				if(TextToUse.maxVisibleCharacters > 0)
				{
					float timer_to_apply = TimeToDisappear / TextToUse.textInfo.characterCount;
					
					CharacterDisparitionTimer -= Time.deltaTime;
					if(CharacterDisparitionTimer <= 0.0f)
					{
						// The loop lets a long frame remove several characters and carries the
						// negative leftover forward, so the average rate holds. For example, -0.1
						// with a 0.25 step removes one character and leaves 0.15.
						while(CharacterDisparitionTimer <= 0.0f && TextToUse.maxVisibleCharacters > 0)
						{
							TextToUse.maxVisibleCharacters = TextToUse.maxVisibleCharacters - 1;
							CharacterDisparitionTimer = timer_to_apply + CharacterDisparitionTimer;
						}
					}
					
					if(TextToUse.maxVisibleCharacters <= 0)
					{
						// Clamping to zero keeps the count from ending below zero before the
						// animation is marked done.
						TextToUse.maxVisibleCharacters = 0;
						ItIsActivated = false;
					}
				}
			break;
			
			case SENTENCE_MODIFICATION_TYPE.Fade:
			
				if(CharacterDisparitionTimer <= TimeToDisappear)
				{
					Color temp_color = TextToUse.color;
					CharacterDisparitionTimer += Time.deltaTime;
					// Mathf.Lerp clamps its fraction. At 1.5 s of 3 s the alpha is half of the
					// starting alpha.
					temp_color.a = Mathf.Lerp(TextAlphaBase, TextAlphaTarget, (CharacterDisparitionTimer / TimeToDisappear));
					TextToUse.color = temp_color;
				}
				
				else
				{
					// The else branch sets exactly the target alpha, because the last Lerp step
					// may stop just short of it.
					Color temp_color = TextToUse.color;
					temp_color.a = TextAlphaTarget;
					TextToUse.color = temp_color;
					ItIsActivated = false;
				}
			break;
		}
	}
//--------------------------------------------------------------------------------
	void Awake()
	{
		if(!ItUsesDistantText)
		{
			// foreach over a Transform visits its direct children. The parent's children include
			// this object itself, and the first one found with a TextMeshPro wins.
			foreach(Transform child in transform.parent)
			{
				TextToUse = child.GetComponent<TextMeshPro>();
				
				if(TextToUse != null)
				{
					TextRenderer = TextToUse.GetComponent<Renderer>();
					break;
				}
			}
		}
		
		ItIsActivated = false;
	}
//--------------------------------------------------------------------------------
}
