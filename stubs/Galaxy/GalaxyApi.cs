// Stand-in for GOG Galaxy's Galaxy.Api namespace: the game imports it and uses nothing from it.
// A namespace is seen from another assembly only through a type in it, hence the marker.
namespace Galaxy.Api
{
    internal static class NamespaceMarker { }
}
