/*
 * Drives the Apple King's face animator, the counterpart of the Pineapple Queen's PQFace. Once
 * StartBehavior has run it turns the face to one of four directions (Left, Right, Up, Down
 * triggers) toward the king's target, keeping the current direction near a diagonal. The king sets
 * the Aggro and Attack bools through SetAKFaceAggro, SetAKFaceAttack and SetAKFaceIdle, and the
 * Hurt and Dead triggers through SetHurt and Death. A hurt face stops turning until the hurt clip's
 * HurtFinished event.
 */
using UnityEngine;

/// <summary>
/// Each frame Update does nothing until StartBehavior has set the started flag, then checks the
/// king's target. With no target it clears the Aggro and Attack bools and fires Down once. With a
/// target, and while not hurt, LookAtTarget picks a direction from the sign and size of the
/// direction vector's parts. It keeps a 0.05 margin around each diagonal so the face does not
/// flicker there. A trigger fires only when the direction changes or a forced refire is pending
/// after a hurt clip.
/// </summary>
public class AKFace : MonoBehaviour
{
    private Animator animator;
    private AppleKing appleKing;
    /// <summary>
    /// Set by StartBehavior and cleared by Death; while false, Update sends no triggers or bools at
    /// all.
    /// </summary>
    private bool started;
    /// <summary>
    /// Set by SetHurt and cleared only by HurtFinished; until that event fires, the face keeps its
    /// last direction.
    /// </summary>
    private bool hurt;
    /// <summary>
    /// Makes the next LookAtTarget fire its trigger even if the chosen direction equals
    /// faceDirection.
    /// </summary>
    private bool forceDirectionTrigger;

    private enum FaceDirection
    {
        Left,
        Right,
        Up,
        Down
    }

    /// <summary>
    /// Starting at Down means a king with no target when started fires no Down trigger, since the
    /// reset runs only when the direction differs.
    /// </summary>
    private FaceDirection faceDirection = FaceDirection.Down;

    public void SetHurt()
    {
        animator.SetTrigger("Hurt");
        hurt = true;
    }

    public void SetAKFaceAggro()
    {
        animator.SetBool("Aggro", true);
    }

    public void SetAKFaceAttack()
    {
        animator.SetBool("Attack", true);
    }

    public void SetAKFaceIdle()
    {
        animator.SetBool("Attack", false);
        animator.SetBool("Aggro", false);
    }

    public void StartBehavior()
    {
        started = true;
    }

    public void Death()
    {
        started = false;
        // Clearing started first keeps Update from sending direction triggers after the Dead
        // trigger; a later StartBehavior would resume turning.
        animator.SetTrigger("Dead");
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        appleKing = GetComponentInParent<AppleKing>();
    }

    private void Update()
    {
        if(!started)
        {
            return;
        }

        // Uses Unity's object truth test, so a destroyed target counts as no target and resets the
        // face too.
        if(!appleKing.target)
        {
            if(faceDirection != FaceDirection.Down)
            {
                animator.SetBool("Attack", false);
                animator.SetBool("Aggro", false);
                animator.SetTrigger("Down");
                faceDirection = FaceDirection.Down;
            }

            return;
        }

        // The hurt flag only pauses turning; the no-target reset above still runs while hurt.
        if(!hurt)
        {
            LookAtTarget();
        }
    }

    private void LookAtTarget()
    {
        // Subtracting 3D positions and assigning to Vector2 drops z before normalizing. If the two
        // positions match, dir is (0,0): the first branch then gives Up, or keeps Right when
        // already facing Right.
        Vector2 dir = (appleKing.target.position - appleKing.transform.position).normalized;

        FaceDirection newFaceDirection;

        // Quadrants are split by sign, with a zero part counted as positive, so exact axes fall
        // into the upper or right-hand branches.
        if(dir.x >= 0 && dir.y >= 0)
        {
            // Right wins when x exceeds y, unless already facing Up and the gap is under 0.05.
            // Facing Up, (0.72, 0.69) gives a gap of 0.03 and stays Up, while (0.75, 0.66) gives
            // 0.09 and turns Right.
            if(dir.x > dir.y)
            {
                if(faceDirection == FaceDirection.Up)
                {
                    if(dir.x - dir.y < 0.05f)
                    {
                        newFaceDirection = FaceDirection.Up;
                    }
                    else
                    {
                        newFaceDirection = FaceDirection.Right;
                    }
                }
                else
                {
                    newFaceDirection = FaceDirection.Right;
                }
            }
            else
            {
                // Mirror of the case above: when already facing Right, Up needs y to exceed x by
                // at least 0.05.
                if(faceDirection == FaceDirection.Right)
                {
                    if(dir.y - dir.x < 0.05f)
                    {
                        newFaceDirection = FaceDirection.Right;
                    }
                    else
                    {
                        newFaceDirection = FaceDirection.Up;
                    }
                }
                else
                {
                    newFaceDirection = FaceDirection.Up;
                }
            }
        }
        else if(dir.x < 0 && dir.y >= 0)
        {
            // Upper-left quadrant: the same test with -x as the horizontal size, choosing between
            // Left and Up.
            if(-1 * dir.x > dir.y)
            {
                if(faceDirection == FaceDirection.Up)
                {
                    if(-1 * dir.x - dir.y < 0.05f)
                    {
                        newFaceDirection = FaceDirection.Up;
                    }
                    else
                    {
                        newFaceDirection = FaceDirection.Left;
                    }
                }
                else
                {
                    newFaceDirection = FaceDirection.Left;
                }
            }
            else
            {
                if(faceDirection == FaceDirection.Left)
                {
                    if(dir.y - (-1 * dir.x) < 0.05f)
                    {
                        newFaceDirection = FaceDirection.Left;
                    }
                    else
                    {
                        newFaceDirection = FaceDirection.Up;
                    }
                }
                else
                {
                    newFaceDirection = FaceDirection.Up;
                }
            }
        }
        else if(dir.x < 0 && dir.y < 0)
        {
            // Lower-left quadrant: both parts negated, so Left or Down wins by the larger
            // magnitude, with the same 0.05 margin toward the current one.
            if(-1 * dir.x > -1 * dir.y)
            {
                if(faceDirection == FaceDirection.Down)
                {
                    if(-1 * dir.x - (-1 * dir.y) < 0.05f)
                    {
                        newFaceDirection = FaceDirection.Down;
                    }
                    else
                    {
                        newFaceDirection = FaceDirection.Left;
                    }
                }
                else
                {
                    newFaceDirection = FaceDirection.Left;
                }
            }
            else
            {
                if(faceDirection == FaceDirection.Left)
                {
                    if((-1 * dir.y) - (-1 * dir.x) < 0.05f)
                    {
                        newFaceDirection = FaceDirection.Left;
                    }
                    else
                    {
                        newFaceDirection = FaceDirection.Down;
                    }
                }
                else
                {
                    newFaceDirection = FaceDirection.Down;
                }
            }
        }
        else
        {
            // Lower-right quadrant: x against -y, choosing Right or Down.
            if(dir.x > (-1 * dir.y))
            {
                if(faceDirection == FaceDirection.Down)
                {
                    if(dir.x - (-1 * dir.y) < 0.05f)
                    {
                        newFaceDirection = FaceDirection.Down;
                    }
                    else
                    {
                        newFaceDirection = FaceDirection.Right;
                    }
                }
                else
                {
                    newFaceDirection = FaceDirection.Right;
                }
            }
            else
            {
                if(faceDirection == FaceDirection.Right)
                {
                    if((-1 * dir.y) - dir.x < 0.05f)
                    {
                        newFaceDirection = FaceDirection.Right;
                    }
                    else
                    {
                        newFaceDirection = FaceDirection.Down;
                    }
                }
                else
                {
                    newFaceDirection = FaceDirection.Down;
                }
            }
        }

        // Firing only on change avoids setting a trigger every frame; a pending force is consumed
        // here whether or not the direction changed.
        if(faceDirection != newFaceDirection || forceDirectionTrigger)
        {
            forceDirectionTrigger = false;
            switch(newFaceDirection)
            {
                case FaceDirection.Left:
                    animator.SetTrigger("Left");
                    faceDirection = FaceDirection.Left;
                    break;
                case FaceDirection.Right:
                    animator.SetTrigger("Right");
                    faceDirection = FaceDirection.Right;
                    break;
                case FaceDirection.Up:
                    animator.SetTrigger("Up");
                    faceDirection = FaceDirection.Up;
                    break;
                case FaceDirection.Down:
                    animator.SetTrigger("Down");
                    faceDirection = FaceDirection.Down;
                    break;
            }
        }
    }

    private void HurtFinished()
    {
        // Without the force, a direction unchanged since before the hurt would send no trigger
        // after the hurt clip ends.
        hurt = false;
        forceDirectionTrigger = true;
    }
}
