// Stand-in reset hook for the rendering area: clears the static state of Gizmos and Shader.Find (the PropertyToID table stays).
namespace UnityEngine
{
    public static partial class Host
    {
        static partial void ResetRendering()
        {
            Gizmos.color = Color.white;
            Shader.ResetFound();
        }
    }
}
