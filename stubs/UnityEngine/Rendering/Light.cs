// Stand-in for Unity's Light (UnityEngine): a light source as plain state.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public float range = 10f;
    }
}
