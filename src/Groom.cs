/*
 * The groom's power bar, placed on the groom's player prefab. Everything the bar does is in
 * PlayerSuper; the class itself is the marker PlayerController reads: a Groom shoots the pistol,
 * and the super pistol while his super runs, where any other character gets the shotgun pair.
 */
public class Groom : PlayerSuper
{
}
