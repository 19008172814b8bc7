/*
 * When the recovery animator state is left, it tells the scene's PineappleQueen that the attack
 * recovery is over.
 */
using UnityEngine;

public class PQRodRecoveryStateMachine : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        FindObjectOfType<PineappleQueen>().RecoveredFromAttack();
    }
}
