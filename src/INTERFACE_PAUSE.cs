/*
 * Pause menu hub that switches CurrentInterface among four sibling canvases found under its parent
 * in Awake. On each OnToggle it picks the opening page by priority when the menu is active and
 * clears the page when it is not. Update closes the menu through the HUD manager when the pause
 * control is released. Quit saves, locks typing, toggles itself and then loads the configured
 * scene.
 */
using UnityEngine;

public class INTERFACE_PAUSE : INTERFACE_BASE
{
    private INTERFACE_BASE CollectiblesInterface;
    private INTERFACE_BASE MapInterface;
    private INTERFACE_BASE OptionInterface;
    private INTERFACE_BASE SkillInterface;

    /// <summary>
    /// Scene name passed to LoadScene on quit; it is public, so Unity serializes it and each
    /// instance can set it in the inspector.
    /// </summary>
    public string LoadSceneOnQuit = "Scene_main_menu";

    public void OnCollectiblesButtonClicked()
    {
        this.CurrentInterface = CollectiblesInterface;
    }

    public void OnMapButtonClicked() {
        this.CurrentInterface = MapInterface;
    }

    public void OnOptionButtonClicked()
    {
        this.CurrentInterface = OptionInterface;
    }

    public void OnQuitButtonClicked()
    {
        GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode = false;
        GAMEOBJECT_MANAGER.GameController.GameIsPaused = true;
        GAMEOBJECT_MANAGER.GameController.Save();
        GAMEOBJECT_MANAGER.TypingManager.LockTypingMode();
        this.Toggle();
        GAMEOBJECT_MANAGER.GameController.LoadScene(LoadSceneOnQuit);
    }

    public void OnResumeButtonClicked()
    {
        // Resume goes through the HUD manager rather than calling Toggle directly, the same path
        // Update uses for the pause key.
        GAMEOBJECT_MANAGER.HudManager.TogglePauseInterface();
    }

    public void OnStatsButtonClicked()
    {
        Debug.Log("Stats page is WIP");
    }

    public void OnUpgradeButtonClicked()
    {
        this.CurrentInterface = SkillInterface;
    }

    protected override void Awake()
    {
        base.Awake();
        this.SkillInterface = this.transform.parent.FindChild("SkillCanvas").GetComponent<INTERFACE_BASE>();
        this.CollectiblesInterface = this.transform.parent.FindChild("CollectiblesCanvas").GetComponent<INTERFACE_BASE>();
        this.MapInterface = this.transform.parent.FindChild("MapCanvas").GetComponent<INTERFACE_BASE>();
        this.OptionInterface = this.transform.parent.FindChild("OptionsCanvas").GetComponent<INTERFACE_BASE>();
        // Starts with no page selected; OnToggle assigns one when the menu opens.
        this.CurrentInterface = null;
    }

    private void INTERFACE_PAUSE_OnToggle()
    {
        if (ItIsActive)
        {
            // Priority order is a just-collected collectible, then unspent skill points, then new
            // unlocks, otherwise the map. For example, with 2 unassigned points and no collectible
            // feedback shown, the skill page opens.
            if (GAMEOBJECT_MANAGER.HudManager.CollectibleFeedbackIsDiplayed())
            {
                //The player has just collected a collectible
                CurrentInterface = CollectiblesInterface;
            }
            else if (GAMEOBJECT_MANAGER.SkillManager.GetUnassignedSkillPointCount() > 0)
            {
                //The player has skillpoint to assign
                CurrentInterface = SkillInterface;
            }
            else if (GAMEOBJECT_MANAGER.CollectibleManager.ItHasNewUnlock)
            {
                //The player unlocked new stuff
                CurrentInterface = CollectiblesInterface;
            }
            else
            {
                //By default
                CurrentInterface = MapInterface;
            }
        }
        else
        {
            CurrentInterface = null;
        }
    }

    private void Start()
    {
        this.gameObject.SetActive(false);  //Initialize in the pause menu, then desactivate
        OnToggle += INTERFACE_PAUSE_OnToggle;
    }

    private void Update()
    {
        // The ItIsActive guard means this path only reacts to the pause key while the menu is
        // open.
        if (ItIsActive && GAMEOBJECT_MANAGER.ControlsManager.IsControlJustReleased(CONTROL_NAME.PauseMenu))
        {
            GAMEOBJECT_MANAGER.HudManager.TogglePauseInterface();
        }
    }
}
