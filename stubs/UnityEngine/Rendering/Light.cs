// Stand-in for Unity's Light (UnityEngine): a light source that is only switched on and off.
namespace UnityEngine
{
    public class Light : Behaviour { }
}
