// Stands in for the Unity engine's UnityEngine.UI namespace, which the race cameras import but do
// not use.
namespace UnityEngine.UI
{
    internal static class Placeholder { }
}
