/*
 * Drives a typing interactable that charges up as words are completed and discharges over time.
 * Each finished word adds charge, and the charge decays at a rate that itself slows down. The
 * child animation speed follows the charge fraction. Reaching the required charge makes the next
 * Update activate it: the text is withdrawn, particles play, the mode becomes Dead, and the
 * parent's materials get _IsActive set to 0.
 */
using System;
using UnityEngine;

public class INTERACTABLE_DYNAMO : INTERACTABLE_WORLD_TEXT
{
	// PUBLIC OBJECTS

	public float MinimumAnimationSpeed = 0.05f;
	public float MaximumAnimationSpeed = 3.0f;
	public float ChargeDecayPerSecond;
	/// <summary>
	/// Subtracted from ChargeDecayPerSecond while any charge remains, so the decay keeps slowing
	/// and stays at zero once it gets there.
	/// </summary>
	public float ChargeDecayDeceleration = 0.01f;
	public int ChargeRequired;
	public int ChargeGainedPerWord;

	// PRIVATE OBJECTS

	ParticleSystem ActivatedParticleEffect;
	Animation AnimationHandler;
	float CurrentChargeLevel;
	bool ItMustReset;
	bool ItMustActivate;

	// PUBLIC METHODS

	public override void ReactivateAfterLoad()
	{
		Activate(true);
	}

	// PROTECTED METHODS

	protected override void Awake()
	{
		base.Awake();
		
		ActivatedParticleEffect = GetComponentInChildren<ParticleSystem>();
		
		AnimationHandler = GetComponentInChildren<Animation>();
		// Animations start frozen until Update sets their speed from the charge.
		foreach(AnimationState anim in AnimationHandler)
		{
			anim.speed = 0;
		}
		
		ItMustReset = false;
		OnCurrentModeChanged += INTERACTABLE_DYNAMO_OnCurrentModeChanged;
	}
	
	protected override int GetNumberOfWordsRequired()
	{
		return 15;
	}
	
	protected override void Update()
	{
		if(!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		
		base.Update();

		if(CurrentChargeLevel > 0)
		{
			CurrentChargeLevel -= ChargeDecayPerSecond * Time.deltaTime;
			ChargeDecayPerSecond -= ChargeDecayDeceleration * Time.deltaTime;
			
			if(CurrentChargeLevel < 0)
			   CurrentChargeLevel = 0;
			
			if(ChargeDecayPerSecond < 0)
			   ChargeDecayPerSecond = 0;
		}
		
		if(CurrentMode != INTERACTION_MODE.Dead)
		{
			// Lerp clamps its factor, so any charge at or above ChargeRequired gives the maximum.
			// With defaults, 5 of 10 gives 0.05 + 0.5 × 2.95 = 1.525.
			float animation_speed = Mathf.Lerp(MinimumAnimationSpeed, MaximumAnimationSpeed, CurrentChargeLevel / ChargeRequired);
			foreach(AnimationState anim in AnimationHandler)
			{
				anim.speed = animation_speed;
			}
			
			// Once activated the mode is Dead, so this branch and the activation run only once.
			if(ItMustActivate)
			   Activate(false);
		}
	}
	
	protected override void UseNextWord()
	{
		// Set when the word list ran out before the charge was full, so the words restart instead
		// of advancing.
		if(ItMustReset)
		{
			ItMustReset = false;
			WordIndex = 0;
			WordObjectIndex = 0;
			ResetWords();
		}
		else
			base.UseNextWord();
	}

	// PRIVATE METHODS

	void Activate(
	    bool it_is_after_reload)
	{
		GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);
		GAMEOBJECT_MANAGER.TypingManager.RemoveActiveText(this);
		ChangeRenderer(false);
		
		ActivatedParticleEffect.Play();
		
		SetMode(INTERACTION_MODE.Dead, it_is_after_reload);
		
		// After a reload the sound and the used-interactable registration are skipped.
		if(!it_is_after_reload)
		{
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/Sparkling", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
			GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
		}
	}
	
	// EVENTS

	void INTERACTABLE_DYNAMO_OnCurrentModeChanged (
	    INTERACTION_MODE new_mode,
	    INTERACTION_MODE previous_mode)
	{
		switch(new_mode)
		{
			case INTERACTION_MODE.WordComplete:
				CurrentChargeLevel += ChargeGainedPerWord;
				
				if(CurrentChargeLevel >= ChargeRequired)
					ItMustActivate = true;
				else if(WordIndex >= WordArray.Count)
				{
					WordIndex = 0;
					WordObjectIndex = 0;
					ItMustReset = true;
				}
			break;
			case INTERACTION_MODE.Dead:
				Renderer[] children = transform.parent.GetComponentsInChildren<Renderer>();
				for(int i = 0; i < children.Length; i ++)
				{
					Material[] materials = children[i].materials;
					for(int j = 0; j < materials.Length; j++)
					{
					   materials[j].SetFloat("_IsActive", 0);
					}
				}
				break;
		}
	}
}
