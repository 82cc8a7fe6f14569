/*
 * A windmill that works as one of a group of sibling windmills sharing a parent transform.
 * ActivateStep records the effect that hit it and puts it into Changing. If every sibling is also
 * Changing from the same effect, the whole group completes: each plays its loop animation, goes
 * Dead, is registered as used and is dropped from typing. Otherwise Update reverts the windmill to
 * Inactive after TimeToStop seconds and offers it for typing again. Completing its word spawns a
 * blowing effect aimed from the player toward it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;

/// <summary>
/// Enables the player to interact with a windmill
/// </summary>
public class INTERACTABLE_WINDMILL : INTERACTABLE_WORLD_TEXT
{
	/// <summary>
	/// Seconds a hit windmill stays Changing. All siblings must be hit by the same effect within
	/// this window.
	/// </summary>
	public float TimeToStop = 1;
	public bool ItShouldDisplayWord;
	/// <summary>
	/// Countdown to the next idle animation: 1–3 seconds at first, then 8–16 seconds.
	/// </summary>
	private float RandomIdleDelay;
	private List<INTERACTABLE_WINDMILL> SiblingsArray;
	private float Timer;
	/// <summary>
	/// Compared across siblings so only windmills struck by the same effect complete together.
	/// </summary>
	private Guid LatestEffectHit;

	public override void ReactivateAfterLoad()
	{
		transform.Find( "a_wind_mill" ).GetComponent< Animation >().Play( "a_wind_mill_loop" );
		// Restores an already-used windmill as Dead, passing true where ActivateComplete passes
		// false.
		SetMode( INTERACTION_MODE.Dead, true );
	}

	internal void ActivateComplete()
	{
		transform.Find( "a_wind_mill" ).GetComponent< Animation >().Play( "a_wind_mill_loop" );
		SetMode( INTERACTION_MODE.Dead, false );

		GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable( UniqueIdentifier );
		GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText( this );
		GAMEOBJECT_MANAGER.TypingManager.RemoveActiveText( this );
		ChangeRenderer( false );
	}

	internal void ActivateStep( Guid effect_guid )
	{
		LatestEffectHit = effect_guid;
		// Dead windmills ignore hits, although the effect id is still recorded above.
		if( CurrentMode != INTERACTION_MODE.Dead )
		{
			SetMode( INTERACTION_MODE.Changing );
			Timer = 0;

			// Checked after this windmill is already Changing. With three windmills hit by one
			// effect, the first two only animate, and the third finds both siblings Changing and
			// completes all three.
			bool it_is_complete = IsComplete();
			if( it_is_complete )
			{
				foreach( var item in SiblingsArray )
				{
					item.ActivateComplete();
				}

				ActivateComplete();

			}
			else
			{
				transform.Find( "a_wind_mill" ).GetComponent< Animation >().Play( "a_wind_mill_activated" );
			}

			FMOD_StudioSystem.instance.PlayOneShot( "event:/Sfx/Background/WindTurn", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume );
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// Sized for two siblings, a group of three.
		SiblingsArray = new List< INTERACTABLE_WINDMILL >( 2 );
		RandomIdleDelay = UnityEngine.Random.Range( 1f, 3f );
		OnCurrentModeChanged += new CurrentModeChangedHandler( INTERACTABLE_WINDMILL_OnCurrentModeChanged );
	}

	protected override int GetNumberOfWordsRequired()
	{
		return ( ItShouldDisplayWord ? 1 : 0 );
	}

	protected override void Start()
	{
		// Sibling lookup waits for Start, when every windmill's Awake has built its list.
		base.Start();

		// Cache the other interactables
		foreach( Transform child in transform.parent )
		{
			if( child != this.transform )
			{
				var script = child.GetComponent< INTERACTABLE_WINDMILL >();
				if( script != null )
				{
					SiblingsArray.Add( script );
				}
			}
		}
	}

	protected override void Update()
	{
		// Pausing or running outside play mode also skips base.Update.
		if( !Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused )
		{
			return;
		}

		base.Update();
		if( CurrentMode == INTERACTION_MODE.Changing )
		{
			Timer += Time.deltaTime;
			// Any mode change and every hit reset Timer, so each hit restarts the window.
			if( Timer >= TimeToStop )
			{
				SetMode( INTERACTION_MODE.Inactive ); 
				transform.Find( "a_wind_mill" ).GetComponent< Animation >().Play( "a_wind_mill_idle" );
				SetMode( INTERACTION_MODE.Inactive );

				// Hard reset 
				HardReset();
				// Clears typing progress and lists the windmill for typing again.
				GAMEOBJECT_MANAGER.TypingManager.AddWorldText( this );
			}
		}
		else if( RandomIdleDelay > 0 && CurrentMode != INTERACTION_MODE.Dead )
		{
			RandomIdleDelay -= Time.deltaTime;
			if( RandomIdleDelay <= 0 )
			{
				RandomIdleDelay = UnityEngine.Random.Range( 8f, 16f );
				transform.Find( "a_wind_mill" ).GetComponent< Animation >().Play( "a_wind_mill_idle" );
			}
		}
	}

	private void INTERACTABLE_WINDMILL_OnCurrentModeChanged( INTERACTION_MODE new_mode, INTERACTION_MODE previous_mode )
	{
		// Resets the shared timer on every mode change, including the change to Changing.
		Timer = 0;
		if( new_mode == INTERACTION_MODE.WordComplete )
		{
			var go = Instantiate( Resources.Load( "Effects/fx_puzzle_wind_blow" ) ) as GameObject;
			EFFECT_WIND_BLOWING script = go.GetComponent< EFFECT_WIND_BLOWING >();

			script.StartPosition = GAMEOBJECT_MANAGER.Player.transform.position;
			Vector3 direction = transform.position - GAMEOBJECT_MANAGER.Player.transform.position;
			// Flattened to the horizontal plane so the effect blows level.
			direction.y = 0;
			direction.Normalize();
			script.Direction = direction;
		}
	}

	private bool IsComplete()
	{
		// Starts as true, so a windmill with no siblings completes on its first hit.
		bool it_is_complete = true;
		foreach( var item in SiblingsArray )
		{
			if( item.CurrentMode != INTERACTION_MODE.Changing || item.LatestEffectHit != LatestEffectHit )
			{
				it_is_complete = false;
				break;
			}
		}

		return it_is_complete;
	}
}
