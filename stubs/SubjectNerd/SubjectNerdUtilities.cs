// Stand-in for SubjectNerd.Utilities (editor list helpers): the game imports it and uses nothing
// from it. A namespace is seen from another assembly only through a type in it, hence the marker.
namespace SubjectNerd.Utilities
{
    internal static class NamespaceMarker { }
}
