// Stand-in for UniVRM's Humanoid (UniHumanoid): finds humanoid bones in the hierarchy below by name.
using System;
using UnityEngine;

namespace UniHumanoid
{
    public class Humanoid : MonoBehaviour
    {
        // The Transform below this one named like the enum member (exact name first, then case-insensitive), or null.
        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            if (bone < HumanBodyBones.Hips || bone >= HumanBodyBones.LastBone) return null;
            string boneName = bone.ToString();
            Transform found = Find(transform, boneName, StringComparison.Ordinal);
            if (found == null) found = Find(transform, boneName, StringComparison.OrdinalIgnoreCase);
            return found;
        }

        static Transform Find(Transform parent, string boneName, StringComparison comparison)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (string.Equals(child.name, boneName, comparison)) return child;
                Transform deeper = Find(child, boneName, comparison);
                if (deeper != null) return deeper;
            }
            return null;
        }
    }
}
