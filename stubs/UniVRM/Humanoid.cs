// Stand-in for UniVRM's Humanoid (UniHumanoid): finds humanoid bones in the hierarchy below by name.
using UnityEngine;

namespace UniHumanoid
{
    public class Humanoid : MonoBehaviour
    {
        // The first Transform below this one (depth first) named like the enum member, or null.
        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            if (bone < HumanBodyBones.Hips || bone >= HumanBodyBones.LastBone) return null;
            string boneName = bone.ToString();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t != transform && t.name == boneName) return t;
            return null;
        }
    }
}
