/*
 * Steers a pathfinding enemy towards a cake or a player, with periodic random detours. Each frame
 * Update advances a shared timer and FindNextMovementDestination either sends the enemy back into
 * the playing area or, after finding a target when none is active, lets StartMoveTowardsTarget set
 * the navigator destination and move direction. PickNextRandomMovement resets that timer and rolls
 * the next detour's start, length and direction.
 */
using UnityEngine;

public class MoveTowardsTarget : EnemyBehavior
{
    [Header("Move Towards Target")]
    [SerializeField] private Target target;
    [SerializeField] private Transform targetTransform;

    private enum Target
    {
        Cake,
        Player
    }

    [SerializeField] private float randomMovementDuration;
    [SerializeField] private float randomMovementDurationRange;
    [SerializeField] private float timeUntilRandomMovement;
    [SerializeField] private float timeUntilRandomMovementRange;
    /// <summary>
    /// Starting at -1 makes the first StartMoveTowardsTarget call roll new timings even if nothing
    /// else did, since timePassed 0 exceeds both -1 and -1 + -1.
    /// </summary>
    private float nextRandomMovement = -1;
    private float nextRandomMovementDuration = -1;
    private float timePassed;
    private Vector2 nextRandomDirection = new Vector2();

    private bool stopLookingForTargets = false;

    protected override void Start()
    {
        base.Start();

        if (GetComponent<PathologicalGames.PreRuntimePoolItem>())
        {
            PickNextRandomMovement();
        }
    }

    protected override void OnSpawned()
    {
        // Clears the flag set when no player was found, so a reused pooled enemy searches again.
        stopLookingForTargets = false;
        PickNextRandomMovement();

        base.OnSpawned();
    }

    protected override void Update()
    {
        base.Update();

        timePassed += Time.deltaTime;

        FindNextMovementDestination();
    }

    private void FindNextMovementDestination()
    {
        if (enemy.hasDied) { return; }

        if (OutsideOfPlayingArea())
        {
            MoveTowardsPlayingArea();
            return;
        }
        else
        {
            pathNavigator.canSearch = true;
        }

        // A target is looked up again when it was never set, was destroyed, or was deactivated.
        if (targetTransform == null || targetTransform.gameObject.activeInHierarchy == false)
        {
            FindTarget();
        }

        if (targetTransform)
        {
            StartMoveTowardsTarget();
        }
    }

    private void FindTarget()
    {
        if (stopLookingForTargets)
        {
            return;
        }

        if (target == Target.Cake)
        {
            targetTransform = FindObjectOfType<Cake>().transform;
        }
        else if (target == Target.Player)
        {
            PlayerController[] players = FindObjectsOfType<PlayerController>();

            if (players.Length == 0)
            {
                targetTransform = null;
                // With no players present the enemy stops searching until its next spawn.
                stopLookingForTargets = true;
            }
            else if (players.Length == 1)
            {
                targetTransform = players[0].transform;
            }
            else
            {
                // Picks index 0 or 1, so only the first two players can be chosen.
                int random = UnityEngine.Random.Range(0, 2);

                targetTransform = players[random].transform;
            }
        }
    }

    private void StartMoveTowardsTarget()
    {
        // Phases since the last roll: chase until nextRandomMovement, wander for
        // nextRandomMovementDuration, then roll again and chase. With timings rolled as 5 and 2,
        // the enemy chases for 5 s, wanders from 5 s to 7 s, and re-rolls after 7 s.
        if (timePassed > nextRandomMovement)
        {
            if (timePassed > nextRandomMovement + nextRandomMovementDuration)
            {
                PickNextRandomMovement();

                pathNavigator.destination = new Vector3(targetTransform.position.x, targetTransform.position.y - 0.5f, targetTransform.position.z);
                GetComponent<Pathfinding.RVO.RVOController>().priority = 0.5f;
            }
            else
            {
                GetComponent<Pathfinding.RVO.RVOController>().priority = 0.9f;
                // The wander destination is a point 100 units from the world origin along the
                // random direction, with z of 0.
                pathNavigator.destination = nextRandomDirection * 100;
            }
        }
        else
        {
            GetComponent<Pathfinding.RVO.RVOController>().priority = 0.5f;
            pathNavigator.destination = new Vector3(targetTransform.position.x, targetTransform.position.y - 0.5f, targetTransform.position.z);
        }

        // Update enemy's move direction
        enemy.moveDirection = (pathNavigator.destination - transform.position).normalized;
    }

    private void PickNextRandomMovement()
    {
        timePassed = 0;

        // Each value is its base plus a uniform offset within plus or minus its range;
        // timeUntilRandomMovement 5 with range 1 gives 4 to 6 seconds.
        nextRandomMovement = timeUntilRandomMovement + Random.Range(-timeUntilRandomMovementRange, timeUntilRandomMovementRange);
        nextRandomMovementDuration = randomMovementDuration + Random.Range(-randomMovementDurationRange, randomMovementDurationRange);
        nextRandomDirection = new Vector2(Random.Range(-1, 1f), Random.Range(-1, 1f)).normalized;
    }
}
