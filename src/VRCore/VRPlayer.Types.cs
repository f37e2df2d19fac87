/*
 * Nested data types for VRPlayer, with no behaviour of their own: a per-player record that groups
 * scene objects, IK components and cached seat, pelvis and gun-joint poses; a struct of arm bone
 * objects; a struct pairing a capsule object with two sphere objects and a radius; and an ordered
 * zoom-level enum.
 */
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;
using _fenneTo.Utilities;
using _fenneTo.Patches;
using Unity.XR.OpenVR;
using Valve.VR;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        /// <summary>
        /// A class rather than a struct, so every holder of a reference sees the same record and
        /// field writes are shared.
        /// </summary>
        public class OtherPlayerVRData
        {
            public bool allObjectsLocated;

            public GameObject playerPhysicsGO;
            public GameObject playerGameObject;
            public GameObject playerGraphicsGO;
            public GameObject playerModelGO;
            public GameObject playerRagdollGO;
            public GameObject playerOriginGO;
            public VRIK vrik;
            public Animator fullBodyAnimator;
            public VRIKAnimatedLocomotion animatorControls;
            public Vector3 playerOriginPosition;
            public GameObject receivedHeadGO;
            public GameObject receivedLeftArmGO;
            public GameObject receivedRightArmGO;
            /// <summary>
            /// Defaults to false, so a new record starts as not attached to a vehicle.
            /// </summary>
            public bool attachedToVehicleLastFrame = false;
            public GameObject vrikPelvisTarget;
            public GameObject vehicleVRPlayerLocation;
            public Vector3 vehicleSeatPosition;
            public Vector3 vehicleSeatEulerAngles;
            public Vector3 defaultPelvisLocalPos;
            public Quaternion defaultPelvisLocalRot;
            public int holdingItemIdxLastChecked;
            /// <summary>
            /// Starts false, so no held-item transform data counts as received until something sets
            /// it.
            /// </summary>
            public bool heldItemTransformDataReceived = false;
            public bool leftHanded = false;
            public bool handsSwapped = false;
            public GameObject heldItemGO;
            public GameObject heldItemLocationOnVRIKTarget;
            public GameObject propItemGO;
            public GameObject propItemLocationOnVRIKTarget;
            public float enableVRIKDelayStartTime = 0f;
            public Dictionary<Transform, Transform> matchingHandParts;
            /// <summary>
            /// Starts at 1, the neutral multiplier, so an unset record applies no height scaling.
            /// </summary>
            public float playerHeightScale = 1f;

            /// <summary>
            /// Two further VRIK references besides vrik, so code must pick which one a given step
            /// drives.
            /// </summary>
            public VRIK playerVRoidVRIK;
            public VRIK playerNormalVRIK;
            public GameObject vroidAvatarGO;
            public GameObject vroidRootGO;
            public Animator vroidAvatarAnimator;
            public VRIKAnimatedLocomotion vroidAvatarAnimatorControls;
            public Transform vroidReferenceAvatarLeftHandTransform;
            public Transform vroidReferenceAvatarRightHandTransform;
            public Component vroidIKAdjust;
            public Vector3 vroidDefaultPelvisLocalPos;
            public Quaternion vroidDefaultPelvisLocalRot;
            public GameObject vroidReferenceGunjoint;
            public GameObject normalGunjoint;
            public Vector3 vroidReferenceGunjointStoredPos;
            public Quaternion vroidReferenceGunjointStoredRot;
        }

        /// <summary>
        /// A struct, so assigning it copies all ten references; setting a field on a copy leaves
        /// the original unchanged.
        /// </summary>
        public struct ArmGOs
        {
            public GameObject armsRoot;
            public GameObject leftShoulder;
            public GameObject leftArm;
            public GameObject leftForeArm;
            public GameObject leftHand;
            public GameObject rightShoulder;
            public GameObject rightArm;
            public GameObject rightForeArm;
            public GameObject rightHand;
            public GameObject gunJoint;
        }
        public struct DetailedCapsule
        {
            public GameObject capsule;
            public GameObject sphere1;
            public GameObject sphere2;
            public float radius;

        }

        /// <summary>
        /// FirstPerson is 0, so default(HeadZoomLevel) and an uninitialised field mean first
        /// person; the four third-person levels follow as 1 to 4.
        /// </summary>
        private enum HeadZoomLevel
        {
            FirstPerson = 0,
            ThirdPerson0 = 1,
            ThirdPerson1 = 2,
            ThirdPerson2 = 3,
            ThirdPerson3 = 4
        }
    }
}
