/*
 * An enemy with its own XP and score rules. Its XP is raised by ThanksABunch perks, and points go
 * to the scoreboard side of the player who scored.
 */
using UnityEngine;
using UnityEngine.UI;

public class Spawner : Enemy 
{
    [Header("Spawner")]

    private int originalXpDrops;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnSpawned()
    {
        base.OnSpawned();
    }

    protected override void IncrementXp()
    {
        // The multiplier starts at 1 and each ThanksABunch perk adds its value divided by 100. For
        // perks of 25 and 10 it is 1.35, so an experienceValue of 20 gives 27.
        float buffPercentBasedOnPerks = 1;
        for(int i = 0; i < yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList.Count; i++)
        {
            if(yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkType == Perk.PerkType.ThanksABunch)
            {
                buffPercentBasedOnPerks += yaSingleton.Singleton<PerkContainer>.Instance.collectedPerkList[i].perkTypeValue/100f;
            }
        }

        // The cast truncates, so 20 × 1.33 = 26.6 gives 26.
        yaSingleton.Singleton<PerkContainer>.Instance.AddExperience((int)(experienceValue * buffPercentBasedOnPerks));
    }

    protected override void IncreaseScore(int playerId)
    {
        // Player 0 scores on the left and player 1 on the right; any other id adds nothing.
        if(playerId == 0)
        {
            GUIContainer.Instance.ScoreGUI.IncreaseLeftScore(pointValue);
        }
        else if(playerId == 1)
        {
            GUIContainer.Instance.ScoreGUI.IncreaseRightScore(pointValue);
        }
    }
}
