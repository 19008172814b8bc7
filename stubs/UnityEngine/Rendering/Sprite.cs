// Stand-in for UnityEngine.Sprite: an image asset known by its name (host and tests create them with new Sprite { name = ... }).
namespace UnityEngine
{
    public sealed class Sprite : Object { }
}
