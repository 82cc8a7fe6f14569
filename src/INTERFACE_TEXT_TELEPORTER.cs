/*
 * A one-word interactable text. When it enters Changing mode, it teleports the player to the spawn
 * point picked by RequiredDungeon and then toggles the pause interface.
 */
using UnityEngine;


public class INTERFACE_TEXT_TELEPORTER : INTERACTABLE_UI_TEXT 
{
    /// <summary>
    /// Its ToString is appended to SpawnPoint_ to name the scene object to teleport to.
    /// </summary>
    public COMPLETABLE_DUNGEON RequiredDungeon;

	// Use this for initialization
    protected override void Awake()
    {
        base.Awake();

        OnCurrentModeChanged += INTERFACE_TEXT_TELEPORTER_OnCurrentModeChanged;
    }

	protected override void Start () 
    {
        base.Start();

        ChangeRenderer(true);
	}

    protected override int GetNumberOfWordsRequired()
    {
        return 1;
    }

    // Quite an evil way but...
    internal void Disable()
    {
        // Don't do a thing!
    }

    void INTERFACE_TEXT_TELEPORTER_OnCurrentModeChanged(INTERACTABLE_OBJECT.INTERACTION_MODE new_mode, INTERACTABLE_OBJECT.INTERACTION_MODE previous_mode)
    {
        if(new_mode == INTERACTABLE_OBJECT.INTERACTION_MODE.Changing)
        {
            // The spawn object is looked up by exact name on every use, and its position is passed
            // with false to the player's teleport.
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().TeleportPlayer(GameObject.Find("SpawnPoint_" + RequiredDungeon.ToString()).transform.position, false);
            GAMEOBJECT_MANAGER.HudManager.TogglePauseInterface();
        }
    }
}
