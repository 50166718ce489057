// Stand-in for the Mapbox Unity SDK namespaces the game imports: it uses only the name Vector2d
// (in a using alias) and nothing else. A namespace is seen from another assembly only through a
// type in it, hence the markers.
namespace Mapbox.Utils
{
    /// A double-precision 2D vector.
    public struct Vector2d { }
}

namespace Mapbox.Unity.Map
{
    internal static class NamespaceMarker { }
}

namespace Mapbox.Unity.Utils
{
    internal static class NamespaceMarker { }
}

namespace Mapbox.Unity.MeshGeneration.Data
{
    internal static class NamespaceMarker { }
}

namespace Mapbox.Unity.MeshGeneration.Factories
{
    internal static class NamespaceMarker { }
}

namespace Mapbox.Unity.MeshGeneration.Modifiers
{
    internal static class NamespaceMarker { }
}
