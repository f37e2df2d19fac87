// Stand-in for RootMotion FinalIK's VRIK: bone references, IK targets and weights; each LateUpdate it puts the head and hands on their targets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class VRIK : MonoBehaviour
    {
        public class References
        {
            public Transform root, pelvis, spine, chest, neck, head;
            public Transform leftShoulder, leftUpperArm, leftForearm, leftHand;
            public Transform rightShoulder, rightUpperArm, rightForearm, rightHand;
            public Transform leftThigh, leftCalf, leftFoot, leftToes;
            public Transform rightThigh, rightCalf, rightFoot, rightToes;

            internal IEnumerable<Transform> All => new[] { root, pelvis, spine, chest, neck, head, leftShoulder, leftUpperArm, leftForearm, leftHand,
                rightShoulder, rightUpperArm, rightForearm, rightHand, leftThigh, leftCalf, leftFoot, leftToes, rightThigh, rightCalf, rightFoot, rightToes }.Where(t => t != null);
        }

        public References references = new References();
        public IKSolverVR solver = new IKSolverVR();

        // Fills the references from the humanoid Animator under this object, as FinalIK does.
        public void AutoDetectReferences()
        {
            var animator = GetComponentInChildren<Animator>();
            references = new References { root = transform };
            if (animator == null) return;
            Transform Bone(HumanBodyBones b) => animator.GetBoneTransform(b);
            references.pelvis = Bone(HumanBodyBones.Hips);
            references.spine = Bone(HumanBodyBones.Spine);
            references.chest = Bone(HumanBodyBones.Chest);
            references.neck = Bone(HumanBodyBones.Neck);
            references.head = Bone(HumanBodyBones.Head);
            references.leftShoulder = Bone(HumanBodyBones.LeftShoulder);
            references.leftUpperArm = Bone(HumanBodyBones.LeftUpperArm);
            references.leftForearm = Bone(HumanBodyBones.LeftLowerArm);
            references.leftHand = Bone(HumanBodyBones.LeftHand);
            references.rightShoulder = Bone(HumanBodyBones.RightShoulder);
            references.rightUpperArm = Bone(HumanBodyBones.RightUpperArm);
            references.rightForearm = Bone(HumanBodyBones.RightLowerArm);
            references.rightHand = Bone(HumanBodyBones.RightHand);
            references.leftThigh = Bone(HumanBodyBones.LeftUpperLeg);
            references.leftCalf = Bone(HumanBodyBones.LeftLowerLeg);
            references.leftFoot = Bone(HumanBodyBones.LeftFoot);
            references.rightThigh = Bone(HumanBodyBones.RightUpperLeg);
            references.rightCalf = Bone(HumanBodyBones.RightLowerLeg);
            references.rightFoot = Bone(HumanBodyBones.RightFoot);
            solver.Reset();
        }

        void LateUpdate() => solver.Solve(references);
    }

    public class IKSolverVR
    {
        public class Spine
        {
            public Transform headTarget;
            public float maintainPelvisPosition = 0.2f;
        }

        public class Arm
        {
            public Transform target;
            public float positionWeight = 1f;
            public float rotationWeight = 1f;
        }

        public class Leg
        {
            public float positionWeight;
            public float rotationWeight;
        }

        public class Locomotion
        {
            public enum Mode { Procedural, Animated, ExternalRotation }
            public Mode mode;
        }

        public Spine spine = new Spine();
        public Arm leftArm = new Arm();
        public Arm rightArm = new Arm();
        public Leg leftLeg = new Leg();
        public Leg rightLeg = new Leg();
        public Locomotion locomotion = new Locomotion();

        // The bones' local pose when the solver started: what FixTransforms puts back.
        Dictionary<Transform, (Vector3 position, Quaternion rotation)> defaultPose;
        VRIK.References solvedReferences;

        public void Reset() { defaultPose = null; }

        public void FixTransforms()
        {
            if (defaultPose == null) return;
            foreach (var pair in defaultPose)
            {
                if (pair.Key == null) continue;
                pair.Key.localPosition = pair.Value.position;
                pair.Key.localRotation = pair.Value.rotation;
            }
        }

        /// <summary>
        /// Only the head and the two hands are moved: the pelvis, spine bending, legs, locomotion
        /// and maintainPelvisPosition are ignored, whereas FinalIK solves the whole body toward its
        /// targets.
        /// </summary>
        internal void Solve(VRIK.References references)
        {
            if (references == null) return;
            if (defaultPose == null || solvedReferences != references)
            {
                solvedReferences = references;
                defaultPose = references.All.Distinct().ToDictionary(t => t, t => (t.localPosition, t.localRotation));
            }
            if (spine.headTarget != null && references.head != null)
            {
                references.head.position = spine.headTarget.position;
                references.head.rotation = spine.headTarget.rotation;
            }
            Reach(references.leftHand, leftArm);
            Reach(references.rightHand, rightArm);
        }

        static void Reach(Transform hand, Arm arm)
        {
            if (hand == null || arm.target == null) return;
            // Hands are blended straight to their targets without bending the upper arm or
            // forearm, unlike FinalIK, which moves the whole arm chain.
            hand.position = Vector3.Lerp(hand.position, arm.target.position, arm.positionWeight);
            hand.rotation = Quaternion.Slerp(hand.rotation, arm.target.rotation, arm.rotationWeight);
        }
    }

    // Only named by the plug-in (a using static); it reads nothing from it.
    public class Grounding
    {
    }
}
