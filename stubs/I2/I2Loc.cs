// Stand-in for I2 Localization's I2.Loc namespace: the game imports it and uses nothing from it.
// A namespace is seen from another assembly only through a type in it, hence the marker.
namespace I2.Loc
{
    internal static class NamespaceMarker { }
}
