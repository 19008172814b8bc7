/*
 * On the scepter's recovery state: when it ends, the Apple King owning this animator is told
 * (RecoveredFromAttack), so he picks a new target and moves again.
 */
using UnityEngine;

public class AKScepterRecoveryStateMachine : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInParent<AppleKing>().RecoveredFromAttack();
    }
}
