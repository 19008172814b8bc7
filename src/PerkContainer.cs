/*
 * Tracks the perks collected this run, the pair bonuses they unlock, and experience toward the
 * next level. AddExperience scales gains by floors beaten and updates the XP bars through
 * GUIContainer. ResetExperienceBar carries the surplus into the next, larger level. AddPerk
 * records perks and registers a MatchTwo bonus once two perks share a type, which GameCoordinator
 * reads through HasMatchTwoBonus.
 */
using System.Collections.Generic;
using UnityEngine;
using yaSingleton;

[CreateAssetMenuAttribute(fileName = "PerkContainer", menuName = "Inventory/PerkContainer")]
public class PerkContainer : Singleton<PerkContainer>
{
    public List<Perk> collectedPerkList;

    private List<MatchTwo> matchTwoBonuses;

    private int experience;
    /// <summary>
    /// Experience needed for the current level. It starts at firstExperienceLevel and grows by
    /// nextLevelMultiplier on each reset, truncated: 200, 300, 450, 675 with the defaults.
    /// </summary>
    private int nextExperienceLevel;
    private int originalNextExperienceLevel;

    [SerializeField]
    private int firstExperienceLevel = 200;
    [SerializeField]
    private float nextLevelMultiplier = 1.5f;

    [SerializeField]
    private float floorsBeatenExperienceModifier = 1.5f;

    [HideInInspector]
    public int perksPurchased;
    [HideInInspector]
    public bool hasAllPerks;
    public int maxPerks = 28;

    protected override void Initialize()
    {
        base.Initialize();
        Reset();
    }

    public void Reset()
    {
        experience = 0;
        collectedPerkList = new List<Perk>();
        matchTwoBonuses = new List<MatchTwo>();
        nextExperienceLevel = firstExperienceLevel;
        perksPurchased = 0;
        hasAllPerks = false;

        // Skips the bar update when the scene has no XP handler.
        if(!GUIContainer.Instance.XPGUI)
        {
            return;
        }

        GUIContainer.Instance.XPGUI.UpdateLeftXPBar(0);
        GUIContainer.Instance.XPGUI.UpdateRightXPBar(0);
    }

    public void AddExperience(int experienceToAdd)
    {
        // Gains stay raw before any floor is beaten, since the multiplier would be 0. Afterwards,
        // e.g. 10 XP with 2 floors beaten and modifier 1.5 gives (int)(10 * 1.5 * 2) = 30.
        if(GameCoordinator.Instance.floorsBeatenThisRun == 0)
        {
            experience += experienceToAdd;
        }
        else
        {
            experience += (int)(experienceToAdd * floorsBeatenExperienceModifier * GameCoordinator.Instance.floorsBeatenThisRun);
        }

        UpdateExperienceBar();
    }

    public void ResetExperienceBar()
    {
        // Keeps the surplus: 230 experience at threshold 200 leaves 30 against a new threshold of
        // 300, a bar of 0.1.
        experience = experience - nextExperienceLevel;
        nextExperienceLevel = (int)(nextExperienceLevel * nextLevelMultiplier);

        GUIContainer.Instance.XPGUI.UpdateLeftXPBar(0);
        GUIContainer.Instance.XPGUI.UpdateRightXPBar(0);
        UpdateExperienceBar();
    }

    public float HasMatchTwoBonus(MatchTwo.MatchTwoType type)
    {
        // Returns the value of the first registered bonus of that type, or -1 if there is none.
        float retVal = -1f;
        for(int i = 0; i < matchTwoBonuses.Count; i++)
        {
            if(matchTwoBonuses[i].matchTwoType == type)
            {
                retVal = matchTwoBonuses[i].matchTwoValue;
                break;
            }
        }
        return retVal;
    }

    public void AddPerk(Perk perk)
    {
        if (perk.matchTwoBonus)
        {
            for(int i = 0; i < collectedPerkList.Count; i++)
            {
                // A bonus is registered only when a perk already collected has the same type. The
                // first perk of a type adds nothing; the second and each later one add an entry.
                if(collectedPerkList[i].matchTwoBonus && perk.matchTwoBonus.matchTwoType == collectedPerkList[i].matchTwoBonus.matchTwoType)
                {
                    matchTwoBonuses.Add(perk.matchTwoBonus);
                    break;
                }
            }
        }

        collectedPerkList.Add(perk);

        // An equality check, so the flag is set at the moment the list reaches maxPerks.
        if (collectedPerkList.Count == maxPerks)
        {
            hasAllPerks = true;
        }
    }

    private void UpdateExperienceBar()
    {
        // Both bars show the same fraction of the current level.
        GUIContainer.Instance.XPGUI.UpdateLeftXPBar(experience / (float)nextExperienceLevel);
        GUIContainer.Instance.XPGUI.UpdateRightXPBar(experience / (float)nextExperienceLevel);
    }
}
