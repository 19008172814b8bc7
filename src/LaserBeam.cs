/*
 * Draws a laser from rayInstantiatePos along the object's right axis using a LineRenderer, a
 * stretched glow sprite and two particle emitters. Update refreshes the direction from the current
 * rotation. LateUpdate does all the drawing. While laserOn is set, it raycasts up to raySize
 * against hitLayer, ends the beam at the hit point and damages any PlayerHealth there; on a miss
 * it draws a fixed-length beam. While off, it hides the beam and destroys both emitters.
 * ActivateLaser sets laserOn and schedules DeactivateLaser after rayDuration seconds, which clears
 * laserOn and the animator's startLaser flag.
 */
using PathologicalGames;
using UnityEngine;

public class LaserBeam : MonoBehaviour
{
    [Tooltip("Laser instantiate position")]
    public Transform rayInstantiatePos;
    [Tooltip("Laser Hit Layer")]
    public LayerMask hitLayer;
    [Tooltip("Laser Damage amount")]
    public int laserDamage;
    [Tooltip("Laser Firing Duration")]
    public float rayDuration;
    [Space(15)]
    [Tooltip("Emitter when laser collides")]
    public GameObject laserHitEmitter;
    [Tooltip("Emitter when laser starts firing")]
    public GameObject laserMeltEmitter;
    [Tooltip("The Laser Glow Sprite")]
    public Transform laserGlow;
    /// <summary>
    /// The single switch LateUpdate reads each frame; ActivateLaser and DeactivateLaser toggle it.
    /// </summary>
    public bool laserOn = false;

    private LineRenderer lineRenderer; // Line Renderer component reference
    private Animator animator; // Animator's reference

    /// <summary>
    /// Laser Offset and length
    /// </summary>
    private float length;

    /// <summary>
    /// Time variable for the linear interpolation
    /// </summary>
    private float currentLerpTime;
    /// <summary>
    /// Emitter when laser collision
    /// </summary>
    private GameObject hitParticle;
    // Public variables


    [Tooltip("Allocate the The Laser Size")]
    [Range(2, 50)]
    public float raySize = 10;
    [Range(1, 50)]
    public float laserSize = 5;
    [Range(1, 100)]
    public float laserGlowSize = 4;

    /// <summary>
    /// Duration in seconds over which _lerpLaser climbs from 0 to 1.
    /// </summary>
    private float lerpTime = 1f;
    private GameObject meltParticle;
    private Vector2 laserDir;

    private void Awake()
    {
        laserGlow.gameObject.SetActive(false);
        lineRenderer = GetComponent<LineRenderer>(); 
        lineRenderer.enabled = false; // Set false to the line renderer at first
        animator = GetComponent<Animator>(); // Set the animator component

        // Set here too so laserDir is valid before the first Update runs.
        SetLaserDirection();
    }

    private void Update()
    {
        SetLaserDirection();
    }

    /// <summary>
    /// Running after Update means the beam uses this frame's final position and direction.
    /// </summary>
    private void LateUpdate()
    {
        if (laserOn)
        {
            // Player always sets to the Instantiate Position
            lineRenderer.enabled = true;

            // Casting Raycast to the hit layer
            RaycastHit2D hit = Physics2D.Raycast(rayInstantiatePos.position, laserDir, raySize, hitLayer);
            // Created once per firing and parented so it follows the laser; it is destroyed when
            // the laser turns off, so the next firing makes a new one.
            if (meltParticle == null)
            {
                meltParticle = Instantiate(laserMeltEmitter, rayInstantiatePos.position, Quaternion.identity);
                meltParticle.transform.parent = this.transform;
            }

            // ShouldMove
            if (hit.collider != null)
            {
                lineRenderer.SetPosition(0, rayInstantiatePos.position);
                lineRenderer.SetPosition(1, hit.point);

                // A player in the beam takes laserDamage; the invincibility after a hit spaces
                // the hits out.
                PlayerHealth playerHealth = hit.collider.GetComponentInParent<PlayerHealth>();
                if (playerHealth)
                {
                    playerHealth.PlayerWasHit(laserDamage);
                }

                // Scales the glow to the hit distance; the hit is returned unchanged.
                hit = LaserCollidingGlow(hit);

                // Created on the first frame that hits, then only moved to the new hit point each
                // frame after.
                if (hitParticle == null)
                {
                    hitParticle = Instantiate(laserHitEmitter, hit.point, Quaternion.identity);
                }
                if (hitParticle != null)
                {
                    hitParticle.transform.position = hit.point;
                }
            }
            else
            {
                if (hitParticle != null)
                {
                    Destroy(hitParticle);
                }

                lineRenderer.SetPosition(0, rayInstantiatePos.position);
                // On a miss the end is start + normalized direction × laserSize × 2, rounded to
                // two decimals; with laserSize 5 and start (1, 0) facing right, the end is (11,
                // 0).
                Vector2 endPos = new Vector2(
                    (float)System.Math.Round(lineRenderer.GetPosition(0).x + laserDir.normalized.x * laserSize * 2, 2),
                    (float)System.Math.Round(lineRenderer.GetPosition(0).y + laserDir.normalized.y * laserSize * 2, 2));
                lineRenderer.SetPosition(1, endPos);
                LaserNotCollidingGlow();
            }
        }
        else // ShouldNotMove
        {
            if (hitParticle != null)
            {
                Destroy(hitParticle);
            }

            if (meltParticle != null)
            {
                Destroy(meltParticle);
            }
            
            lineRenderer.enabled = false;
            // Collapsing both points to the origin avoids a stale beam flashing on the frame the
            // renderer is re-enabled.
            lineRenderer.SetPosition(0, Vector3.zero);
            lineRenderer.SetPosition(1, Vector3.zero);

            laserGlow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// General Laser FIreing function
    /// </summary>
    public void FireLaser()
    {
        animator.SetBool("startLaser", true);

        // Called by name, enableFiring runs rayDuration + 2 seconds later, and its body is empty.
        Invoke("enableFiring", rayDuration + 2);
    }

    private void ActivateLaser()
    {
        laserOn = true;
        // Called by name, so renaming DeactivateLaser silently stops the laser from turning off.
        Invoke("DeactivateLaser", rayDuration);
    }

    public void SetLaserDirection()
    {
        laserDir = transform.right;
        // The glow's world rotation is fixed at -90° about z on every call, independent of
        // laserDir.
        this.laserGlow.rotation = Quaternion.Euler(0, 0, -90);
    }

    /// <summary>
    /// Function to deactivate Laser
    /// </summary>
    private void DeactivateLaser()
    {
        animator.SetBool("startLaser", false);
        laserOn = false;
    }

    #region Laser Glow
    /// <summary>
    /// Laser Glow Initializer
    /// </summary>
    private void LaserNotCollidingGlow()
    {
        Vector2 startPos = lineRenderer.GetPosition(0);
        Vector2 endPos = lineRenderer.GetPosition(1);

        float distance = Vector2.Distance(startPos, endPos);

        // Glow length is the beam length plus laserGlowSize: a 10-unit beam with size 4 gives a y
        // scale of 14.
        distance += laserGlowSize;

        if (!laserGlow.gameObject.activeInHierarchy)
        {
            laserGlow.gameObject.SetActive(true);
        }
        laserGlow.localScale = new Vector2(laserGlow.localScale.x, distance);
    }

    /// <summary>
    /// When Laser is Hitting Something
    /// </summary>
    /// <param name="hit">RaycastHit2D to calculate</param>
    /// <returns>returns new RaycastHit2D</returns>
    private RaycastHit2D LaserCollidingGlow(RaycastHit2D hit)
    {
        if (!laserGlow.gameObject.activeInHierarchy)
        {
            laserGlow.gameObject.SetActive(true);
        }
        // When hitting, the glow's y scale is four times the hit distance and laserGlowSize is not
        // used: a hit at 3 units gives 12.
        laserGlow.localScale = new Vector2(laserGlow.localScale.x, hit.distance * 4);
        return hit;
    }
    #endregion

    private void enableFiring()
    {
    }
    /// <summary>
    /// Lerping the position
    /// </summary>
    /// <returns></returns>
    private float _lerpLaser()
    {
        // Time accumulates across calls and is clamped at lerpTime, so the result runs from 0 to
        // 1: 0.25 s elapsed with lerpTime 1 returns 0.25.
        currentLerpTime += Time.deltaTime;
        if (currentLerpTime > lerpTime)
        {
            currentLerpTime = lerpTime;
        }
        float perc = currentLerpTime / lerpTime;

        return perc;
    }

    /// <summary>
    /// Each call pulls the end point toward the start by the current lerp fraction of the remaining
    /// length, since both points are re-read every time; below 0.5 units it hides the beam and
    /// resets the timer for the next use.
    /// </summary>
    private void TurnOffLaserSmoothly()
    {
        Vector2 startPos = lineRenderer.GetPosition(0);
        Vector2 endPos = lineRenderer.GetPosition(1);

        length = (endPos - startPos).magnitude;

        float perc = _lerpLaser();

        Vector2 smoothmove = Vector2.Lerp(endPos, startPos, perc);

        if (length > 0.5f)
        {
            lineRenderer.SetPosition(1, smoothmove);
        }

        else
        {
            lineRenderer.enabled = false;
            currentLerpTime = 0;
        }
    }
}
