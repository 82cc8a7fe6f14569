/*
 * Hides an object's renderers at setup, then shows them again while a named appearing clip plays
 * on a separate Animation. When that clip stops, it marks the interactables beneath the object as
 * revealed. Initialize must run first: it registers the clip, hides everything and wraps the
 * animated object in a new parent that holds its old pose. BeginTransition then starts the clip,
 * and Update moves through the PHASE values as each condition is met, doing nothing while the game
 * controller reports a pause. At the end the Animation component and this component are both
 * destroyed.
 */
using UnityEngine;
using TMPro;

public class INTERACTABLE_APPEARING_ANIMATOR : MonoBehaviour {
    public AnimationClip SpecialObjectAnimation;

    private string AppearingAnimationName;

    private PHASE CurrentPhase;

    private int FrameCounter;

    private GameObject Parent;

    private float PhaseTimer;

    private Animation SpecialObject;

    #region PUBLIC METHODS

    /// <summary>
    /// Restarts the sequence, and Update then waits two unpaused frames in Starting before showing
    /// any renderers. With no Animation stored, no clip plays and Displaying passes straight on to
    /// Finishing.
    /// </summary>
    internal void BeginTransition() {
        CurrentPhase = PHASE.Starting;

        FrameCounter = 0;

        if(SpecialObject != null) {
            SpecialObject.Play(AppearingAnimationName);
        }
    }

    internal void Initialize(AnimationClip appearing_animation, Animation animation) {
        // A null animation leaves every field unset, so the renderers stay visible and
        // CurrentPhase keeps its default value, Waiting.
        if(animation == null) {
            return;
        }
        Parent = new GameObject("appearing_parent");

        SpecialObject = animation;

        // GetComponentsInChildren includes this object itself, so every renderer here and below
        // stays hidden until the Starting phase ends.
        Renderer[] renderer_list = gameObject.GetComponentsInChildren<Renderer>();

        foreach (Renderer renderer in renderer_list) {
            renderer.enabled = false;
        }

        if (gameObject.GetComponent<Renderer>() != null) {
            gameObject.GetComponent<Renderer>().enabled = false;
        }

        // The clip is stored under its own name, and BeginTransition and the Displaying check use
        // that name to refer to it.
        SpecialObject.AddClip(appearing_animation, appearing_animation.name);
        AppearingAnimationName = appearing_animation.name;



        CurrentPhase = PHASE.Waiting;

        Transform animation_parent = SpecialObject.transform.parent;
        Vector3 parent_pos = SpecialObject.transform.position;
        Quaternion parent_rot = SpecialObject.transform.localRotation;
        Parent.name = SpecialObject.name + "_parent";
        // The new parent is created at the world origin and keeps that world position when
        // reparented. Placing the object at world zero next therefore gives it a zero local
        // offset, and moving the parent afterwards carries the object back to its old position.
        Parent.transform.parent = animation_parent;
        SpecialObject.transform.parent = Parent.transform;
        SpecialObject.transform.position = Vector3.zero;
        SpecialObject.transform.rotation = Quaternion.identity;
        Parent.transform.position = parent_pos;
        Parent.transform.rotation = parent_rot;
        // The parent takes a 90-degree turn about X, and the object then gets a -90-degree X turn
        // applied to its world rotation.
        Parent.transform.rotation *= Quaternion.Euler(90, 0, 0);
        SpecialObject.transform.rotation *= Quaternion.Euler(-90, 0, 0);
    }

    #endregion PUBLIC METHODS

    #region MONOBEHAVIOUR METHODS

    void Start ()
    {

	}
	
	void Update ()
    {
        // Won't begin any animation until the game is unpaused
        if(GAMEOBJECT_MANAGER.GameController != null) {
            if (GAMEOBJECT_MANAGER.GameController.GameIsPaused) {
                return;
            }
        }

        PhaseTimer += Time.deltaTime;

        switch (CurrentPhase) {
            case PHASE.Waiting: {
                // Do Nothing
            } break;
            
            case PHASE.Starting: {
                ++FrameCounter;
                // FrameCounter counts unpaused Update calls after BeginTransition, so the
                // renderers reappear on the second such call.
                if(FrameCounter >= 2) {
                    Renderer[] renderer_list = gameObject.GetComponentsInChildren<Renderer>();

                    CurrentPhase = PHASE.Displaying;
                    
                    foreach (Renderer renderer in renderer_list) {
                        // Renderers that carry a TextMeshPro stay hidden here.
                        if(renderer.GetComponent<TextMeshPro>() == null) {
                            renderer.enabled = true;
                        }
                    }

                    if (gameObject.GetComponent<Renderer>() != null) {
                        gameObject.GetComponent<Renderer>().enabled = true;
                    }

                }
            } break;

            case PHASE.Displaying: {
                // The phase also ends when SpecialObject is null, so a missing Animation never
                // stalls the sequence in Displaying.
                if(SpecialObject == null || !SpecialObject.IsPlaying(AppearingAnimationName)) {
                    CurrentPhase = PHASE.Finishing;
                }
            } break;

            case PHASE.Finishing: {

                // The true argument includes inactive children. GetComponentsInChildren also
                // returns this object's own INTERACTABLE_OBJECT, so that one is marked in the loop
                // as well as below.
                INTERACTABLE_OBJECT[] subobject_array = gameObject.GetComponentsInChildren<INTERACTABLE_OBJECT>(true);
                INTERACTABLE_OBJECT parent_object = gameObject.GetComponent<INTERACTABLE_OBJECT>();

                foreach(INTERACTABLE_OBJECT subobject in subobject_array) {
                    INTERACTABLE_WORLD_TEXT text = subobject.GetComponent<INTERACTABLE_WORLD_TEXT>();
                    subobject.ItIsRevealed = true;

                    if (text != null) {
                        text.ChangeRenderer(false);
                    }
                }

                if(parent_object) {
                    parent_object.ItIsRevealed = true;
                }
                    // Destroying SpecialObject removes the Animation component, not the GameObject
                    // it sits on.
                    Destroy(SpecialObject);
                CurrentPhase = PHASE.Done;
            } break;

            case PHASE.Done: {
                // Runs one unpaused frame after Finishing; the scale is reset before the component
                // removes itself, which ends these Update calls for good.
                transform.localScale = Vector3.one;
                Destroy(this);
            } break;

            default: break;
        }
	}

    #endregion MONOBEHAVIOUR METHODS

    private enum PHASE {
        Waiting,
        Starting,
        Displaying,
        Finishing,
        Done
    }
}
