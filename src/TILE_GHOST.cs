/*
 * Runs a timed stepping puzzle made of the TILE_GHOST siblings under one parent. The tile marked
 * ItIsFirst starts Active. Standing on an Active tile finishes it and activates its
 * SequenceNextElement. Finishing a tile that has no next element kills every sibling and itself,
 * and registers the puzzle as used with the tile manager layer. While a tile is Active with a
 * positive TimeToActivate, its light pillar shrinks over that many seconds, and when time runs out
 * ResetAll returns every tile to its starting state.
 */
using System.Collections.Generic;
using UnityEngine;

public class TILE_GHOST : INTERACTABLE_OBJECT
{
        /// <summary>
        /// Marks the tile that starts Active and that Reset returns to Active; finishing this tile
        /// switches the "Run" sound parameter on.
        /// </summary>
        public bool ItIsFirst;
        /// <summary>
        /// Null on the last tile, so stepping on that tile completes the puzzle.
        /// </summary>
        public TILE_GHOST SequenceNextElement;
        /// <summary>
        /// Seconds an Active tile stays live before the whole puzzle resets; zero or less disables
        /// the countdown.
        /// </summary>
        public float TimeToActivate;
        ParticleSystem ActiveParticleSystem;
        GameObject MainTile;
        GameObject LightPillar;
        /// <summary>
        /// Every other TILE_GHOST under the same parent, filled in Start.
        /// </summary>
        List<TILE_GHOST> SiblingTileArray;
        float Timer;
        bool ItWasSteppedOn;

        public override void ReactivateAfterLoad()
        {
                // Reloading puts the puzzle straight into its solved, all-Dead state.
                FinalizeAll();
        }

        protected override void Awake()
        {
                base.Awake();
                SiblingTileArray = new List<TILE_GHOST>();
                // Later children matching the same pattern replace earlier ones.
                foreach(Transform child in transform)
                {
                        if(child.name.Contains("_tile"))
                        {
                                MainTile = child.gameObject;
                        }
                        else if(child.name.Contains("_pilars"))
                        {
                                LightPillar = child.gameObject;
                        }
                        else if(child.name == "active_particle")
                        {
                                ActiveParticleSystem = child.GetComponent<ParticleSystem>();
                        }
                }
                if(MainTile == null || LightPillar == null || ActiveParticleSystem == null)
                {
                        Debug.LogError("One of the required child of TILE_GHOST is missing. From: " + name);
                }
                OnCurrentModeChanged += TILE_GHOST_OnCurrentModeChanged;
        }

        void Activate()
        {
                SetMode(INTERACTION_MODE.Active);
                LightPillar.SetActive(true);
                MainTile.SetActive(true);
                MainTile.GetComponent<Animation>().enabled = true;
                ActiveParticleSystem.Play();
        }

        void ActivateNextInLine()
        {
                // This tile is finished, and so made Inactive, before its successor is activated.
                Finish();
                if(SequenceNextElement != null)
                {
                        FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/GhostTile", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                        SequenceNextElement.Activate();
                }
                else
                {
                        FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/GhostTileValid", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                        // FinalizeAll sets every tile Dead, and the mode-change handler then runs
                        // Finish on each one.
                        FinalizeAll();
                        GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
                }
        }

        void FinalizeAll()
        {
                foreach(TILE_GHOST ghost in SiblingTileArray)
                {
                        ghost.SetMode(INTERACTION_MODE.Dead);
                }

                SetMode(INTERACTION_MODE.Dead);

                SoundParameterTransition("Run", false);
        }

        void Finish()
        {
                if(ItIsFirst)
                {
                        SoundParameterTransition("Run", true);
                }
                // The finished tile stays visible with its animation stopped, while its pillar and
                // particles go out.
                MainTile.SetActive(true);
                LightPillar.SetActive(false);
                MainTile.GetComponent<Animation>().enabled = false;
                ActiveParticleSystem.Stop();
                // Finish also runs from the Dead mode-change handler; this guard keeps a Dead tile
                // from being moved back to Inactive.
                if(CurrentMode != INTERACTION_MODE.Dead)
                {
                        SetMode(INTERACTION_MODE.Inactive);
                }
        }

        /// <summary>
        /// Any collider staying in the trigger counts as a step, but only an Active tile reacts.
        /// The tile leaves Active inside ActivateNextInLine, so one step advances the sequence
        /// once.
        /// </summary>
        void OnTriggerStay()
        {
                if(CurrentMode == INTERACTION_MODE.Active)
                {
                        ItWasSteppedOn = true;
                        ActivateNextInLine();
                }
        }

        void Reset()
        {
                // Restores the full pillar width that Update shrank.
                LightPillar.transform.localScale = Vector3.one;
                LightPillar.SetActive(ItIsFirst);
                MainTile.SetActive(ItIsFirst);
                Timer = 0;
                if(ItIsFirst)
                {
                        // Switches off the "Run" parameter that Finish turned on when this first
                        // tile was stepped on.
                        if(ItWasSteppedOn)
                        {
                                SoundParameterTransition("Run", false);
                        }
                        SetMode(INTERACTION_MODE.Active);

                        MainTile.GetComponent<Animation>().enabled = true;
                        ActiveParticleSystem.Play();
                }
                else
                {
                        SetMode(INTERACTION_MODE.Inactive);

                        MainTile.GetComponent<Animation>().enabled = false;
                        ActiveParticleSystem.Stop();
                }
                ItWasSteppedOn = false;
        }

        void ResetAll()
        {
                // Siblings are reset before this tile, because Reset only changes the tile it runs
                // on.
                foreach(TILE_GHOST ghost in SiblingTileArray)
                {
                        ghost.Reset();
                }
                Reset();
        }

        void Start()
        {
                // Gathers every other TILE_GHOST directly under the same parent; reset and
                // completion act on exactly this set.
                foreach(Transform sibling in transform.parent)
                {
                        TILE_GHOST ghost = sibling.GetComponent<TILE_GHOST>();
                        if(ghost != null && ghost != this)
                        {
                                SiblingTileArray.Add(ghost);
                        }
                }
                // Sets up the starting state: only the first tile is shown, animated and Active.
                LightPillar.SetActive(ItIsFirst);
                MainTile.SetActive(ItIsFirst);
                if(ItIsFirst)
                {
                        ActiveParticleSystem.Play();
                        MainTile.GetComponent<Animation>().enabled = true;
                        SetMode(INTERACTION_MODE.Active);
                }
                else
                {
                        ActiveParticleSystem.Stop();
                        MainTile.GetComponent<Animation>().enabled = false;
                        SetMode(INTERACTION_MODE.Inactive);
                }
        }

        void TILE_GHOST_OnCurrentModeChanged(INTERACTION_MODE new_mode, INTERACTION_MODE previous_mode)
        {
                if(new_mode == INTERACTION_MODE.Dead)
                {
                        Finish();
                }
        }

        void Update()
        {
                // The countdown stops while the game is paused; without a GameController it keeps
                // running.
                if(GAMEOBJECT_MANAGER.GameController != null)
                {
                        if(GAMEOBJECT_MANAGER.GameController.GameIsPaused)
                        {
                                return;
                        }
                }
                // Example: with TimeToActivate 4, after 1 second Timer is 1 and the pillar scale
                // is (0.75, 1, 0.75); at 4 seconds the pillar reaches zero width and ResetAll
                // restarts the puzzle from the first tile.
                if(CurrentMode == INTERACTION_MODE.Active && TimeToActivate > 0)
                {
                        Timer += Time.deltaTime;
                        LightPillar.transform.localScale = new Vector3(1 - Timer / TimeToActivate, 1, 1 - Timer / TimeToActivate);
                        if(Timer >= TimeToActivate)
                        {
                                ResetAll();
                        }
                }
        }
}
