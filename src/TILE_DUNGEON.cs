/*
 * Links a map tile to a dungeon: when the player touches it, the linked scene is loaded with the
 * linked spawn point set. An optional map icon is shown once the tile is revealed, active in the
 * hierarchy and the player's knowledge level is at least one, and it takes a finished-dungeon
 * sprite once that dungeon is completed. Awake subscribes to reveal, layer and skill events that
 * re-check the icon, and Start switches off the player-interest component for completed dungeons.
 */
using UnityEngine;

public class TILE_DUNGEON : INTERACTABLE_OBJECT
{
        public COMPLETABLE_DUNGEON Dungeon;
        public string LinkedDungeonName;
        public string LinkedSpawnPoint;
        public GameObject MapIcon;
        /// <summary>
        /// Minimum knowledge level needed for the map icon to appear.
        /// </summary>
        private int MapIconKnowledgeLevel = 1;

        protected override void Awake()
        {
                base.Awake();
                // Outside play mode only the base Awake runs, so no handlers are registered and no
                // icon is looked up.
                if(!Application.isPlaying)
                {
                        return;
                }
                OnItIsRevealedChanged += TILE_DUNGEON_OnItIsRevealedChanged;
                GAMEOBJECT_MANAGER.TileManagerLayer.OnLayerRevealed += TileManagerLayer_OnLayerRevealed;

                // A child named MapIcon_chapter, when present, replaces whatever MapIcon was
                // assigned.
                Transform map_icon = transform.FindChild("MapIcon_chapter");
                if(map_icon != null)
                {
                        MapIcon = map_icon.gameObject;
                        UpdateMapIcon();
                }
                GAMEOBJECT_MANAGER.SkillManager.OnSkillLevelChanged += SkillManager_OnSkillLevelChanged;
        }

        void Start()
        {
                if(!Application.isPlaying)
                {
                        return;
                }
                // Completed dungeons stop being points of interest; this check runs once, at
                // start.
                if(GAMEOBJECT_MANAGER.ProfileManager.GetDungeonIsCompleted(Dungeon))
                {
                        GetComponent<PLAYER_INTEREST>().ItIsActive = false;
                }
        }

        void TileManagerLayer_OnLayerRevealed()
        {
                UpdateMapIcon();
        }

        void UpdateMapIcon()
        {
                if(MapIcon == null)
                {
                        return;
                }
                // The negated comparison means knowledge >= MapIconKnowledgeLevel, so at knowledge
                // level 0 the icon stays hidden even on a revealed tile.
                MapIcon.SetActive(ItIsRevealed && gameObject.activeInHierarchy && !(GAMEOBJECT_MANAGER.SkillManager.GetKnowledgeLevel() < MapIconKnowledgeLevel));

                // Only completed dungeons get a sprite swap, and a COMPLETABLE_DUNGEON value
                // without a case keeps its current sprite.
                if(GAMEOBJECT_MANAGER.ProfileManager.GetDungeonIsCompleted(Dungeon))
                {
                        switch(Dungeon)
                        {
                        case COMPLETABLE_DUNGEON.FireCave:
                                MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_fire_big_done");
                                break;
                        case COMPLETABLE_DUNGEON.Forest:
                                MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_forest_big_done");
                                break;
                        case COMPLETABLE_DUNGEON.WaterSpring:
                                MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_watersprings_big_done");
                                break;
                        case COMPLETABLE_DUNGEON.IceMountain:
                                MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_mountain_big_done");
                                break;
                        case COMPLETABLE_DUNGEON.LightCity:
                                MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_city_big_done");
                                break;
                        case COMPLETABLE_DUNGEON.DarkMine:
                                MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_mine_big_done");
                                break;
                        case COMPLETABLE_DUNGEON.WindIslands:
                                MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_islands_big_done");
                                break;
                        case COMPLETABLE_DUNGEON.Desert:
                                MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_desert_big_done");
                                break;
                        }
                }
        }

        void TILE_DUNGEON_OnItIsRevealedChanged(bool new_value)
        {
                UpdateMapIcon();
        }

        void OnTriggerEnter(Collider other)
        {
                if(other.CompareTag("Player"))
                {
                        // The spawn point is set on the player before the linked scene load is
                        // requested.
                        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().NextSpawnPoint = LinkedSpawnPoint;
                        GAMEOBJECT_MANAGER.GameController.LoadScene(LinkedDungeonName);
                }
        }

        /// <summary>
        /// Unlike UpdateMapIcon, this handler can only show the icon, never hide it, and it does
        /// not swap in the completed sprite.
        /// </summary>
        void SkillManager_OnSkillLevelChanged(LEVELABLE_ATTRIBUTE attribute, int new_value)
        {
                if(MapIcon == null)
                {
                        return;
                }
                if(attribute == LEVELABLE_ATTRIBUTE.Knowledge && new_value >= MapIconKnowledgeLevel && ItIsRevealed && gameObject.activeInHierarchy)
                {
                        MapIcon.SetActive(true);
                }
        }

        public override void ReactivateAfterLoad()
        {
        }
}
