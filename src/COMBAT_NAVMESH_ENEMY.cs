/*
 * Moves an enemy with a NavMeshAgent. In Awake the agent is snapped onto the navigation mesh and
 * its speed is scaled by difficulty. Each frame it then chases the GetTarget position, or, when
 * outside the movement bounds, the point of those bounds closest to the target.
 */
using UnityEngine;

public class COMBAT_NAVMESH_ENEMY : COMBAT_ENEMY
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

        NavAgent = GetComponent<NavMeshAgent>();
        
        // Get real enemy position on navigation mesh
        NavMeshHit hitInformation;
        // Looks for the nearest navmesh point within 50 units. If none is found the agent warps to
        // its current position, which can leave it off the mesh and trigger the warning.
        NavMesh.SamplePosition(transform.position, out hitInformation, 50f, NavMesh.AllAreas);
        Vector3 navMeshPosition;

        if (hitInformation.hit)
        {
            navMeshPosition = hitInformation.position;
        }
        else
        {
            navMeshPosition = transform.position;
        }

        NavAgent.Warp(navMeshPosition);

        if (!NavAgent.isOnNavMesh)
        {
            Debug.LogWarning("Enemy not on navmesh after spawn");
        } // if ()

        if (IsAffectedByDifficulty)
        {
            NavAgent.speed *= GAMEOBJECT_MANAGER.DifficultyManager.GetEnemySpeedScaling();
        }
    }

    protected override void Update()
    {
        bool Inside = (MovementLimit == null) ? true : MovementLimit.bounds.Contains(transform.position);
        base.Update();
        // A disabled agent, as during KnockBackAfterHit, gets no destination. While paused,
        // frozen, dying or during a camera animation, the path is cleared so the agent stops.
        if (NavAgent.enabled)
        {
            if (GAMEOBJECT_MANAGER.GameController.GameIsPaused || ItIsFrozen || ItIsDying || GAMEOBJECT_MANAGER.MainCamera.ItIsAnimated)
            {
                NavAgent.ResetPath();
                EnemyAnimator.SetFloat("running_speed", NavAgent.velocity.magnitude);
                return;
            } // if ()

            if (Inside)
            {
                NavAgent.SetDestination(GetTarget());
            }
            else
            {
                NavAgent.SetDestination(MovementLimit.bounds.ClosestPoint(GetTarget()));
            } // if ()
        } // if ()

        EnemyAnimator.SetFloat("running_speed", NavAgent.velocity.magnitude);
    } // Update ()

    #region Members


    #endregion // Members


    #region SerializeField Members


    #endregion // SerializeField Members

    #endregion // PROTECTED

    #region PRIVATE

    private NavMeshAgent NavAgent;

    #region Methods


    #endregion // Methods

    #endregion // PRIVATE
}
