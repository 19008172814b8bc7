/*
 * Drives the Apple King's body animator, the counterpart of the Pineapple Queen's PQBody: the
 * walking bool follows the king's path, and from Death on it stays set for the death shake.
 */
using UnityEngine;

public class AKBody : MonoBehaviour
{
    private Animator animator;
    private Pathfinding.AIPath pathNavigator;
    private bool performingDeath = false;

    public void Death()
    {
        performingDeath = true;
    }

    void Awake()
    {
        animator = GetComponent<Animator>();
        pathNavigator = GetComponentInParent<Pathfinding.AIPath>();
    }

    void Update()
    {
        // Walking plays while moving toward a destination not yet reached, and stays on for good
        // once Death is called.
        animator.SetBool("isMoving", ((pathNavigator.reachedDestination == false && pathNavigator.canMove == true) || performingDeath));
    }
}
