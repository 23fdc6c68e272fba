// Stand-in for UniVRM's Vrm10Instance and its runtime (UniVRM10): humanoid lookup and a spring bone runtime that keeps the model level it is handed.
using System.Collections.Generic;
using UniGLTF.SpringBoneJobs.Blittables;
using UniHumanoid;
using UnityEngine;

namespace UniVRM10
{
    public class Vrm10Instance : MonoBehaviour
    {
        Humanoid _humanoid;
        Vrm10Runtime _runtime;

        // The Humanoid on this object, looked up on first use.
        public Humanoid Humanoid
        {
            get
            {
                if (_humanoid == null) _humanoid = GetComponent<Humanoid>();
                return _humanoid;
            }
        }

        public Vrm10Runtime Runtime => _runtime ??= new Vrm10Runtime();
    }

    public class Vrm10Runtime
    {
        public IVrm10SpringBoneRuntime SpringBone { get; } = new Vrm10FastSpringboneRuntimeStandalone();
    }

    public interface IVrm10SpringBoneRuntime
    {
        void SetModelLevel(Transform modelRoot, BlittableModelLevel level);
        // Stand-in read-back: the level last handed for that model root, or default.
        BlittableModelLevel GetModelLevel(Transform modelRoot);
    }

    public class Vrm10FastSpringboneRuntimeStandalone : IVrm10SpringBoneRuntime
    {
        readonly Dictionary<Transform, BlittableModelLevel> _levels = new Dictionary<Transform, BlittableModelLevel>();

        public void SetModelLevel(Transform modelRoot, BlittableModelLevel level)
        {
            if (ReferenceEquals(modelRoot, null)) return;
            _levels[modelRoot] = level;
        }

        public BlittableModelLevel GetModelLevel(Transform modelRoot)
            => !ReferenceEquals(modelRoot, null) && _levels.TryGetValue(modelRoot, out var level) ? level : default;
    }
}
