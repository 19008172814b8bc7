// Stand-in for the UnityEngine.Serialization, UnityEngine.Tilemaps and UnityEngine.Rendering namespaces, imported by src but with no member used.
namespace UnityEngine.Serialization
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine.Tilemaps
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine.Rendering
{
    internal static class NamespaceMarker { }
}
