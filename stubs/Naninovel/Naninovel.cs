// Stand-in for the Naninovel namespace: the game imports it and uses nothing from it.
// A namespace is seen from another assembly only through a type in it, hence the marker.
namespace Naninovel
{
    internal static class NamespaceMarker { }
}
