/*
 * Runs a boss enemy's intro, hit feedback and delayed death sequence. Update fills the boss health
 * bar over startWaitTime and, when the wait ends, starts the PeachBehavior normal routine once.
 * Hit updates the bar and plays a hurt sound gated by a randomized cooldown. On death the bar
 * empties, the gun falls left or right, the body flashes red for three seconds, and coroutines
 * wait three seconds before spawning remains, pickups and blood pools. LateUpdate is overridden
 * empty so the base boss wait behavior does not run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Peach : EnemyBoss
{
    [Header("Peach")]
    [SerializeField] private AudioClip hurtAudioClip;
    [SerializeField] private float hurtAudioVolume = 1;
    [SerializeField] private float hurtCooldown = 2;
    [SerializeField] private float hurtCooldownRange = 1.5f;

    [SerializeField] private Animator gunFallAnimator;
    [SerializeField] private float startWaitTime = 6;
    private float countWaitTime;

    [SerializeField] private float bloodPoolRadius = 2;
    [SerializeField] private float bloodPoolDuration = 4;

    private bool canPlayHurt = true;

    protected override void Start()
    {
        base.Start();

        if (GetComponent<PathologicalGames.PreRuntimePoolItem>())
        {
            GUIContainer.Instance.HealthGUI.EnableBossHealth();
        }
    }

    protected override void Update()
    {
        // Once dead the intro timer is frozen, but base.Update below still runs every frame.
        if (hasDied) { } // Freeze
        else if (countWaitTime < startWaitTime)
        {
            countWaitTime += Time.deltaTime;
            if (countWaitTime < startWaitTime)
            {
                // Scaled by 0.99 so the bar stays short of full until the wait ends; with
                // startWaitTime 6 and countWaitTime 3 it shows 0.495.
                GUIContainer.Instance.HealthGUI.SetBossHealth(Mathf.Min((countWaitTime / startWaitTime) * 0.99f, 0.99f));
            }
            else
            {
                // Reached in a single frame: afterwards countWaitTime is no longer below
                // startWaitTime, so the outer branch is skipped and StartNormalBehavior is not
                // called again.
                GUIContainer.Instance.HealthGUI.SetBossHealth(1);
                GetComponent<PeachBehavior>().StartNormalBehavior();
            }
        }

        base.Update();
    }

    protected override void Hit(Vector3 hitPosition, Quaternion rotation, Vector2 knockbackDirection, float knockbackPower, float knockbackDuration)
    {
        base.Hit(hitPosition, rotation, knockbackDirection, knockbackPower, knockbackDuration);

        // Never shown below 0.015, so a sliver of bar stays visible after hits; it is set to 0 in
        // DisableAndChangeLayersForDeath.
        GUIContainer.Instance.HealthGUI.SetBossHealth(Mathf.Max(health / startHealth, 0.015f));

        if (canPlayHurt)
        {
            if (hurtAudioClip)
            {
                AudioHandler.Instance.PlayClipAtLocation(hurtAudioClip, transform.position, hurtAudioVolume, 1f, true);
            }

            // Further hits stay silent until ResetHurt clears the flag; hurtCooldown 2 with range
            // 1.5 gives a gap of 0.5 to 3.5 seconds.
            canPlayHurt = false;
            StartCoroutine(ResetHurt());
        }
    }

    protected override void DisableAndChangeLayersForDeath()
    {
        GUIContainer.Instance.HealthGUI.SetBossHealth(0);

        base.DisableAndChangeLayersForDeath();

        gunFallAnimator.enabled = true;

        // A gun with y scale exactly -1 triggers FallLeft; any other scale triggers FallRight.
        if (GetComponentInChildren<PeachGun>().transform.localScale.y == -1)
        {
            gunFallAnimator.SetTrigger("FallLeft");
        }
        else
        {
            gunFallAnimator.SetTrigger("FallRight");
        }

        StartCoroutine(StartFlashingDeathRed());
    }

    private IEnumerator ResetHurt()
    {
        yield return new WaitForSeconds(hurtCooldown + Random.Range(-hurtCooldownRange, hurtCooldownRange));

        canPlayHurt = true;
    }

    // Dont perform the standard boss wait behavior
    protected override void LateUpdate()
    {
        
    }

    protected override void SpawnPickups()
    {
        StartCoroutine(SpawnPickupsAfterTime());
    }

    private IEnumerator SpawnPickupsAfterTime()
    {
        // Remains and pickups appear three seconds after death, the same span as the death flash
        // and the blood pool delay.
        yield return new WaitForSeconds(3);

        shadow.enabled = false;
        AudioHandler.Instance.PlayClipAtLocation(deathSound, transform.position, deathSoundVolume);
        if (deathRemainsFX.Length > 0)
        {
            for (int i = 0; i < deathRemainsFX.Length; i++)
            {
                // Particle remains spawn rotated 210 degrees about x; other remains use no
                // rotation.
                if (deathRemainsFX[i].GetComponent<ParticleSystem>())
                {
                    PathologicalGames.PoolManager.Pools["Extra"].Spawn(deathRemainsFX[i].transform, transform.position, Quaternion.Euler(210, 0, 0));
                }
                else
                {
                    PathologicalGames.PoolManager.Pools["Extra"].Spawn(deathRemainsFX[i].transform, transform.position, Quaternion.identity);
                }
            }
        }

        base.SpawnPickups();
    }

    public IEnumerator StartFlashingRed()
    {
        // Flashes once per second for as long as the boss lives; only the sprite color is set back
        // to white, after 0.1 seconds.
        while (hasDied == false)
        {
            tempMaterial.SetColor("_Color", Color.red);
            spriteRenderer.color = Color.red;

            StartCoroutine(RestoreSpriteRenderer(0.1f));

            yield return new WaitForSeconds(1);
        }
    }

    private IEnumerator RestoreSpriteRenderer(float time)
    {
        yield return new WaitForSeconds(time);

        spriteRenderer.color = Color.white;
    }

    private IEnumerator StartFlashingDeathRed()
    {
        float timeToFlash = 3;
        float timePassed = 0;
        while (timePassed < timeToFlash)
        {
            tempMaterial.SetColor("_Color", Color.red);
            spriteRenderer.material = tempMaterial;

            // Stopping the previous restore keeps a single pending RestoreMaterial coroutine,
            // tracked in restoreMaterialCoroutine.
            if (restoreMaterialCoroutine != null)
            {
                StopCoroutine(restoreMaterialCoroutine);
            }
            restoreMaterialCoroutine = StartCoroutine(RestoreMaterial(0.05f));

            // One flash every 0.3 seconds until about 3 seconds have accumulated, roughly ten
            // flashes.
            yield return new WaitForSeconds(0.3f);
            timePassed += 0.3f;
        }
    }

    protected override IEnumerator DrawBloodPools(Transform bloodPool)
    {
        float time = 0;
        // Pools start three seconds after this coroutine begins.
        yield return new WaitForSeconds(3);

        while (time < bloodPoolDuration)
        {
            // Only the first iteration, while time is still 0, places a pool at the boss's own
            // position using the final scale range; later pools are scattered around it.
            if (time == 0)
            {
                Transform pool = PathologicalGames.PoolManager.Pools["Extra"].Spawn(bloodPool.transform, new Vector3(transform.position.x, transform.position.y, transform.position.z), Quaternion.identity);
                float scale = Random.Range(bloodPoolScale.finalScaleMin, bloodPoolScale.finalScaleMax);
                pool.localScale = new Vector3(scale, scale, pool.localScale.z);

                // Sorting order is -deathNumber, so a larger deathNumber draws these pools further
                // back.
                pool.GetComponent<SpriteRenderer>().sortingOrder = -deathNumber;
                pool.GetComponent<SpriteRenderer>().color = bloodPoolColor;

                yield return new WaitForSeconds(bloodPoolsPerSecond);
                time += bloodPoolsPerSecond;
            }
            else
            {
                // insideUnitCircle is squashed to an ellipse by (1, 0.6) and scaled by a random
                // factor up to bloodPoolRadius; with radius 2 offsets reach 2 horizontally and 1.2
                // vertically, centred 1.5 units below the boss.
                Vector2 random = (UnityEngine.Random.insideUnitCircle * new Vector2(1, 0.6f)) * UnityEngine.Random.Range(0, bloodPoolRadius);
                Transform pool = PathologicalGames.PoolManager.Pools["Extra"].Spawn(bloodPool.transform, new Vector3(transform.position.x + random.x, (transform.position.y - 1.5f) + random.y, transform.position.z), Quaternion.identity);
                float scale = UnityEngine.Random.Range(bloodPoolScale.scaleMin, bloodPoolScale.scaleMax);
                pool.localScale = new Vector3(scale, scale, pool.localScale.z);

                pool.GetComponent<SpriteRenderer>().sortingOrder = -deathNumber;
                pool.GetComponent<SpriteRenderer>().color = bloodPoolColor;

                yield return new WaitForSeconds(bloodPoolsPerSecond);
                time += bloodPoolsPerSecond;
            }
        }
    }
}
