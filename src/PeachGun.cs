using UnityEngine;
using System.Collections;

/// <summary>
/// Each gun has a parent that has a parent that has the new PeachBehavior script with a target variable that changes in a weird way
/// This script is for the guns held by Peach (not Tetralia or the baddies). 
/// </summary>
public class PeachGun : LookAtTarget
{
    // the two peach guns for Peach Hydra are on two different layers. The bottom one looks odd
    // because it is IN FRONT of the player but looks like it is behind them. This is to make
    // it look weird in the context of his level so it looks like normal at the end of hte battle.
    [SerializeField]
    bool isTopGun;

    // the parent-parent of me that changes the target based on the difficulty 
    // (for Tetralia you can pick multiple targets)
    PeachBehavior peachBehavior;

    protected override void Awake()
    {
        // The owning PeachBehavior is looked up once here, so a gun moved under another owner
        // later keeps aiming at the old owner's target.
        peachBehavior = GetComponentInParent<PeachBehavior>();
        originalPosition = transform.localPosition;
    }

    /// <summary>
    /// If the target is null (Tetralia's guns usually have a null target) just don't do anything
    /// </summary>
    protected override void Update()
    {
        // The owner's target is read every frame because the owner can swap or clear it at any
        // time; a null target leaves the gun at its last rotation.
        if (peachBehavior.target)
        {
            LookTowardsPlayer();
            Rotate();
        }
    }

    /// <summary>
    /// If the target isn't null, look at it.
    /// </summary>
    protected override void LookTowardsPlayer()
    {
        // this uses the gun's transform to determine where it's looking, not the parent gameobject's transform. Guns have the dumbest layouts
        Vector3 differenceVector = (new Vector3(peachBehavior.target.transform.position.x + lookOffset.x, peachBehavior.target.transform.position.y + lookOffset.y, 0) - transform.position).normalized;
        // A zero vector means the target sits exactly on the gun; Atan2(0, 0) would snap the gun
        // to 0 degrees, so the last rotation is kept instead.
        if (differenceVector.x != 0 || differenceVector.y != 0)
        {
            Quaternion lookQuaternion = Quaternion.Euler(new Vector3(0.0f, 0.0f, Mathf.Atan2(differenceVector.y, differenceVector.x) * Mathf.Rad2Deg));
            lookRotation = Quaternion.Lerp(transform.rotation, lookQuaternion, Time.deltaTime * weaponRotationLerpMultiplier);
        }

        // this uses the "pivot" transform to determine where the gun's nose should be rotated, so the gun looks normal when it moves away from the origin
        differenceVector = (new Vector3(peachBehavior.target.transform.position.x + lookOffset.x, peachBehavior.target.transform.position.y + lookOffset.y, 0) - transform.parent.position).normalized;

        // Both lerps start from the gun's own rotation, so the pivot rotation eases toward its aim
        // at the same rate as the gun.
        if (differenceVector.x != 0 || differenceVector.y != 0)
        {
            Quaternion lookQuaternion = Quaternion.Euler(new Vector3(0.0f, 0.0f, Mathf.Atan2(differenceVector.y, differenceVector.x) * Mathf.Rad2Deg));
            parentLookRotation = Quaternion.Lerp(transform.rotation, lookQuaternion, Time.deltaTime * weaponRotationLerpMultiplier);
        }

    }

    public void ChangeLayer()
    {
        StartCoroutine(SetLayerAfterTime());
    }

    // When Peach Hydra dies, his guns are below him but flip forward. After the effect, they go behind the floor.
    private IEnumerator SetLayerAfterTime()
    {
        // The two guns switch layers a quarter second apart, 2.5 s for the top gun and 2.75 s for
        // the bottom one, so they do not drop behind the floor together.
        if (isTopGun)
        {
            yield return new WaitForSeconds(2.5f);
        }
        else
        {
            yield return new WaitForSeconds(2.75f);
        }
        // This needs a SpriteRenderer on the gun's own object; the layer name must exist in the
        // project's sorting layers.
        GetComponent<SpriteRenderer>().sortingLayerName = "BelowPlayer";
    }

}
