// Stand-in for Unity's StyleSheet (UnityEngine.UIElements): an empty style asset.
namespace UnityEngine.UIElements
{
    public class StyleSheet : ScriptableObject { }
}
