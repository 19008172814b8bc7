/*
 * Drives the Apple King's scepter animator, which plays the part of the Pineapple Queen's rod.
 * PointScepter (Attack trigger) starts the aimed attack: the attack state's
 * AKScepterAttackStateMachine lets the king fire while it plays, and the recovery state's
 * AKScepterRecoveryStateMachine sends him back to moving. CastSpell (CastSpell trigger) is the
 * raised pose of his duplication and orb volleys, Reset (Reset trigger) returns it to rest and
 * Death (Dead trigger) plays its death.
 */
using UnityEngine;

public class AKScepter : MonoBehaviour
{
    public void PointScepter()
    {
        GetComponent<Animator>().SetTrigger("Attack");
    }

    public void CastSpell()
    {
        GetComponent<Animator>().SetTrigger("CastSpell");
    }

    public void Reset()
    {
        GetComponent<Animator>().SetTrigger("Reset");
    }

    public void Death()
    {
        GetComponent<Animator>().SetTrigger("Dead");
    }
}
