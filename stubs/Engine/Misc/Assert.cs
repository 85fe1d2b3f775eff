// Stand-in for the Unity engine's UnityEngine.Assertions namespace: three game files import it and
// call nothing from it, so the class is empty.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
