/*
 * A perk card asset. PerkMenu deals these as cards, CardButton shows perkIconSprite on the face
 * and PerkContainer keeps the collected ones. Each system that a perk changes looks through the
 * collected list for its own perkType and reads perkTypeValue: a percentage for most types (e.g.
 * MovementSpeed 20 adds 20% speed), an amount for HeartContainer and SelfHeal (health), a count
 * for BouncingBullets and PiercingBullets, and seconds for DashInvincibility. A perk may carry a
 * matchTwoBonus, which PerkContainer switches on once a second card with the same bonus type is
 * collected.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Perk", menuName = "Inventory/Perk")]
public class Perk : ScriptableObject
{
    public enum PerkType
    {
        BiggerBullets,
        BouncingBullets,
        DashInvincibility,
        FireWhileDashing,
        FiringRate,
        HeartContainer,
        IncreasedDamage,
        MineBuffs,
        MovementSpeed,
        PiercingBullets,
        PowerBarGain,
        ProjectileRange,
        RemoteDetonation,
        SeedMoney,
        SelfHeal,
        SuperDuration,
        ThanksABunch
    }

    public string perkName;
    [TextArea]
    public string perkDescription;
    public Sprite perkIconSprite;

    public PerkType perkType;
    public float perkTypeValue;

    /// <summary>
    /// Optional; PerkContainer and PerkMenu test it before use.
    /// </summary>
    public MatchTwo matchTwoBonus;
}
