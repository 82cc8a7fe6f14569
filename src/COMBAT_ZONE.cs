/*
 * Unity component base class giving combat zones an overridable player-death hook.
 */
using UnityEngine;

public class COMBAT_ZONE : MonoBehaviour
{
    protected Transform  PlayerRespawnPoint;

    /// <summary>
    /// Does nothing unless a subclass overrides it.
    /// </summary>
    public virtual void PlayerDied()
    {
    }
}
