/*
 * Options panel that deletes the save through the profile manager and reveals a confirmation
 * child, which is hidden again on each OnToggle.
 */
using UnityEngine;

public class INTERFACE_OPTION_RESET : INTERFACE_BASE
{
    GameObject RemovalDone;

    public void OnResetButtonPressed()
    {
        GAMEOBJECT_MANAGER.ProfileManager.RemoveSave();
        RemovalDone.SetActive(true);
    }

    protected override void Awake()
    {
        base.Awake();
        this.RemovalDone = this.transform.FindChild("FinishedText").gameObject;
    }

    private void Start()
    {
        OnToggle += INTERFACE_OPTION_RESET_OnToggle;
        this.gameObject.SetActive(false);
    }

    private void INTERFACE_OPTION_RESET_OnToggle() {
        // Clears the confirmation so that reopening the panel doesn't show a stale message.
        RemovalDone.SetActive(false);
    }
}
