/*
 * Opens and closes a door tile in response to a REWARD_LOCK on the same object. Unlocking plays
 * the door animation forward, turns off the NavMesh obstacle and registers the door as used with
 * the tile manager layer. Locking reverses each of these steps. Awake must find both the lock and
 * the door animation before these events arrive.
 */
using UnityEngine;

public class TILE_DOOR : INTERACTABLE_OBJECT
{
        Animation DoorAnimation;
        REWARD_LOCK RewardLock;

        public override void ReactivateAfterLoad()
        {
        }

        protected override void Awake()
        {
                base.Awake();
                RewardLock = GetComponent<REWARD_LOCK>();
                // Only the first child whose name starts with "a_door" is used.
                foreach(Transform child in transform)
                {
                        if(child.name.StartsWith("a_door"))
                        {
                                DoorAnimation = child.GetComponentInChildren<Animation>();
                                break;
                        }
                }
                if(DoorAnimation == null)
                {
                        Debug.LogWarning("Could not find door in TILE_DOOR");
                }

                // These handlers are the only callers of Open and Close, so without a REWARD_LOCK
                // the door never moves.
                if(RewardLock != null)
                {
                        RewardLock.OnUnlock += RewardLock_OnUnlock;
                        RewardLock.OnLock += RewardLock_OnLock;
                }
        }

        void Close()
        {
                // Closing makes the door non-interactable and turns obstacle carving back on, so
                // navigation paths route around the door again.
                SetMode(INTERACTION_MODE.Inactive);
                GetComponent<NavMeshObstacle>().carving = true;
                GetComponent<NavMeshObstacle>().enabled = true;
                // Speed -1 starting from normalizedTime 1 plays the opening clip backward from its
                // end, which animates the door shut.
                DoorAnimation["a_door_open"].speed = -1;
                DoorAnimation["a_door_open"].normalizedTime = 1;
                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/Door", GAMEOBJECT_MANAGER.Player.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                DoorAnimation.Play();
        }

        void Open()
        {
                SetMode(INTERACTION_MODE.Active);
                GetComponent<NavMeshObstacle>().carving = false;
                GetComponent<NavMeshObstacle>().enabled = false;
                DoorAnimation["a_door_open"].speed = 1;
                DoorAnimation["a_door_open"].normalizedTime = 0;
                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/Door", GAMEOBJECT_MANAGER.Player.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                DoorAnimation.Play();
        }

        void RewardLock_OnLock()
        {
                Close();
                GAMEOBJECT_MANAGER.TileManagerLayer.RemoveUsedInteractable(UniqueIdentifier);
        }

        void RewardLock_OnUnlock()
        {
                Open();
                GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
        }
}
