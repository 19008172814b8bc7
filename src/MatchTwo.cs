/*
 * A match-two bonus asset, referenced by Perk assets. PerkContainer turns a bonus on when a second
 * collected card carries a bonus of the same matchTwoType, and HasMatchTwoBonus then returns
 * matchTwoValue (or -1 while the bonus is off). The value's meaning depends on the type: rooms per
 * heal for AutoHeal, a percentage of the base cooldown for DashBurst, percentages for
 * SuperRapidFire, BounceDamage, IncreasedCrystalDrop and ExtraBarrel, power-bar charge per crystal
 * for PowerBarRegen. The other types only need a value of zero or more to count as held, except
 * HomingMissile, which needs more than zero.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "MatchTwo", menuName = "Inventory/MatchTwo")]
public class MatchTwo : ScriptableObject
{
    public enum MatchTwoType
    {
        AutoHeal,
        BigSuper,
        BounceDamage,
        DamageReduction,
        DashBurst,
        ExtraBarrel,
        HomingMissile,
        IncreasedCrystalDrop,
        PowerBarRegen,
        Split,
        SuperPerks,
        SuperRapidFire,
        TwoMines
    }

    public MatchTwoType matchTwoType;
    public float matchTwoValue;
    [TextArea]
    public string matchTwoDescription;
}
