/*
 * Drives the limb animator. While neither aggro nor hurt, isMoving follows the AIPath navigator.
 * Hurt suspends this until the animation event RecoveredFromHurt. That event then plays Attack if
 * Aggro was called meanwhile, or Reset otherwise. Reset clears both flags.
 */
using UnityEngine;
using Pathfinding;

public class PQLimbs : MonoBehaviour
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
        // While hurt, the Attack trigger waits for RecoveredFromHurt.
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

    public void Death()
    {

    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        pathNavigator = GetComponentInParent<AIPath>();
    }

    private void Update()
    {
        if(!aggro && !hurt)
        {
            // Moving means not yet at the destination and allowed to move.
            animator.SetBool("isMoving", !pathNavigator.reachedDestination && pathNavigator.canMove);
        }
    }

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
