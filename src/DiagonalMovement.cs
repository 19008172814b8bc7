/*
 * Moves an enemy along one of four random diagonals and bounces it off walls. A short raycast
 * ahead reflects the direction on contact, and every direction change is pushed to the Enemy's
 * moveDirection and animator trigger.
 */
using UnityEngine;

public class DiagonalMovement : MonoBehaviour
{
    [SerializeField] LayerMask wallHitLayer;
    Vector3 travelDirection;
    Enemy enemy;

    void Awake()
    {
        enemy = GetComponent<Enemy>();
    }

    void OnSpawned()
    {
        // A new diagonal is picked on each spawn, so a reused enemy does not keep its last
        // heading.
        PickRandomDiagonal();
    }

    void Update()
    {
        // Dead enemies stop moving here, which leaves their body to the death knockback.
        if (enemy.hasDied)
            return;

        // Slow is a percentage: speed 4 with slowPercentage 25 gives 4 - 1 = 3 units per second.
        float finalSpeed = enemy.movementSpeed - ((enemy.movementSpeed * enemy.slowPercentage) / 100f);
        transform.position += (travelDirection * (finalSpeed) * Time.deltaTime);

        Ray2D ray = new Ray2D(transform.position, travelDirection);
        // The ray looks 0.75 units ahead along the current heading; on a wall hit the heading is
        // mirrored about the surface normal.
        RaycastHit2D rayHit = Physics2D.Raycast(ray.origin, ray.direction, 0.75f, wallHitLayer);
        if (rayHit.collider != null)
        {
            travelDirection = Vector2.Reflect(ray.direction, rayHit.normal);
            enemy.moveDirection = travelDirection;
            UpdateAnimationTrigger();
        }
    }

    void PickRandomDiagonal()
    {
        int rand = UnityEngine.Random.Range(0, 4);

        if (rand == 0)
        {
            travelDirection = new Vector3(0.5f, 0.5f, 0);//up right
        }
        else if (rand == 1)
        {
            travelDirection = new Vector3(-0.5f, 0.5f, 0);//up left
        }
        else if (rand == 2)
        {
            travelDirection = new Vector3(-0.5f, -0.5f, 0);//down left
        }
        else
        {
            travelDirection = new Vector3(0.5f, -0.5f, 0);//down right
        }
        // Normalizing gives the diagonal length 1, so speed is the same on every diagonal.
        travelDirection = travelDirection.normalized;
        UpdateAnimationTrigger();
        enemy.moveDirection = travelDirection;
    }

    void UpdateAnimationTrigger()
    {
        // Zero components fall through to DownRight, since every check needs strict signs.
        if (travelDirection.x > 0 && travelDirection.y > 0)
        {
            enemy.animator.SetTrigger("UpRight");
        }
        else if (travelDirection.x < 0 && travelDirection.y > 0)
        {
            enemy.animator.SetTrigger("UpLeft");
        }
        else if (travelDirection.x < 0 && travelDirection.y < 0)
        {
            enemy.animator.SetTrigger("DownLeft");
        }
        else
        {
            enemy.animator.SetTrigger("DownRight");
        }
    }
}
