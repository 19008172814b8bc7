/// <summary>
/// Enemy subtype that adds no members of its own to Enemy.
/// </summary>
public class Guest : Enemy
{
}
