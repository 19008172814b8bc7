/*
 * Tracks the cake's health as a count of hit points, one per health icon. Each fruit hit removes
 * one point, redraws every icon, then calls GameOver once no points remain.
 */
using UnityEngine;

public partial class Cake : MonoBehaviour
{
    [Tooltip("Cake max health (whole number)")]
    [SerializeField] private SpriteRenderer cakeSpriteRenderer;
    [SerializeField] private Sprite healthOn;
    [SerializeField] private Sprite healthOff;
    [SerializeField] private SpriteRenderer[] healthSpriteRenderers;
    float currentHealth;

    public void receiveFruitDamage()
    {
        currentHealth--;
        UpdateHealthUI();
        CheckForGameOver();
    }

    void Awake()
    {
        currentHealth = healthSpriteRenderers.Length;
    }

    void CheckForGameOver()
    {
        if (currentHealth <= Mathf.Epsilon)
        {
            GameOver();
        }
    }

    void UpdateHealthUI()
    {
        for (int i = 0; i < healthSpriteRenderers.Length; i++)
        {
            // Icon i stays lit while health exceeds i: with three icons and 2 health, icons 0 and
            // 1 show healthOn and icon 2 shows healthOff.
            if (currentHealth > i)
            {
                healthSpriteRenderers[i].sprite = healthOn;
            }
            else
            {
                healthSpriteRenderers[i].sprite = healthOff;
            }
        }
    }
}
