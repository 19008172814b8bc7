/*
 * Makes an enemy fire an evenly spaced ring of pooled projectiles on a repeating cycle, flashing a
 * tint as a warning first. OnEnable starts Fire. Fire waits out the cooldown and runs Flash and
 * IncreaseFlashSpeed through the warning period. It then stops both, spawns the ring, plays a
 * sound and restarts itself. The cycle ends when despawning stops all coroutines or the enemy has
 * died. The flash swaps the sprite between the Enemy's original material and its shared temporary
 * material, which is built from the flash material on first use.
 */
using System.Collections;
using PathologicalGames;
using UnityEngine;

public class FiresInAllDirections : MonoBehaviour
{
	[SerializeField]
	private int numberOfProjectiles = 6;

	[SerializeField]
	private float cooldown = 3f;

	[SerializeField]
	private float timeToFlashBeforeFiring = 1f;

	[SerializeField]
	private float flashSpeed = 0.2f;

	[SerializeField]
	private Color flashColor = new Color(1f, 0.4117647f, 0.7058824f);

	[SerializeField]
	private EnemyProjectile projectilePrefab;

	[SerializeField]
	private AudioClip fireClip;

	[SerializeField]
	private float volume = 0.5f;

	private Enemy enemy;

	/// <summary>
	/// Set after two thirds of the warning period, which halves each flash interval.
	/// </summary>
	private bool shouldFlashFaster;

	private void Awake()
	{
		enemy = GetComponent<Enemy>();
	}

	private void OnEnable()
	{
		StartCoroutine(Fire());
	}

	private void OnDespawned()
	{
		StopAllCoroutines();
	}

	private IEnumerator Fire()
	{
		yield return new WaitForSeconds(cooldown);
		if (enemy && enemy.hasDied)
		{
			yield break;
		}
		if (!enemy.tempMaterial)
		{
			enemy.tempMaterial = new Material(enemy.flashMaterial);
		}
		enemy.spriteRenderer.material = enemy.tempMaterial;
		// Reset at the start of each cycle so every warning begins at the slow flash rate.
		shouldFlashFaster = false;
		Coroutine flashRoutine = StartCoroutine(Flash());
		Coroutine increaseFlashRoutine = StartCoroutine(IncreaseFlashSpeed());
		yield return new WaitForSeconds(timeToFlashBeforeFiring);
		if (enemy && enemy.hasDied)
		{
			yield break;
		}
		StopCoroutine(flashRoutine);
		StopCoroutine(increaseFlashRoutine);
		enemy.spriteRenderer.material = enemy.originalMaterial;
		for (int i = 0; i < numberOfProjectiles; i++)
		{
			// Spaces shots 360 / n degrees apart. With the default 6, that gives 0, 60, 120, 180,
			// 240 and 300 degrees.
			Quaternion rotationToFireAt = Quaternion.Euler(0f, 0f, 360f / numberOfProjectiles * i);
			PoolManager.Pools["Projectile"].Spawn(projectilePrefab.transform, transform.position, rotationToFireAt);
		}
		AudioHandler.Instance.PlayClipAtLocation(fireClip, transform.position, volume, 1f, randomPitch: true);
		StartCoroutine(Fire());
	}

	private IEnumerator Flash()
	{
		while (!enemy.hasDied)
		{
			enemy.tempMaterial.SetColor("_Color", flashColor);
			enemy.spriteRenderer.material = enemy.tempMaterial;
			// With flashSpeed 0.2, each on and off phase lasts 0.2 s, and 0.1 s once
			// shouldFlashFaster is set.
			yield return new WaitForSeconds(flashSpeed - (shouldFlashFaster ? (flashSpeed / 2f) : 0f));
			enemy.spriteRenderer.material = enemy.originalMaterial;
			yield return new WaitForSeconds(flashSpeed - (shouldFlashFaster ? (flashSpeed / 2f) : 0f));
		}
		enemy.spriteRenderer.material = enemy.originalMaterial;
	}

	private IEnumerator IncreaseFlashSpeed()
	{
		// With the default one second warning, the flash speeds up at about 0.667 s.
		yield return new WaitForSeconds(timeToFlashBeforeFiring * 2f / 3f);
		shouldFlashFaster = true;
	}
}
