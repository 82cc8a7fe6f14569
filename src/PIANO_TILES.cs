/*
 * Drives one colour tile in a group of sibling tiles under the same parent, animating the diffuse
 * colour and environment multiplier of the renderer's second material. Stepping on a normal tile
 * toggles it between inactive and active over TimeToChange seconds, and a reset tile sends every
 * active sibling back to inactive. When a transition ends with every non-reset sibling active, all
 * siblings are set Dead. The Dead handler then blends each of them to the finished look, followed
 * by one brightness pulse. PianoState, ChangeTimer and the Base/Target pairs are shared by Update,
 * StartChanging and the mode handler, and must stay consistent.
 */
using UnityEngine;
using System.Collections.Generic;


public class PIANO_TILES : INTERACTABLE_OBJECT {
    /// <summary>
    /// Final colour applied after the group is solved, and after loading a solved group.
    /// </summary>
    public Color FinishedColor = new Color(0.149f, 0.792f, 0.682f, 1.0f);
    public Color ActiveColor;
    public Color InactiveColor;
    public Color ResetColor;

    /// <summary>
    /// Seconds one colour blend takes; ChangeTimer counts from 0 up to this value.
    /// </summary>
    public float TimeToChange = 0.5f;
    /// <summary>
    /// Total length of the finished pulse: half rising, half falling.
    /// </summary>
    public float ColorPulseTime;

    public float FinishedEnvMultiplier = 2.5f;
    public bool DEBUG_UpdateColors;
    public bool ItIsResetTile;

    public string RewardName;

    public float ResetEnvMultiplier;
    public float ActiveEnvMultiplier;
    public float InactiveEnvMultiplier;

    /// <summary>
    /// Factor on the finished multiplier at the pulse peak, e.g. 2.5 × 2.5 gives 6.25.
    /// </summary>
    public float PulseIntensity = 2.5f;

    /// <summary>
    /// Equal to or above TimeToChange means no blend is running.
    /// </summary>
    private float ChangeTimer;
    private Color CurrentColor;
    private Color BaseColor;
    private Color TargetColor;

    private float CurrentEnvMultiplier;
    private float BaseEnvMultiplier;
    private float TargetEnvMultiplier;

    private float ColorPulseTimer;
    private bool ItDoesPulseColors;

    private MeshRenderer PaperTileRenderer;

    private PIANO_STATE PianoState;

    /// <summary>
    /// Every PIANO_TILES child of this tile's parent, including this tile and any reset tile.
    /// </summary>
    private List<PIANO_TILES> SiblingsArray;

    #region PUBLIC METHODS

    /// <summary>
    /// Writes the final material values at once and marks the tile Dead; a reset tile keeps its
    /// reset look rather than the finished one.
    /// </summary>
    public override void ReactivateAfterLoad() {
        if (ItIsResetTile) {
            PaperTileRenderer.materials[1].SetColor("_Diffusecolor", ResetColor);
            PaperTileRenderer.materials[1].SetFloat("_Envmultiplier", ResetEnvMultiplier);
        } else {
            PaperTileRenderer.materials[1].SetColor("_Diffusecolor", FinishedColor);
            PaperTileRenderer.materials[1].SetFloat("_Envmultiplier", FinishedEnvMultiplier);
        }

        SetMode(INTERACTION_MODE.Dead, true);
    }

    /// <summary>
    /// Sends only tiles that are active or heading to active back toward inactive. Tiles already
    /// inactive or turning inactive, and the reset tile itself, are left alone.
    /// </summary>
    public void Reset() {
        if (PianoState == PIANO_STATE.Reset) {
            return;
        }

        if (PianoState == PIANO_STATE.InactiveToActive || PianoState == PIANO_STATE.Active) {
            StartChanging();
        }
    }

    #endregion PUBLIC METHODS

    #region MONOBEHAVIOUR METHODS

    protected override void Awake() {
        base.Awake();

        if (ItIsResetTile) {
            PianoState = PIANO_STATE.Reset;
        } else {
            PianoState = PIANO_STATE.Inactive;
        }

        // Starting at the end value keeps Update from blending before the first trigger.
        ChangeTimer = TimeToChange;

        // Dead mode is how completion reaches every sibling, so the finished animation starts
        // here.
        OnCurrentModeChanged += new CurrentModeChangedHandler(PIANO_TILES_OnCurrentModeChanged);
    }

    void OnTriggerEnter(Collider other) {
        if (CurrentMode == INTERACTION_MODE.Dead) {
            return;
        }

        // A reset tile does nothing once the group is complete. Otherwise it stops the "Run" sound
        // parameter if any tile was active, then resets all siblings.
        if (ItIsResetTile) {
            if (!CheckCompletion()) {
                if (CountCompletion() > 0) {
                    SoundParameterTransition("Run", false);
                }

                foreach (PIANO_TILES tile in SiblingsArray) {
                    tile.Reset();
                }
            }
        } else {
            int active_count = CountCompletion();

            // "Run" starts when the first tile lights up and stops when the only active tile (this
            // one) is turned off.
            if (active_count == 0 && PianoState == PIANO_STATE.Inactive) {
                SoundParameterTransition("Run", true);
            } else if (active_count == 1 && PianoState == PIANO_STATE.Active) {
                SoundParameterTransition("Run", false);
            }

            FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/WaterTile", this.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

            StartChanging();
        }
    }

    void PIANO_TILES_OnCurrentModeChanged(INTERACTION_MODE new_mode, INTERACTION_MODE previous_mode) {
        if (new_mode == INTERACTION_MODE.Dead) {
            // Restarting the timer makes Update blend from the active to the finished look.
            ChangeTimer = 0;

            BaseColor = ActiveColor;
            BaseEnvMultiplier = ActiveEnvMultiplier;

            TargetColor = FinishedColor;
            TargetEnvMultiplier = FinishedEnvMultiplier;

            PianoState = PIANO_STATE.Finished;
            GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
        }
    }

    void Start() {
        PaperTileRenderer = GetComponent<MeshRenderer>();

        SiblingsArray = new List<PIANO_TILES>();

        // Without a game controller the sibling list stays empty and no material values are set.
        if (GAMEOBJECT_MANAGER.GameController == null) {
            return;
        }

        foreach (Transform child in transform.parent) {
            PIANO_TILES piano = child.GetComponent<PIANO_TILES>();

            if (piano != null) {
                SiblingsArray.Add(piano);
            }
        }

        CurrentColor = InactiveColor;
        CurrentEnvMultiplier = InactiveEnvMultiplier;

        // A reset tile starts and stays at its reset values; Update skips it while its state is
        // Reset.
        if (ItIsResetTile) {
            TargetEnvMultiplier = ResetEnvMultiplier;
            TargetColor = ResetColor;
            CurrentEnvMultiplier = ResetEnvMultiplier;
            CurrentColor = ResetColor;

            ChangeTimer = TimeToChange;

            PaperTileRenderer.materials[1].SetColor("_Diffusecolor", ResetColor);
            PaperTileRenderer.materials[1].SetFloat("_Envmultiplier", ResetEnvMultiplier);
        } else {
            PaperTileRenderer.materials[1].SetColor("_Diffusecolor", InactiveColor);
            PaperTileRenderer.materials[1].SetFloat("_Envmultiplier", InactiveEnvMultiplier);
        }
    }

    void Update() {
        if (GAMEOBJECT_MANAGER.GameController != null) {
            if (GAMEOBJECT_MANAGER.GameController.GameIsPaused) {
                return;
            }
        }

        // Reset tiles never blend or pulse until they become Finished.
        if (PianoState == PIANO_TILES.PIANO_STATE.Reset || !Application.isPlaying) {
            return;
        }

        if (ChangeTimer < TimeToChange) {
            ChangeTimer += Time.deltaTime;
            // Fraction of the blend, e.g. 0.2 of 0.5 seconds gives 0.4 toward the target.
            float lerp_amount = ChangeTimer / TimeToChange;

            CurrentColor = Color.Lerp(BaseColor, TargetColor, lerp_amount);
            CurrentEnvMultiplier = Mathf.Lerp(BaseEnvMultiplier, TargetEnvMultiplier, lerp_amount);
            ApplyMaterialValues();

            // Snaps to the exact target so a frame overshoot leaves no partial value.
            if (ChangeTimer >= TimeToChange) {
                CurrentColor = TargetColor;
                CurrentEnvMultiplier = TargetEnvMultiplier;
                ApplyMaterialValues();

                // A finished tile only starts its pulse; it does not re-check completion.
                if (PianoState == PIANO_TILES.PIANO_STATE.Finished) {
                    ItDoesPulseColors = true;
                    ColorPulseTimer = 0f;
                } else {
                    if (PianoState == PIANO_TILES.PIANO_STATE.InactiveToActive) {
                        PianoState = PIANO_TILES.PIANO_STATE.Active;
                    } else if (PianoState == PIANO_TILES.PIANO_STATE.ActiveToInactive) {
                        PianoState = PIANO_TILES.PIANO_STATE.Inactive;
                    } else {
                        Debug.LogError("Updating change timer on non changing piano tiles");
                    }

                    // Completion is checked only when a transition lands, so a tile still turning
                    // active does not yet trigger it from its own Update.
                    if (CheckCompletion()) {
                        foreach (PIANO_TILES piano in SiblingsArray) {
                            piano.SetMode(INTERACTION_MODE.Dead, false);
                        }

						FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/WaterTileValid", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

                        SoundParameterTransition("Run", false);
                    }
                }
            }
        }

        // Overwrites this frame's blended values with fixed per-state values. Both transitional
        // states and Finished fall to the last branch.
        if (DEBUG_UpdateColors) {
            if (ItIsResetTile) {
                PaperTileRenderer.materials[1].SetColor("_Diffusecolor", ResetColor);
                PaperTileRenderer.materials[1].SetFloat("_Envmultiplier", ResetEnvMultiplier);
            } else if (PianoState == PIANO_TILES.PIANO_STATE.Active) {
                PaperTileRenderer.materials[1].SetColor("_Diffusecolor", ActiveColor);
                PaperTileRenderer.materials[1].SetFloat("_Envmultiplier", ActiveEnvMultiplier);
            } else if (PianoState == PIANO_TILES.PIANO_STATE.Inactive) {
                PaperTileRenderer.materials[1].SetColor("_Diffusecolor", InactiveColor);
                PaperTileRenderer.materials[1].SetFloat("_Envmultiplier", InactiveEnvMultiplier);
            } else {
                PaperTileRenderer.materials[1].SetColor("_Diffusecolor", FinishedColor);
                PaperTileRenderer.materials[1].SetFloat("_Envmultiplier", FinishedEnvMultiplier);
            }
        }

        if (ItDoesPulseColors) {
            float lerp_amount = ColorPulseTime / 2f;
            ColorPulseTimer += Time.deltaTime;

            // Rising half: e.g. ColorPulseTime 1 means 0.5 s from the finished multiplier up to
            // the peak.
            if (ColorPulseTimer <= lerp_amount) {
                lerp_amount = ColorPulseTimer / lerp_amount;

                if (ChangeTimer < TimeToChange) {
                    CurrentEnvMultiplier = Mathf.Lerp(BaseEnvMultiplier, TargetEnvMultiplier * PulseIntensity, lerp_amount);
                } else {
                    CurrentEnvMultiplier = Mathf.Lerp(TargetEnvMultiplier, TargetEnvMultiplier * PulseIntensity, lerp_amount);
                }
            } else if (ColorPulseTimer <= ColorPulseTime) {
                // Falling half maps the time from ColorPulseTime/2 to ColorPulseTime back onto
                // 0..1.
                lerp_amount = (ColorPulseTimer - (ColorPulseTime / 2f)) / (ColorPulseTime / 2f);
                CurrentEnvMultiplier = Mathf.Lerp(TargetEnvMultiplier * PulseIntensity, TargetEnvMultiplier, lerp_amount);
            } else {
                ItDoesPulseColors = false;
            }

            ApplyMaterialValues();
        }
    }

    #endregion MONOBEHAVIOUR METHODS

    #region PRIVATE METHODS

    /// <summary>
    /// Only this method and Update's own snapping push CurrentColor and CurrentEnvMultiplier to the
    /// material.
    /// </summary>
    private void ApplyMaterialValues() {
        if (GAMEOBJECT_MANAGER.GameController == null) {
            return;
        }

        PaperTileRenderer.materials[1].SetColor("_Diffusecolor", CurrentColor);
        PaperTileRenderer.materials[1].SetFloat("_Envmultiplier", CurrentEnvMultiplier);
    }

    /// <summary>
    /// True unless some non-reset sibling is inactive or turning inactive, so tiles still turning
    /// active count as complete.
    /// </summary>
    private bool CheckCompletion() {
        bool ret_value = true;

        foreach (PIANO_TILES piano in SiblingsArray) {
            if (piano.ItIsResetTile) {
                continue;
            }

            if (piano.PianoState == PIANO_STATE.ActiveToInactive || piano.PianoState == PIANO_STATE.Inactive) {
                ret_value = false;
                break;
            }
        }

        return ret_value;
    }

    /// <summary>
    /// Counts non-reset siblings that are active or turning active, including this tile.
    /// </summary>
    private int CountCompletion() {
        int ret_value = 0;

        foreach (PIANO_TILES piano in SiblingsArray) {
            if (piano.ItIsResetTile) {
                continue;
            }

            if (piano.PianoState == PIANO_STATE.InactiveToActive || piano.PianoState == PIANO_STATE.Active) {
                ++ret_value;
            }
        }

        return ret_value;
    }

    private void StartChanging() {
        if (PianoState == PIANO_STATE.Reset || PianoState == PIANO_STATE.Finished) {
            Debug.LogError("trying to change a reset/finished piano tile");
        }

        // A tile mid-blend is reversed. Its state is flipped to the end it was heading for, and
        // the timer is mirrored so the colour continues from where it is. E.g. with 0.5 s and a
        // timer of 0.2 while turning active, the timer becomes 0.3 on an active-to-inactive blend,
        // still 40% toward active.
        if (PianoState == PIANO_STATE.ActiveToInactive || PianoState == PIANO_STATE.InactiveToActive) {
            if (PianoState == PIANO_STATE.ActiveToInactive) {
                PianoState = PIANO_STATE.Inactive;
            } else {
                PianoState = PIANO_STATE.Active;
            }
            ChangeTimer = TimeToChange - ChangeTimer;
        } else {
            ChangeTimer = 0;
        }

        // Any non-active state, including the Inactive left by the reversal above, blends toward
        // active.
        if (PianoState == PIANO_STATE.Active) {
            BaseColor = ActiveColor;
            BaseEnvMultiplier = ActiveEnvMultiplier;

            TargetColor = InactiveColor;
            TargetEnvMultiplier = InactiveEnvMultiplier;

            PianoState = PIANO_STATE.ActiveToInactive;
        } else {
            BaseColor = InactiveColor;
            BaseEnvMultiplier = InactiveEnvMultiplier;

            TargetColor = ActiveColor;
            TargetEnvMultiplier = ActiveEnvMultiplier;

            PianoState = PIANO_STATE.InactiveToActive;
        }
    }

    /// <summary>
    /// Tile lifecycle. Reset marks the reset tile, the two arrow states are blends in progress, and
    /// Finished follows completion.
    /// </summary>
    private enum PIANO_STATE {
        Reset = 0,
        Inactive,
        InactiveToActive,
        Active,
        ActiveToInactive,
        Finished,
        Count,
        None
    }

    #endregion PRIVATE METHODS
}
