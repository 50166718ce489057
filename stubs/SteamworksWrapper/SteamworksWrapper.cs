// Stand-in for the SteamworksWrapper namespace (Steam): the game imports it and uses nothing from
// it. A namespace is seen from another assembly only through a type in it, hence the marker.
namespace SteamworksWrapper
{
    internal static class NamespaceMarker { }
}
