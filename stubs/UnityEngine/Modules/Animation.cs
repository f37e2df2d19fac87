// Stand-in for UnityEngine's animation module: an Animator holding per-layer state a caller sets, bones found by name, curves that evaluate.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
    }

    public class Avatar : Object { }


    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; }
        public float normalizedTime { get; set; }
        public float length { get; set; }
    }

    public class Animator : Behaviour
    {
        // The names a humanoid rig of the game gives its bones (mixamo style), looked up under the animator.
        static readonly Dictionary<HumanBodyBones, string[]> boneNames = new Dictionary<HumanBodyBones, string[]>
        {
            [HumanBodyBones.Hips] = new[] { "Hips" }, [HumanBodyBones.Spine] = new[] { "Spine" }, [HumanBodyBones.Chest] = new[] { "Spine1", "Chest" },
            [HumanBodyBones.Neck] = new[] { "Neck" }, [HumanBodyBones.Head] = new[] { "Head" },
            [HumanBodyBones.LeftUpperLeg] = new[] { "LeftUpLeg" }, [HumanBodyBones.RightUpperLeg] = new[] { "RightUpLeg" },
            [HumanBodyBones.LeftLowerLeg] = new[] { "LeftLeg" }, [HumanBodyBones.RightLowerLeg] = new[] { "RightLeg" },
            [HumanBodyBones.LeftFoot] = new[] { "LeftFoot" }, [HumanBodyBones.RightFoot] = new[] { "RightFoot" },
            [HumanBodyBones.LeftShoulder] = new[] { "LeftShoulder" }, [HumanBodyBones.RightShoulder] = new[] { "RightShoulder" },
            [HumanBodyBones.LeftUpperArm] = new[] { "LeftArm" }, [HumanBodyBones.RightUpperArm] = new[] { "RightArm" },
            [HumanBodyBones.LeftLowerArm] = new[] { "LeftForeArm" }, [HumanBodyBones.RightLowerArm] = new[] { "RightForeArm" },
            [HumanBodyBones.LeftHand] = new[] { "LeftHand" }, [HumanBodyBones.RightHand] = new[] { "RightHand" },
        };

        public readonly Dictionary<HumanBodyBones, Transform> bones = new Dictionary<HumanBodyBones, Transform>();
        public readonly List<string> layerNames = new List<string> { "Base Layer" };
        public readonly Dictionary<int, AnimatorStateInfo> currentStates = new Dictionary<int, AnimatorStateInfo>();

        public Avatar avatar { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get; set; } = 1f;

        /// <summary>
        /// Unity finds humanoid bones through the Avatar's human mapping and gives null for a
        /// non-humanoid rig. This stub ignores avatar: it matches child names against the fixed
        /// table above and caches the first hit in bones.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (bones.TryGetValue(humanBoneId, out Transform t) && t != null) return t;
            if (!boneNames.TryGetValue(humanBoneId, out string[] names)) return null;
            foreach (Transform c in GetComponentsInChildren<Transform>(true))
                if (System.Array.IndexOf(names, c.name) >= 0) return bones[humanBoneId] = c;
            return null;
        }

        public string GetLayerName(int layerIndex) => layerNames[layerIndex];

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => currentStates.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default;

        /// <summary>
        /// Unity rebinds the animated properties and restarts the default states. Here it only
        /// empties the bone cache and sets each layer's normalizedTime back to zero, keeping hash
        /// and length.
        /// </summary>
        public void Rebind()
        {
            bones.Clear();
            foreach (int layer in new List<int>(currentStates.Keys))
                currentStates[layer] = new AnimatorStateInfo { fullPathHash = currentStates[layer].fullPathHash, length = currentStates[layer].length };
        }

        /// <summary>
        /// Unity evaluates states, transitions and poses here. This stub only advances
        /// normalizedTime by deltaTime times speed over length, so a 2 s state at speed 1 gains
        /// 0.25 per 0.5 s step. It never wraps and never changes state.
        /// </summary>
        public void Update(float deltaTime)
        {
            foreach (int layer in new List<int>(currentStates.Keys))
            {
                AnimatorStateInfo s = currentStates[layer];
                if (s.length > 0f) s.normalizedTime += deltaTime * speed / s.length;
                currentStates[layer] = s;
            }
        }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));

        // Cubic Hermite between neighbouring keys; clamped to the first and last key outside them.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                     + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
