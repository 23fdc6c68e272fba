// Stand-in for UniVRM's BlittableModelLevel (UniGLTF.SpringBoneJobs.Blittables): per-model spring bone settings as plain fields.
using UnityEngine;

namespace UniGLTF.SpringBoneJobs.Blittables
{
    public struct BlittableModelLevel
    {
        public Vector3 ExternalForce;
        public bool StopSpringBoneWriteback;
        public bool SupportsScalingAtRuntime;

        public BlittableModelLevel(Vector3 externalForce, bool stopSpringBoneWriteback, bool supportsScalingAtRuntime)
        {
            ExternalForce = externalForce;
            StopSpringBoneWriteback = stopSpringBoneWriteback;
            SupportsScalingAtRuntime = supportsScalingAtRuntime;
        }
    }
}
