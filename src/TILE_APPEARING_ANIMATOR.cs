/*
 * Drives a one-time reveal of a map tile. Initialize hides the tile, its decoration objects and a
 * paper overlay, then disables the component. BeginTransition wakes it, and Update steps a phase
 * machine: the paper unfolds, fades out while the tile appears, the "_Solidity" shader value of
 * the tile and then of the decorations is raised, and finally the tile and decorations are lifted
 * out of their holder hierarchy. CurrentPhase and PhaseTimer, the seconds since the current phase
 * began, are the state shared between calls. Initialize must run before BeginTransition or
 * RevealTileSkipAnimation, because both rely on the references it caches.
 */
using UnityEngine;
using System.Collections.Generic;

public class TILE_APPEARING_ANIMATOR : MonoBehaviour
{
        /// <summary>
        /// The normal path runs Starting, PaperUnfolding, TileAppearing, TileColoring,
        /// ObjectAppearing and Finishing in that order; SkipAnimation jumps straight to Finishing,
        /// and Waiting keeps Update idle.
        /// </summary>
        public enum PHASE
        {
                Waiting = 0,
                Starting,
                PaperUnfolding,
                TileAppearing,
                TileColoring,
                ObjectAppearing,
                Finishing,
                SkipAnimation,

                Count,

                None
        }

        public AnimationClip TileAnimation;
        public AnimationClip ObjectAnimation;

        /// <summary>
        /// Found under the tile; it is stopped while the tile is hidden and played when the reveal
        /// finishes. It is null when the tile has none, and every use checks for that.
        /// </summary>
        ParticleSystem ChildParticleSystem;
        PHASE CurrentPhase;
        /// <summary>
        /// Animations of the tile's decoration objects. The list stays null, not empty, when the
        /// tile has no non-null decorations, so every loop over it is null-guarded.
        /// </summary>
        List<Animation> DecorObjectArray;
        /// <summary>
        /// Toggled every frame so the phase switch runs only on alternate frames; Initialize resets
        /// it to false so the first active frame does run.
        /// </summary>
        bool FlipFlop;
        /// <summary>
        /// Scale the tile is hidden from (set to zero) and restored to during TileAppearing.
        /// </summary>
        Vector3 OriginalTileScale;
        Animation Paper;

        Animation Tile;
        /// <summary>
        /// Only its alpha is used, as a scratch value for the paper fade.
        /// </summary>
        Color PaperColor;
        NavMeshObstacle ParentNavMeshObstacle;
        /// <summary>
        /// Incremented on every unpaused frame, including the skipped ones, so phase durations are
        /// in game seconds despite the halved update rate.
        /// </summary>
        float PhaseTimer;
        /// <summary>
        /// Stays null when tiles are kept white, and every write to it checks for that.
        /// </summary>
        Material TileMaterial;
        Renderer TileRenderer;

        Renderer PaperRenderer;
        Transform TileTransform;

        /// <summary>
        /// Undoes the disabling that Initialize performs so Update runs again, and restarts the
        /// sequence from Starting.
        /// </summary>
        internal void BeginTransition()
        {
                enabled = true;
                Paper.gameObject.SetActive(true);
                Tile.gameObject.SetActive(true);
                CurrentPhase = PHASE.Starting;
        }

        /// <summary>
        /// Caches the paper, tile and decoration references and puts everything in its hidden start
        /// state. It then disables the component and deactivates paper and tile, so nothing shows
        /// or runs until BeginTransition.
        /// </summary>
        internal void Initialize(TILE_DESCRIPTION tile)
        {
                Transform paper_holder = transform.FindChild("paper_holder");

                // The obstacle sits on the paper holder's parent; its carving is switched off once
                // the paper is gone.
                ParentNavMeshObstacle = paper_holder.parent.GetComponent<NavMeshObstacle>();
                Paper = paper_holder.FindChild("tiles_creation_anim_paper").GetComponent<Animation>();
                Tile = tile.TileGameObject.GetComponent<Animation>();
                TileTransform = Tile.transform;
                TileRenderer = Tile.GetComponent<Renderer>();
                if(!GAMEOBJECT_MANAGER.TileManagerLayer.KeepTilesWhite){
                    TileMaterial = TileRenderer.material;
                }

                // Random.Range with integer bounds excludes the maximum, so the paper is turned by
                // 0, 90 or 180 degrees about Y.
                paper_holder.Rotate(new Vector3(0, Random.Range(0, 3) * 90, 0));

                if(tile.ObjectGameObjectArray != null)
                {
                        foreach(var gameobject in tile.ObjectGameObjectArray)
                        {
                                if(gameobject == null)
                                {
                                        continue;
                                }

                                // The list is created lazily, so it remains null if the array was
                                // empty or every entry was null.
                                if(DecorObjectArray == null)
                                {
                                        DecorObjectArray = new List<Animation>();
                                }

                                DecorObjectArray.Add(gameobject.GetComponent<Animation>());
                        }
                }

                if(Tile != null)
                {
                        ChildParticleSystem = TileTransform.GetComponentInChildren<ParticleSystem>();
                        // The tile is hidden twice over, with its renderer off and its scale at
                        // zero, and the real scale is saved for TileAppearing.
                        TileRenderer.enabled = false;
                        OriginalTileScale = TileTransform.localScale;
                        TileTransform.localScale = Vector3.zero;
                        if(ChildParticleSystem != null)
                        {
                                ChildParticleSystem.Stop();
                        }
                        if(!GAMEOBJECT_MANAGER.TileManagerLayer.KeepTilesWhite){
                                if(TileMaterial != null)
                                {
                                    TileMaterial.SetFloat("_Solidity", 0);
                                }
                        }
                }

                if(DecorObjectArray != null)
                {
                        foreach(var animation in DecorObjectArray)
                        {
                                Renderer[] decoration_renderers = animation.GetComponentsInChildren<Renderer>();

                                foreach(var renderer in decoration_renderers)
                                {
                                        renderer.enabled = false;
                                        // Decorations start at zero solidity so they can fade in
                                        // during ObjectAppearing.
                                        renderer.material.SetFloat("_Solidity", 0);
                                }
                                animation.gameObject.isStatic = false;
                        }
                }

                // The color is read from the paper's own material before that material is replaced
                // with paper_noalpha; the swap to "paper" happens when the unfold clip ends.
                PaperColor = Paper.GetComponentInChildren<Renderer>().material.color;
                PaperRenderer = Paper.GetComponentInChildren<Renderer>();
                PaperRenderer.material = Resources.Load("paper_noalpha", typeof(Material)) as Material;
                CurrentPhase = PHASE.Waiting;
                FlipFlop = false;

                enabled = false;
                Paper.gameObject.SetActive(false);
                Tile.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only sets the phase. The skip is acted on in the next processed Update frame, which
        /// needs the component enabled, as BeginTransition leaves it; it also overrides Waiting.
        /// </summary>
        internal void RevealTileSkipAnimation()
        {
                CurrentPhase = PHASE.SkipAnimation;
        }

        void Start()
        {
        }

        void Update()
        {
                if(GAMEOBJECT_MANAGER.GameController != null)
                {
                        if(GAMEOBJECT_MANAGER.GameController.GameIsPaused)
                        {
                                return;
                        }
                }

                // Waiting keeps the component idle. The Tile check also ends the sequence once
                // Finishing has destroyed the tile's Animation component, since a destroyed Unity
                // object compares equal to null.
                if(CurrentPhase == PHASE.Waiting || Tile == null)
                {
                        return;
                }
                PhaseTimer += Time.deltaTime;
                FlipFlop = !FlipFlop;

                // Ingore need of precity so make one loop out of two
                if(!FlipFlop)
                {
                        return;
                }

                switch(CurrentPhase)
                {
                case PHASE.Starting:
                        // Starting only launches the paper clip and resets the timer, so the
                        // clip's length sets how long PaperUnfolding lasts.
                        Paper.Play("tiles_creation_anim_paper");
                        CurrentPhase = PHASE.PaperUnfolding;
                        PhaseTimer = 0;
                        break;
                case PHASE.PaperUnfolding:
                        // Waits for the unfold clip to end, then swaps in the "paper" material,
                        // whose "_2sidedpaper_alpha" property the next phase fades.
                        if(!Paper.IsPlaying("tiles_creation_anim_paper"))
                        {
                                PaperRenderer.material = Resources.Load("paper", typeof(Material)) as Material;

                                CurrentPhase = PHASE.TileAppearing;
                                PhaseTimer = 0;
                        }
                        break;
                case PHASE.TileAppearing:
                        const float paper_start_disappearing_duration = 0.75f;
                        const float tile_start_appearing_duration = 0.25f;

                        // The paper fades over 0.75 s: at PhaseTimer 0.3 the ratio is 0.4 and the
                        // alpha 0.6, and from 0.75 s the alpha stays at 0.
                        float paper_ratio = PhaseTimer / paper_start_disappearing_duration;
                        float tile_ratio = PhaseTimer / tile_start_appearing_duration;

                        if(paper_ratio > 1)
                        {
                                paper_ratio = 1;
                        }
                        if(tile_ratio > 1)
                        {
                                tile_ratio = 1;
                        }

                        TileRenderer.enabled = true;

                        PaperColor.a = Mathf.Lerp(1, 0, paper_ratio);
                        PaperRenderer.material.SetFloat("_2sidedpaper_alpha", PaperColor.a);

                        // Scale, renderer and clip are set again on each processed frame of this
                        // phase, not only once.
                        TileTransform.localScale = OriginalTileScale;
                        Tile.Play("tiles_creation_anim_tile");

                        // After one second the paper is destroyed and nav mesh carving is switched
                        // off. The decorations are then shown at zero solidity with their own clip
                        // started, ready for the fade in ObjectAppearing.
                        if(PhaseTimer >= 1)
                        {
                                Destroy(Paper.gameObject);
                                CurrentPhase = PHASE.TileColoring;
                                PhaseTimer = 0;
                                ParentNavMeshObstacle.carving = false;
                                if(DecorObjectArray != null)
                                {
                                        foreach(var animation in DecorObjectArray)
                                        {
                                                Renderer[] decoration_renderers = animation.GetComponentsInChildren<Renderer>();

                                                foreach(var renderer in decoration_renderers)
                                                {
                                                        renderer.material.SetFloat("_Solidity", 0);
                                                        renderer.enabled = true;
                                                }
                                                animation.Play("tiles_creation_anim_objects");
                                        }
                                }
                        }
                        break;
                case PHASE.TileColoring:
                        const float tile_coloring_fade_duration = 1;
                        const float tile_appear_fade_duration = 0.5f;

                        // Tile solidity goes from 0 to 0.5 over one second: at PhaseTimer 0.5 the
                        // ratio is 0.5 and the solidity 0.25.
                        float coloring_ratio = PhaseTimer / tile_coloring_fade_duration;
                        float appear_ratio = PhaseTimer / tile_appear_fade_duration;

                        if(coloring_ratio > 1)
                        {
                                coloring_ratio = 1;
                        }
                        if(appear_ratio > tile_appear_fade_duration)
                        {
                                appear_ratio = tile_appear_fade_duration;
                        }

                        TileRenderer.enabled = true;
                        if(!GAMEOBJECT_MANAGER.TileManagerLayer.KeepTilesWhite){
                            if(TileMaterial != null) {
                                TileMaterial.SetFloat("_Solidity", coloring_ratio / 2);
                            }
                        }

                        if(PhaseTimer >= tile_coloring_fade_duration)
                        {
                                CurrentPhase = PHASE.ObjectAppearing;
                                PhaseTimer = 0;
                        }
                        break;
                case PHASE.ObjectAppearing:
                        const float object_appear_duration = 1;
                        const float object_color_duration = 2;

                        // Tile solidity continues from 0.5 and reaches 1 after half a second,
                        // because the appear ratio is capped at 0.5. Decoration solidity rises as
                        // PhaseTimer / 2 and reaches 1 at two seconds, for example 0.75 at 1.5 s.
                        float object_appear_ratio = PhaseTimer / object_appear_duration;
                        float object_color_ratio = PhaseTimer / object_color_duration;

                        if(object_appear_ratio > 0.5)
                        {
                                object_appear_ratio = 0.5f;
                        }
                        if(object_color_ratio > 1)
                        {
                                object_color_ratio = 1;
                        }

                        if(DecorObjectArray != null)
                        {
                                foreach(var animation in DecorObjectArray)
                                {
                                        Renderer[] decoration_renderers = animation.GetComponentsInChildren<Renderer>();

                                        foreach(var renderer in decoration_renderers)
                                        {
                                                renderer.material.SetFloat("_Solidity", object_color_ratio);
                                        }
                                }
                        }
                        if(!GAMEOBJECT_MANAGER.TileManagerLayer.KeepTilesWhite){
                                if(TileMaterial != null) {
                                    TileMaterial.SetFloat("_Solidity", 0.5f + object_appear_ratio);
                                }
                        }

                        // The timer is not reset here; Finishing does not read it.
                        if(PhaseTimer >= object_color_duration)
                        {
                                CurrentPhase = PHASE.Finishing;
                        }
                        break;
                case PHASE.Finishing:
                        // Parent and grandparent are captured before reparenting, because
                        // SetParent changes what TileTransform.parent returns.
                        Transform tile_parent = TileTransform.parent;
                        Transform tile_grandparent = TileTransform.parent.parent;

                        if(ChildParticleSystem != null)
                        {
                                ChildParticleSystem.Play();
                        }

                        // The tile moves up to its great-grandparent before its old ancestors are
                        // destroyed, so it is not destroyed along with them.
                        TileTransform.SetParent(TileTransform.parent.parent.parent);
                        Destroy(tile_grandparent.gameObject);
                        Destroy(tile_parent.gameObject);
                        // Only the Animation component is destroyed, and the tile object stays. No
                        // next phase is set; once this destroy completes, the Tile == null check
                        // in Update stops further runs.
                        Destroy(Tile);
                        TileTransform.localScale = Vector3.one;

                        if(DecorObjectArray != null)
                        {
                                foreach(var animation in DecorObjectArray)
                                {
                                        // The grandparent is captured before the move. Destroying
                                        // it after the decoration has left also removes the
                                        // decoration's old parent, which is the grandparent's
                                        // child.
                                        Transform decoration_grandparent = animation.transform.parent.parent;

                                        animation.transform.SetParent(animation.transform.parent.parent.parent);
                                        animation.transform.localScale = Vector3.one;
                                        Destroy(decoration_grandparent.gameObject);
                                        Destroy(animation);
                                }
                        }
                        break;
                // Shows the tile and decorations fully solid at unit scale with no fading, then
                // hands over to Finishing for the same reparenting as the animated path.
                case PHASE.SkipAnimation:
                        TileRenderer.enabled = true;
                        TileTransform.localScale = Vector3.one;
                        if(!GAMEOBJECT_MANAGER.TileManagerLayer.KeepTilesWhite){
                            if(TileMaterial != null) {
                                TileMaterial.SetFloat("_Solidity", 1);
                                }
                        }

                        if(DecorObjectArray != null)
                        {
                                foreach(var animation in DecorObjectArray)
                                {
                                        Renderer[] decoration_renderers = animation.GetComponentsInChildren<Renderer>();

                                        foreach(var renderer in decoration_renderers)
                                        {
                                                renderer.enabled = true;
                                                renderer.material.SetFloat("_Solidity", 1);
                                        }
                                        animation.transform.localScale = Vector3.one;
                                }
                        }

                        CurrentPhase = PHASE.Finishing;
                        break;

                }
        }
}
