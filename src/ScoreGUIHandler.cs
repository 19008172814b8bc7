/*
 * Shows each player's score as a row of digit images, one image per decimal place. Each Increase
 * method adds to its score and redraws that row. A pool respawn hides every image but zeroes both
 * scores only on floor 0, so totals carry over between floors.
 */
using UnityEngine;
using PathologicalGames;
using UnityEngine.UI;

public class ScoreGUIHandler : MonoBehaviour
{
    /// <summary>
    /// Indexed by digit value, so element 0 must be the zero sprite and element 9 the nine sprite.
    /// </summary>
    [SerializeField]
    Sprite[] numberSprites;

    [SerializeField]
    Image[] leftScoreSprites;

    [SerializeField]
    Image[] rightScoreSprites;

    [SerializeField]
    Image scoreTitleRight;

    public int leftPointValue;
    public int rightPointValue;

    public void EnableLeftScore() {
        for (int i = 0; i < leftScoreSprites.Length; i++) {
            leftScoreSprites[i].enabled = true;
        }
    }

    public void EnableRightScore() {
        for (int i = 0; i < rightScoreSprites.Length; i++) {
            rightScoreSprites[i].enabled = true;
        }
        scoreTitleRight.enabled = true;
    }

    public void IncreaseLeftScore(int pointValue)
    {
        leftPointValue += pointValue;
        UpdateLeftSprites();
    }

    public void IncreaseRightScore(int pointValue) {
        rightPointValue += pointValue;
        UpdateRightSprites();
    }

    void OnSpawned() {
        //Disable all score sprites on spawn
        for (int i = 0; i < leftScoreSprites.Length; i++) {
            leftScoreSprites[i].enabled = false;
        }
        for (int i = 0; i < rightScoreSprites.Length; i++) {
            rightScoreSprites[i].enabled = false;
        }
        scoreTitleRight.enabled = false;

        //If this is the first floor, reset the points
        if (GameCoordinator.Instance.currentFloor == 0) {
            leftPointValue = 0;
            rightPointValue = 0;
            UpdateLeftSprites();
            UpdateRightSprites();
        }
    }

    /// <summary>
    /// Element 0 shows the ones place, element 1 the tens, and so on; with three images a score of
    /// 1234 shows 234.
    /// </summary>
    private void UpdateLeftSprites() {
        for (int i = 0; i < leftScoreSprites.Length; i++) {
            leftScoreSprites[i].sprite = numberSprites[GetNthDigit(leftPointValue, (i+1))];
        }
    }

    private void UpdateRightSprites() {
        for (int i = 0; i < rightScoreSprites.Length; i++) {
            rightScoreSprites[i].sprite = numberSprites[GetNthDigit(rightPointValue, (i + 1))];
        }
    }

    //This is unbelievably stupid, but it works. I hope you're proud of yourself.
    private int GetNthDigit(int number, int digit) {
        // Dividing by 10^(digit-1) moves the wanted place into the ones position and % 10 keeps
        // it: 345 with digit 2 gives 34.5, then 4.5, truncated to 4.
        return (int)((number / Mathf.Pow(10, digit - 1)) % 10);
    }
}
