/*
 * Drives the Apple King's limb animator, the counterpart of the Pineapple Queen's PQLimbs: the
 * isMoving bool while the king walks along a path, the Attack trigger when he turns aggressive, the
 * Reset trigger back to rest and the Hurt trigger. While hurt, a pose asked for is held back until
 * the hurt clip's RecoveredFromHurt event applies it.
 */
using UnityEngine;
using Pathfinding;

public class AKLimbs : MonoBehaviour
{
    private Animator animator;
    private AIPath pathNavigator;

    private bool aggro;
    private bool hurt;

    public void Hurt()
    {
        animator.SetTrigger("Hurt");
        hurt = true;
    }

    public void Aggro()
    {
        // While hurt the attack trigger is held back; RecoveredFromHurt applies it once the hurt
        // animation ends.
        if(!hurt)
        {
            animator.SetTrigger("Attack");
        }

        aggro = true;
    }

    public void Reset()
    {
        animator.SetTrigger("Reset");
        hurt = false;
        aggro = false;
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        pathNavigator = GetComponentInParent<AIPath>();
    }

    private void Update()
    {
        // Walking is shown only when the path has not reached its destination and movement is
        // allowed.
        if(!aggro && !hurt)
        {
            animator.SetBool("isMoving", !pathNavigator.reachedDestination && pathNavigator.canMove);
        }
    }

    /// <summary>
    /// Animation event at the end of the hurt clip; returns to attack or reset depending on aggro.
    /// </summary>
    private void RecoveredFromHurt()
    {
        if(aggro)
        {
            animator.SetTrigger("Attack");
        }
        else
        {
            animator.SetTrigger("Reset");
        }

        hurt = false;
    }
}
