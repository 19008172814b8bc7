/*
 * On the scepter's attack state: the Apple King owning this animator fires while the state plays,
 * StartAttack on enter and StopAttack on exit. The king is found above the animator rather than
 * anywhere in the scene, since his duplicate is an Apple King too.
 */
using UnityEngine;

public class AKScepterAttackStateMachine : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInParent<AppleKing>().StartAttack();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInParent<AppleKing>().StopAttack();
    }
}
