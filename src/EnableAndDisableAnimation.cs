/*
 * Turns the Animator on at each pool spawn and off when AnimationCompleted is invoked, leaving the
 * last pose in place.
 */
using UnityEngine;

public class EnableAndDisableAnimation : MonoBehaviour
{
    Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void OnSpawned()
    {
        animator.enabled = true;
    }

    void AnimationCompleted()
    {
        animator.enabled = false;
    }
}
