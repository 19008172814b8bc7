/*
 * An enemy's gun that turns toward its owner's target. The owner is the MoveStopShoot above it,
 * which picks the target; PeachGun overrides the target lookup for the Peach boss. Each frame with
 * a target, LookTowardsPlayer eases two rotations toward the target (plus lookOffset) at
 * weaponRotationLerpMultiplier per second: lookRotation, aimed from the gun itself, and
 * parentLookRotation, aimed from the pivot the gun is parented to. Rotate then turns the gun to
 * lookRotation and swings it around the pivot along parentLookRotation, keeping the resting offset
 * (originalPosition, x along the aim and y across it). Aiming left flips the gun to -1 on y and
 * mirrors the offset across the aim, so the sprite is never upside down. The owner fires along
 * transform.right from bulletSpawnPosition and shows its muzzle flash at muzzleFlashSpawnPosition,
 * both children of the gun that turn with it.
 */
using UnityEngine;

public class LookAtTarget : MonoBehaviour
{
    public Transform bulletSpawnPosition;
    public Transform muzzleFlashSpawnPosition;
    public float weaponRotationLerpMultiplier = 10f;

    [SerializeField]
    protected Vector2 lookOffset;

    protected Vector3 originalPosition;
    protected Quaternion lookRotation = Quaternion.identity;
    protected Quaternion parentLookRotation = Quaternion.identity;

    private MoveStopShoot owner;

    protected virtual void Awake()
    {
        owner = GetComponentInParent<MoveStopShoot>();
        originalPosition = transform.localPosition;
    }

    /// <summary>
    /// A null target leaves the gun at its last rotation.
    /// </summary>
    protected virtual void Update()
    {
        if (owner && owner.target)
        {
            LookTowardsPlayer();
            Rotate();
        }
    }

    protected virtual void LookTowardsPlayer()
    {
        Vector3 aimPoint = new Vector3(owner.target.position.x + lookOffset.x, owner.target.position.y + lookOffset.y, 0);

        // A zero vector means the target sits exactly on the gun; Atan2(0, 0) would snap the gun
        // to 0 degrees, so the last rotation is kept instead.
        Vector3 differenceVector = (aimPoint - transform.position).normalized;
        if (differenceVector.x != 0 || differenceVector.y != 0)
        {
            Quaternion lookQuaternion = Quaternion.Euler(new Vector3(0.0f, 0.0f, Mathf.Atan2(differenceVector.y, differenceVector.x) * Mathf.Rad2Deg));
            lookRotation = Quaternion.Lerp(transform.rotation, lookQuaternion, Time.deltaTime * weaponRotationLerpMultiplier);
        }

        differenceVector = (aimPoint - transform.parent.position).normalized;
        if (differenceVector.x != 0 || differenceVector.y != 0)
        {
            Quaternion lookQuaternion = Quaternion.Euler(new Vector3(0.0f, 0.0f, Mathf.Atan2(differenceVector.y, differenceVector.x) * Mathf.Rad2Deg));
            parentLookRotation = Quaternion.Lerp(transform.rotation, lookQuaternion, Time.deltaTime * weaponRotationLerpMultiplier);
        }
    }

    protected void Rotate()
    {
        // The pivot's aim direction is read as the gun's right vector under parentLookRotation,
        // before the gun takes its own rotation.
        transform.rotation = parentLookRotation;
        Vector3 pivotAim = transform.right;
        transform.rotation = lookRotation;

        bool aimingLeft = transform.right.x < 0f;
        float acrossSign = aimingLeft ? -1f : 1f;
        // Perpendicular to the aim, 90 degrees counter-clockwise from it.
        Vector3 pivotAcross = new Vector3(-pivotAim.y, pivotAim.x, 0f);

        Vector3 offset = pivotAim * originalPosition.x + pivotAcross * (originalPosition.y * acrossSign);
        transform.localPosition = new Vector3(offset.x, offset.y, originalPosition.z);
        transform.localScale = new Vector3(transform.localScale.x, aimingLeft ? -1f : 1f, transform.localScale.z);
    }
}
