// Stand-in for HDRP (UnityEngine.Rendering.HighDefinition): camera anti-aliasing setting and post-processing volume components as plain state.
namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>
    /// This stub keeps only the anti-aliasing mode; HDRP's class holds many more camera settings.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode
        {
            None = 0,
            FastApproximateAntialiasing = 1,
            TemporalAntialiasing = 2,
            SubpixelMorphologicalAntiAliasing = 3
        }

        public AntialiasingMode antialiasing = AntialiasingMode.None;
    }

    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class FilmGrain : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
