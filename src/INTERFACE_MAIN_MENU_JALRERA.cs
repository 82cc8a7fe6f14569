/*
 * Runs the main menu, whose buttons start the game in one of three ways: arena, continue or new
 * game. Each way allows pausing, sets the arena flag, unpauses, unlocks typing and then asks the
 * game controller for a scene. Start does the reverse while the menu is showing, so pausing is
 * disallowed and typing is locked. Awake finds the options canvas beside this menu and the profile
 * manager by tag, then activates every object under the shared parent.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class INTERFACE_MAIN_MENU_JALRERA : INTERFACE_BASE
{
    private INTERFACE_BASE OptionInterface;
    /// <summary>
    /// Found by tag in Awake and used only for Save and RemoveSave; the other profile calls go
    /// through GAMEOBJECT_MANAGER.ProfileManager.
    /// </summary>
    private PLAYER_PROFILE_MANAGER ProfileManager;

    public string FirstSceneName = "Scene_Museum_2";
    public string ArenaSceneName = "Scene_Arena_Halloween";

    public void OnArenaGameButtonClicked()
    {
        // All flags are set before the scene load is requested.
        GAMEOBJECT_MANAGER.HudManager.PauseIsAllowed = true;
        GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode = true;
        GAMEOBJECT_MANAGER.GameController.GameIsPaused = false;
        GAMEOBJECT_MANAGER.TypingManager.UnlockTypingMode();
        GAMEOBJECT_MANAGER.GameController.LoadScene(ArenaSceneName);
    }
    public void OnContinueButtonClicked()
    {
        ProfileManager.Save();
        // With the tutorial unfinished, Continue acts as New Game, which removes the save that was
        // just written.
        if (!GAMEOBJECT_MANAGER.ProfileManager.GetTutorialIsComplete())
        {
            OnNewGameButtonClicked();
        } else
        {
            GAMEOBJECT_MANAGER.HudManager.PauseIsAllowed = true;
            GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode = false;
            GAMEOBJECT_MANAGER.GameController.GameIsPaused = false;
            GAMEOBJECT_MANAGER.TypingManager.UnlockTypingMode();
            GAMEOBJECT_MANAGER.GameController.ResumeLastScene();
        }
    }
    public void OnNewGameButtonClicked()
    {
        // Clears the stored progress before the first scene loads, so the run starts fresh.
        ProfileManager.RemoveSave();
        GAMEOBJECT_MANAGER.HudManager.PauseIsAllowed = true;
        GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode = false;
        GAMEOBJECT_MANAGER.GameController.GameIsPaused = false;
        GAMEOBJECT_MANAGER.TypingManager.UnlockTypingMode();
        GAMEOBJECT_MANAGER.GameController.LoadScene(FirstSceneName);
    }
    public void OnOptionsButtonClicked()
    {
        // Hides the menu and hands control to the options canvas found in Awake.
        this.gameObject.SetActive(false);
        this.CurrentInterface = OptionInterface;
    }
    public void OnQuitButtonClicked()
    {
        Application.Quit();
    }

    protected override void Awake()
    {
        base.Awake();
        this.OptionInterface = this.transform.parent.FindChild("OptionsCanvas").GetComponent<INTERFACE_BASE>();
        this.ProfileManager = GameObject.FindGameObjectWithTag("ProfileManager").GetComponent<PLAYER_PROFILE_MANAGER>();
        base.OnToggle += INTERFACE_MAIN_MENU_JALRERA_OnToggle;
        // Activates every sibling under the shared parent, this menu and the options canvas
        // included.
        foreach (Transform child in this.transform.parent) {
            child.gameObject.SetActive(true);
        }
    }

    private void INTERFACE_MAIN_MENU_JALRERA_OnToggle() {
        // Clears CurrentInterface only when the toggle leaves the menu active, not when it hides
        // it.
        if (ItIsActive == true) {
            this.CurrentInterface = null;
        }
    }

    private void Start ()
    {
        GAMEOBJECT_MANAGER.HudManager.PauseIsAllowed = false;
        GAMEOBJECT_MANAGER.GameController.GameIsPaused = false;
        GAMEOBJECT_MANAGER.TypingManager.LockTypingMode();
    }
}
