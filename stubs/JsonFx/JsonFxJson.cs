// Stand-in for JsonFx's JsonFx.Json namespace: the game imports it and uses nothing from it.
// A namespace is seen from another assembly only through a type in it, hence the marker.
namespace JsonFx.Json
{
    internal static class NamespaceMarker { }
}
