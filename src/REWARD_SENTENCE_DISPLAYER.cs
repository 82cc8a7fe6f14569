/*
 * Reveals a localized sentence in a TextMeshPro text, either character by character or by fading
 * in, optionally in step with a voice-over and an FMOD "writing" sound. Awake finds the text,
 * fills it from TEXT_SENTENCE_MANAGER, hides its renderer and loads a clip from "Voices/" plus
 * SentenceIdentifier; when a clip exists, TimeToAppear is taken from its length. On a normal
 * activation with a clip, the voice is queued under a Guid owned by this instance, and the text
 * starts only when the manager reports that Guid as started. Without a clip, or after a reload,
 * the text starts at once. The writing sound is created in Start, pauses with the game, fades out
 * when the reveal ends and is released on disable or destroy.
 */
using UnityEngine;
using TMPro;
using System;

//--------------------------------------------------------------------------------
public class REWARD_SENTENCE_DISPLAYER : REWARD
{
	public SENTENCE_MODIFICATION_TYPE ApparitionType;
	public bool ItUsesDistantText = false;
	public string SentenceIdentifier;
	public float TimeToAppear = 3.0f;
	public TextMeshPro TextToUse;
	
	public float AudioDelay = 0.0f;
	public bool IgnoreAudioClipLength = false;
	public float AudioClipIgnoreEndLength = 0.5f;
	
	private AudioSource AudioClipSource;
	
	private float CharacterApparitionTimer;
	private float TextAlphaTarget;
	private float TextAlphaBase;
	private bool ItIsActivated;
	
	private Color OriginalTextColor;
	
	private Renderer TextRenderer;
	
	private FMOD.Studio.EventInstance WritingSound;
	/// <summary>
	/// A new Guid per instance lets the shared OnVoiceStarted event be matched to this displayer
	/// alone.
	/// </summary>
	private Guid VoiceGuid;
//--------------------------------------------------------------------------------
	protected override void ActivateAfterDelay(bool it_is_after_reload)
	{
		// The reload path skips the voice and the writing sound but still plays the reveal
		// animation from the start.
		if(it_is_after_reload == false)
		{
			if(AudioClipSource.clip != null)
			{
				// The handler is subscribed before the voice is queued, so it is in place whenever
				// the manager raises the event.
				GAMEOBJECT_MANAGER.VoiceOverManager.OnVoiceStarted += VoiceOverManager_OnVoiceStarted;
				GAMEOBJECT_MANAGER.VoiceOverManager.EnqueueVoiceOver(AudioClipSource, AudioDelay, VoiceGuid);
			}
			
			else
			{
				StartTextDisplay();
			}
			
			if(WritingSound != null)
			{
				// The volume is read again from the current profile here, since it may have
				// changed since Start.
				WritingSound.setVolume(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
				WritingSound.start();
			}
		}
		
		else
		{
			StartTextDisplay();
		}
	}
	
//------------------------------------------------------------------------------
	void VoiceOverManager_OnVoiceStarted (Guid voice_guid)
	{
		// Every subscribed displayer receives every voice start. The Guid check filters this one's
		// own voice, and unsubscribing after the match makes the display start only once.
		if(VoiceGuid == voice_guid)
		{
			StartTextDisplay();
			GAMEOBJECT_MANAGER.VoiceOverManager.OnVoiceStarted -= VoiceOverManager_OnVoiceStarted;
		}
	}
//------------------------------------------------------------------------------
	void StartTextDisplay()
	{
		switch(ApparitionType)
		{
			case SENTENCE_MODIFICATION_TYPE.PerCharacter:
				// For example, TimeToAppear 3 over a 12-character string gives 0.25 s per
				// character. The count uses the string length.
				CharacterApparitionTimer = TimeToAppear / TextToUse.text.Length;
				TextToUse.maxVisibleCharacters = 0;
				// The color is reset to the original so a fade left over from an earlier state
				// does not stay.
				TextToUse.color = OriginalTextColor;
				
			break;
			
			case SENTENCE_MODIFICATION_TYPE.Fade:
				Color temp_color = OriginalTextColor;
				// The fade goes from zero up to the authored alpha captured in Awake.
				TextAlphaTarget = OriginalTextColor.a;
				temp_color.a = 0.0f;
				TextAlphaBase = 0.0f;
				TextToUse.color = temp_color;
				TextToUse.maxVisibleCharacters = -1;
				CharacterApparitionTimer = 0.0f;
			break;
		}
		
		// The renderer was disabled in Awake, so the text becomes visible only from this point.
		TextRenderer.enabled = true;
		ItIsActivated = true;
	}
//-------------------------------------------------------------------------------
	void OnDestroy()
	{
		if(WritingSound != null)
		{
			// After stopping and releasing, the field is set to null so every later null check
			// skips the sound.
			WritingSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			WritingSound.release();
			WritingSound = null;
		}
		
		// All three handlers are removed. Removing one that was never added, such as the pause
		// handler when there is no clip, has no effect.
		GAMEOBJECT_MANAGER.GameController.OnGamePauseStateChanged -= GameController_OnGamePauseStateChanged;
		GAMEOBJECT_MANAGER.VoiceOverManager.OnVoiceStarted -= VoiceOverManager_OnVoiceStarted;
		TEXT_SENTENCE_MANAGER.OnSentencesLoaded -= TEXT_SENTENCE_MANAGER_OnSentencesLoaded;
	}
	
//-------------------------------------------------------------------------------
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
				if(TextToUse.maxVisibleCharacters < TextToUse.text.Length)
				{
					float timer_to_apply = TimeToAppear / TextToUse.text.Length;
					// This is the same pacing as the per-character hiding: the timer counts down,
					// and the while loop below adds several characters in one long frame while
					// carrying any overshoot forward.
					CharacterApparitionTimer -= Time.deltaTime;
					if(CharacterApparitionTimer <= 0.0f)
					{
						while(CharacterApparitionTimer <= 0.0f && TextToUse.maxVisibleCharacters < TextToUse.text.Length)
						{
							TextToUse.maxVisibleCharacters = TextToUse.maxVisibleCharacters + 1;
							CharacterApparitionTimer = timer_to_apply + CharacterApparitionTimer;
						}
					}
					
					if(TextToUse.maxVisibleCharacters >= TextToUse.text.Length)
					{
						ItIsActivated = false; 
						
						if(WritingSound != null)
						{
							// ALLOWFADEOUT lets the writing sound end smoothly once the last
							// character is shown.
							WritingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
						}
					}
				}
			break;
			
			case SENTENCE_MODIFICATION_TYPE.Fade:
			
				if(CharacterApparitionTimer <= TimeToAppear)
				{
					Color temp_color = TextToUse.color;
					CharacterApparitionTimer = CharacterApparitionTimer + Time.deltaTime;
					// Mathf.Lerp clamps its fraction. At 1.5 s of 3 s the alpha is half of the
					// original.
					temp_color.a = Mathf.Lerp(TextAlphaBase, TextAlphaTarget, (CharacterApparitionTimer / TimeToAppear));
					TextToUse.color = temp_color;
				}
				
				else
				{
					ItIsActivated = false;
					if(WritingSound != null)
					{
						WritingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
					}
				}
			break;
		}
	}
//-------------------------------------------------------------------------------
	void Awake()
	{
		// Without distant text, the first child of the parent that has a TextMeshPro is used.
		// Otherwise the TextToUse set in the inspector supplies the renderer.
		if(!ItUsesDistantText)
		{
			for(int i = 0; i < transform.parent.childCount; ++i)
			{
				TextToUse = transform.parent.GetChild(i).GetComponent<TextMeshPro>();
				
				if(TextToUse != null)
				{
					TextRenderer = TextToUse.GetComponent<Renderer>();
					break;
				}
			}
		}
		
		else
		{
			TextRenderer = TextToUse.GetComponent<Renderer>();
		}
		
		TextToUse.text = TEXT_SENTENCE_MANAGER.GetSentence(SentenceIdentifier);
		// The color is captured after the text is set, and StartTextDisplay restores it or fades
		// up to its alpha.
		OriginalTextColor = TextToUse.color;
		TextRenderer.enabled = false;
		CharacterApparitionTimer = 0.0f;
		ItIsActivated = false;
		
		VoiceGuid = Guid.NewGuid();
		
		TEXT_SENTENCE_MANAGER.OnSentencesLoaded += TEXT_SENTENCE_MANAGER_OnSentencesLoaded;
		
		AudioClipSource = gameObject.AddComponent<AudioSource>();
		// Resources.Load returns null when no clip exists at that path, and that case is handled
		// below.
		AudioClipSource.clip = Resources.Load<AudioClip>("Voices/" + SentenceIdentifier);
		AudioClipSource.playOnAwake = false;
		
		if(AudioClipSource.clip != null)
		{
			if(!IgnoreAudioClipLength)
			{
				// For example, a 4.0 s clip with the default 0.5 s trim gives 3.5 s. A 0.8 s clip
				// would give 0.3 s, which is raised to the 0.5 s floor.
				TimeToAppear = AudioClipSource.clip.length - AudioClipIgnoreEndLength;
				TimeToAppear = Mathf.Max(TimeToAppear, 0.5f);
			}
			
			// The pause handler is only subscribed when a clip exists.
			GAMEOBJECT_MANAGER.GameController.OnGamePauseStateChanged += GameController_OnGamePauseStateChanged;
		}
		
		else
		{
			Debug.Log("missing " + SentenceIdentifier + " audio clip");
		}
	}
//------------------------------------------------------------------------------
	void GameController_OnGamePauseStateChanged(bool new_value)
	{
		if(WritingSound != null)
		{
			// The writing sound pauses and resumes with the game, just as Update halts the reveal
			// during a pause.
			WritingSound.setPaused(new_value);
		}
	}
//------------------------------------------------------------------------------
	void OnDisable()
	{
		if(WritingSound != null)
		{
			// Start does not run again when the component is re-enabled, so after this the field
			// stays null and the writing sound is skipped from then on.
			WritingSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			WritingSound.release();
			WritingSound = null;
		}
	}
//-------------------------------------------------------------------------------
	void Start()
	{
		FMOD.Studio.ATTRIBUTES_3D attributes = new FMOD.Studio.ATTRIBUTES_3D();
		
		// Only the event's position is set, from this object's world position at Start.
		WritingSound = FMOD_StudioSystem.instance.GetEvent("event:/Sfx/Background/Writing");
		attributes.position.x = this.transform.position.x;
		attributes.position.y = this.transform.position.y;
		attributes.position.z = this.transform.position.z;
		WritingSound.setVolume(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
		WritingSound.set3DAttributes(attributes);
	}
//--------------------------------------------------------------------------------
	void TEXT_SENTENCE_MANAGER_OnSentencesLoaded()
	{
		string previous_sentence = TextToUse.text;
		TextToUse.text = TEXT_SENTENCE_MANAGER.GetSentence(SentenceIdentifier);
		
		// For example, if all 20 characters of the old sentence were shown and the new one has 25,
		// all 25 are shown. Text that was partly revealed keeps its count and continues from
		// there.
		if(TextToUse.maxVisibleCharacters > 0 && TextToUse.maxVisibleCharacters >= previous_sentence.Length)
		{
			TextToUse.maxVisibleCharacters = TextToUse.text.Length;			
		}
	}	
//--------------------------------------------------------------------------------	
}
