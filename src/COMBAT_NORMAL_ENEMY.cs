/*
 * Moves an enemy straight towards its target by editing its transform, at Speed units per second
 * (scaled by difficulty in Awake), while respecting the optional movement bounds.
 */
using UnityEngine;

public class COMBAT_NORMAL_ENEMY : COMBAT_ENEMY
{
    #region PUBLIC

    #region Enumerations


    #endregion // Enumerations
    #region Events


    #endregion // Events

    #endregion // PUBLIC

    #region PROTECTED

    protected override void Awake()
    {
        base.Awake();
        if (!Application.isPlaying) { return; }
        if (IsAffectedByDifficulty)
        {
            Speed *= GAMEOBJECT_MANAGER.DifficultyManager.GetEnemySpeedScaling();
        }
    }

    protected override void Update()
    {
        Vector3 direction = GetTarget() - transform.position;
        Vector3 advance = direction.normalized * Speed * Time.deltaTime;
        // The bounds are tested at the position after this frame's step, so the enemy halts at the
        // edge instead of crossing it.
        bool Inside = (MovementLimit == null) ? true : MovementLimit.bounds.Contains(transform.position + advance);
        // Within 1 unit of the target the enemy stops moving.
        bool EnemyReachedTarget = Vector3.Distance(GetTarget(), transform.position) < 1f;

        if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
        {
            return;
        } // if ()
        if (GAMEOBJECT_MANAGER.MainCamera != null && GAMEOBJECT_MANAGER.MainCamera.ItIsAnimated)
        {
            return;
        } // if ()

        base.Update();

        if (ItIsFrozen || ItIsDying)
        {
            EnemyAnimator.SetFloat("running_speed", 0f);
            return;
        }

        // A zero target, which GetTarget returns for target types it does not handle, resets the
        // rotation and leaves the enemy idle.
        if (GetTarget() == Vector3.zero)
        {
            transform.rotation = Quaternion.identity;
            EnemyAnimator.SetFloat("running_speed", 0f);
            return;
        }

        if (MovementLimit != null)
        {
            // If the enemy is already outside the bounds, it heads on a level path towards the
            // point of the bounds nearest the target. Inside is forced true so it can move back
            // in, but the enemy still faces the target itself.
            if (!MovementLimit.bounds.Contains(transform.position))
            {
                //We are out of zone!
                Vector3 closest_point = MovementLimit.bounds.ClosestPoint(GetTarget());
                direction = closest_point - transform.position;
                direction.y = 0f;
                advance = direction.normalized * Speed * Time.deltaTime;
                Inside = true;
            } // if ()
        } // if ()
        
        direction.Normalize();
        transform.LookAt(GetTarget());

        if (Inside && !EnemyReachedTarget)
        {
            transform.position += advance;
            // For a non-zero direction this equals Speed; a Speed of 2 gives a running_speed of 2.
            EnemyAnimator.SetFloat("running_speed", advance.magnitude / Time.deltaTime);
        }
        else
        {
            //Remove running animation
            EnemyAnimator.SetFloat("running_speed", 0f);
        } // if ()
    } // Update ()

    #region Members


    #endregion // Members

    #endregion // PROTECTED

    #region PRIVATE

    #region Members


    #endregion // Members

    #endregion // PRIVATE
}
