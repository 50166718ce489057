// Stand-in for Prime31's P31UI and P31Utils namespaces: the game imports them and uses nothing from
// them. A namespace is seen from another assembly only through a type in it, hence the markers.
namespace P31UI
{
    internal static class NamespaceMarker { }
}

namespace P31Utils
{
    internal static class NamespaceMarker { }
}
