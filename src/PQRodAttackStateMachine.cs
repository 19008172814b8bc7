/*
 * An animator state behaviour. It calls StartAttack on the scene's PineappleQueen when the state
 * is entered and StopAttack when it is left.
 */
using UnityEngine;

public class PQRodAttackStateMachine : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        FindObjectOfType<PineappleQueen>().StartAttack();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        FindObjectOfType<PineappleQueen>().StopAttack();
    }
}
