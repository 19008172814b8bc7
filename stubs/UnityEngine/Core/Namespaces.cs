// Stand-in for the UnityEngine.Serialization and UnityEngine.Tilemaps namespaces, imported by src but with no member used.
namespace UnityEngine.Serialization
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine.Tilemaps
{
    internal static class NamespaceMarker { }
}
