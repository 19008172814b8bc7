/*
 * The bride's power bar, placed on the bride's player prefab. Everything the bar does is in
 * PlayerSuper; as she is not a Groom, PlayerController gives her the shotgun, and the super
 * shotgun while her super runs.
 */
public class Bride : PlayerSuper
{
}
