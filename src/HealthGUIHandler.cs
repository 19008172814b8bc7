/*
 * Draws both players' health bars and the boss health bar. A player bar's fill is that player's
 * health as a share of their maximum, so player 0 fills the left bar and any other id the right.
 * Every bar starts hidden on spawn until its Enable method turns it on: one per player side, and
 * one the bosses call for their own bar, which they hide again when they are done.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthGUIHandler : MonoBehaviour
{
    [SerializeField]
    Image leftHealthBar;

    [SerializeField]
    Image leftHealthBarEmpty;

    [SerializeField]
    Image rightHealthBar;

    [SerializeField]
    Image rightHealthBarEmpty;

    [SerializeField]
    Image bossHealthBar;

    [SerializeField]
    Image bossHealthBarEmpty;

    void OnSpawned() {
        leftHealthBar.enabled = false;
        leftHealthBarEmpty.enabled = false;
        rightHealthBar.enabled = false;
        rightHealthBarEmpty.enabled = false;
        bossHealthBar.enabled = false;
        bossHealthBarEmpty.enabled = false;
    }

    public void EnableLeftHealthBar() {
        leftHealthBar.enabled = true;
        leftHealthBarEmpty.enabled = true;
    }

    public void EnableRightHealthBar() {
        rightHealthBar.enabled = true;
        rightHealthBarEmpty.enabled = true;
    }

    public void PlayerHealthChanged(int playerId, float currentHealth, float maximumHealth) {
        // Health falls below 0 when a hit is bigger than what was left, so the fill stops at
        // empty. Example: 3 of 6 fills half the bar.
        float percentage = Mathf.Max(currentHealth / maximumHealth, 0f);
        if (playerId == 0) {
            leftHealthBar.fillAmount = percentage;
        } else {
            rightHealthBar.fillAmount = percentage;
        }
    }

    public void EnableBossHealth() {
        bossHealthBar.enabled = true;
        bossHealthBarEmpty.enabled = true;
    }

    public void DisableBossHealth() {
        bossHealthBar.enabled = false;
        bossHealthBarEmpty.enabled = false;
    }

    /// <summary>
    /// Takes the boss's health as a share of its starting health, from 0 to 1.
    /// </summary>
    public void SetBossHealth(float percentage) {
        bossHealthBar.fillAmount = percentage;
    }
}
