/*
 * Draws both players' experience bars and their level-up labels, and plays a ding when a bar
 * fills. Bars and labels start hidden on every spawn, while fill resets only on floor 0, so
 * experience carries across floors. The update methods toggle the label and the ding only while
 * their bar is enabled.
 */
using UnityEngine;
using PathologicalGames;
using UnityEngine.UI;

public class XPGUIHandler : MonoBehaviour
{
    public Image leftXPBar;
    public Image leftXPBarEmpty;
    public Image rightXPBar;
    public Image rightXPBarEmpty;

    [SerializeField]
    Image leftLevelUpText;

    [SerializeField]
    Image rightLevelUpText;

    [SerializeField]
    AudioClip dingClip;

    [SerializeField]
    float dingVolume = 0.3f;

    /// <summary>
    /// One flag serves both bars, so whichever bar fills first plays the ding, and any enabled bar
    /// updating below full rearms it for both.
    /// </summary>
    bool havePlayedDing = false;

    void OnSpawned() {
        leftXPBar.enabled = false;
        rightXPBar.enabled = false;
        leftXPBarEmpty.enabled = false;
        rightXPBarEmpty.enabled = false;
        leftLevelUpText.enabled = false;
        rightLevelUpText.enabled = false;

        //If this is the first floor, reset the level bars
        if (GameCoordinator.Instance.currentFloor == 0) {
            leftXPBar.fillAmount = 0;
            rightXPBar.fillAmount = 0;
        }
    }

    public void EnableLeftXPBar() {
        leftXPBar.enabled = true;
        leftXPBarEmpty.enabled = true;
    }

    public void EnableRightXPBar() {
        rightXPBar.enabled = true;
        rightXPBarEmpty.enabled = true;
    }

    public void UpdateLeftXPBar(float percentage) {
        // With every perk owned, the bar is pinned full with its label shown and the ding is
        // skipped, whatever percentage comes in.
        if (PerkContainer.Instance.hasAllPerks && leftXPBar.enabled) {
            leftXPBar.fillAmount = 1;
            leftLevelUpText.enabled = true;
        } else {
            leftXPBar.fillAmount = percentage;
            // A value of 0.9 sets the fill and hides the label; 1.0 or more shows the label and
            // dings once until the flag is rearmed.
            if (percentage >= 1 && leftXPBar.enabled) {
                leftLevelUpText.enabled = true;
                //Play a little ding to indicate a level up
                if (!havePlayedDing && dingClip != null) {
                    // Plays at the origin at 1x pitch with no variation.
                    AudioHandler.Instance.PlayClipAtLocation(dingClip, Vector3.zero, dingVolume, 1f, false);
                    havePlayedDing = true;
                }
            } else if (leftXPBar.enabled) {
                havePlayedDing = false;
                leftLevelUpText.enabled = false;
            }
        }
    }

    public void UpdateRightXPBar(float percentage) {
        if (PerkContainer.Instance.hasAllPerks && rightXPBar.enabled) {
            rightXPBar.fillAmount = 1;
            rightLevelUpText.enabled = true;
        } else {
            rightXPBar.fillAmount = percentage;
            if (percentage >= 1 && rightXPBar.enabled) {
                rightLevelUpText.enabled = true;
                //Play a little ding to indicate a level up
                if (!havePlayedDing && dingClip != null) {
                    AudioHandler.Instance.PlayClipAtLocation(dingClip, Vector3.zero, dingVolume, 1f, false);
                    havePlayedDing = true;
                }
            } else if (rightXPBar.enabled) {
                havePlayedDing = false;
                rightLevelUpText.enabled = false;
            }
        }
    }
}
