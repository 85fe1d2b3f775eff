// Stand-in for the Unity engine's UnityEngine.Networking namespace: two game files import it and
// use none of its types (their HTTP goes through WWW), so only the namespace is declared.
namespace UnityEngine.Networking
{
    internal static class NamespaceMarker
    {
    }
}
