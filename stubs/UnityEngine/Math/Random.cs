// Stand-in for Unity's Random (UnityEngine): the type a script's using alias names.
namespace UnityEngine
{
    // Only named by a script's using alias; nothing draws numbers from it.
    public static class Random { }
}
