/*
 * Finds and caches the local player's camera rig, hands, weapon joints, full-body ragdoll,
 * renderers and animators, the SteamVR hand objects and the map UI, then builds a small hierarchy
 * of rotater objects under the SteamVR hands. It also does the same for other VR players, turns
 * headset movement into character rotation and movement, resets the VR rig onto the character, and
 * reacts when the ragdoll turns on or off. Most state is static and cached: every lookup runs only
 * while its field is null, so the locate methods are meant to be called repeatedly until their
 * allObjectsLocated flag turns true. LocatePlayerObjects needs the hand objects before it rebuilds
 * the first-person renderer list. ForceThirdPersonAvatar empties that list so the next check
 * rebuilds it.
 */
using System;
using System.Linq;
using System.Reflection;
using _fenneTo.Utilities;
using _fenneTo.VRCore.Network;
using _fenneTo.VRCore.UI;
using Audio;
using InControl;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Valve.VR;
using Valve.VR.InteractionSystem;

namespace _fenneTo.VRCore
{
    internal partial class VRPlayer : MonoBehaviour
    {
        /// <summary>
        /// Uses steamVR to get the VR camera's pos/rotation and applies to the main camera
        /// </summary>
        private void attachVrPlayerToMainCamera() // get VR camera stuff, have main camera follow it
        {
            if (_instance == null)
            {
                // With no instance, the HMD transform stays unset and the Main action set is not
                // activated.
                LogUtils.LogError("SteamVR Player instance is null while attaching to main camera!");
                return; // this is bad
            }

            // The HMD transform is cached from the interaction-system Player singleton, so later
            // code reads this cached reference.
            _hmdTransform = Player.instance.hmdTransform;

            // Priority 0 is passed and the disable-others flag keeps its default, so other active
            // action sets stay active.
            SteamVR_Actions.Main.Activate(SteamVR_Input_Sources.Any, 0); // activate the Main action set for all input sources
        }

        /// <summary>
        /// Scales the player's head bone to show or hide it.
        /// </summary>
        private void setHeadVisibility(bool isVisible)
        {
            var playerCharacter = getPlayerCharacter();
            if (playerCharacter != null)
            {
                // GetBoneTransform only resolves the head on a humanoid Animator. A zero scale
                // collapses every vertex skinned to the head bone and everything parented below
                // it, which hides the head without touching any renderer.
                var headBone = playerCharacter.GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.Head);
                headBone.localScale = isVisible ? new Vector3(1f, 1f, 1f) : new Vector3(0f, 0f, 0f);
            }
        }

        /// <summary>
        /// Keeps at most one occlusion effect on the camera: an existing component is reused and
        /// cached in amplifyOcclusionEffect. A new one is added only when none is found. A null
        /// camera leaves the cached field unchanged.
        /// </summary>
        private void maybeAddAmplifyOcclusion(Camera vrCamera)
        {
            if (vrCamera == null)
                return;

            amplifyOcclusionEffect = vrCamera.gameObject.GetComponent<AmplifyOcclusionEffect>();
            if (amplifyOcclusionEffect != null)
                return;

            amplifyOcclusionEffect = vrCamera.gameObject.AddComponent<AmplifyOcclusionEffect>();
        }

        private void maybeCopyPostProcessingEffects(Camera vrCamera, Camera mainCamera)
        {
        }

        /// <summary>
        /// Shallow-copies every instance field, public and non-public, of source's runtime type
        /// through reflection, so reference fields end up shared by both objects. GetFields does
        /// not return private fields declared on base classes, so those are not copied. SetValue
        /// throws if dest's type does not have the field.
        /// </summary>
        private void CopyClassFields<T>(T source, ref T dest)
        {
            var fields = source.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (var field in fields)
            {
                var value = field.GetValue(source);
                field.SetValue(dest, value);
            }
        }

        /// <summary>
        /// The "/Players" root is found once and cached; a leading slash makes Find match only a
        /// root-level object. The EntityPlayerLocal below it is searched again on every call and is
        /// not cached.
        /// </summary>
        private EntityPlayerLocal getPlayerCharacter()
        {
            if (playersRoot == null)
                playersRoot = GameObject.Find("/Players");

            if (playersRoot != null)
                return playersRoot.GetComponentInChildren<EntityPlayerLocal>();

            return null;
        }

        /// <summary>
        /// This function is to handle all one time actions that can only be performed after the game is fully loaded.
        /// </summary>
        public static void HandleOneTimeActions()
        {
            // Safe to call every frame: before the game is fully loaded it does nothing and tries
            // again next call, and once the prefs are logged the flag makes it a no-op.
            if (!oneTimeActionsDone)
            {
                if (MiscUtils.isGameFullyLoaded()) // bunch of one-time actions to do after game is fully loaded
                {
                    Log7DGamePrefs();

                    oneTimeActionsDone = true;
                }
            }
        }

        public static void Log7DGamePrefs()
        {
            // Each callback receives one text line per pref or stat, and the prefix marks which of
            // the two lists the line came from.
            GameUtils.DebugOutputGamePrefs(delegate(string _text)
            {
                LogUtils.LogInfo("GamePref." + _text);
            }); // write them to the log
            GameUtils.DebugOutputGameStats(delegate(string _text)
            {
                LogUtils.LogInfo("GameStat." + _text);
            }); // write them to the log
        }

        private bool ensureGameManager()
        {
            // FindObjectOfType scans the whole scene, so it runs only when the cache is empty. A
            // destroyed manager compares equal to null in Unity, so a new one is found after a
            // scene change.
            if (_gameManager == null)
            {
                _gameManager = FindObjectOfType<GameManager>();
                if (_gameManager == null)
                {
                    return false;
                }
            }

            return true;
        }

        private bool ensureGUIWindowManager()
        {
            // Same lazy lookup as ensureGameManager: false means no GUIWindowManager exists yet,
            // and the next call tries again.
            if (_guiWindowManager == null)
            {
                _guiWindowManager = FindObjectOfType<GUIWindowManager>();
                if (_guiWindowManager == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Used to disable all RigidBodies in the passed object and children.
        /// </summary>
        /// <param name="root"></param>
        private static void DisableRigidBodies(GameObject root)
        {
            // This deactivates the whole GameObject that carries each Rigidbody and then each
            // SphereCollider, not just the component. Because GetComponentsInChildren skips
            // inactive objects by default, colliders under objects turned off in the first loop
            // are not visited. If root itself has a Rigidbody, the second loop finds nothing.
            foreach (var r in root.GetComponentsInChildren<Rigidbody>())
            {
                r.gameObject.SetActive(false);
            }
            foreach (var s in root.GetComponentsInChildren<SphereCollider>())
            {
                s.gameObject.SetActive(false);
            }
        }


        private void handleInputs()
        {
            // The window is brought to the top only on the first call; the flag stops this from
            // repeating every frame.
            if (!_firstSetFocusDone)
            {
                Set7DaysWindowToTop();
                _firstSetFocusDone = true;
            }

            // ctrl+alt+D = turn VR Debug on
            if ((UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl)) &&
                (UnityEngine.Input.GetKey(KeyCode.LeftAlt) || UnityEngine.Input.GetKey(KeyCode.RightAlt)))
            {
                // The modifiers are checked as held keys (GetKey), but D must be pressed on this
                // very frame (GetKeyDown). This combination only turns debug on; it never turns it
                // off.
                if (UnityEngine.Input.GetKeyDown(KeyCode.D))
                {
                    _7DVRConfig.SetVRDebugOn(true);
                }
            }

        }

        /// <summary>
        /// Locates all the player objects to be used for VR hand rendering, etc.
        /// </summary>
        public static void LocatePlayerObjects()
        {
            // Works step by step: the flag is cleared, each object is looked up only while its
            // field is null, and the method returns at the first object still missing. Objects
            // already found stay cached, so a later call picks up from where this one stopped. The
            // flag turns true only when the last step is reached.
            allObjectsLocated = false;
            if (_playerCharacter == null)
            {
                return;
            }

            // These use the direct name listed in the Unity3D game editor unless specified otherwise.

            if (playerCameraGO == null)
                playerCameraGO = _playerCharacter.transform.Find("Camera")?.gameObject;
            // Transform.Find matches only a direct child named "Camera"; the ?. turns a missing
            // child into null.
            if (playerCameraGO == null)
                return;

            if (playerBaseRigFPOuter == null)
                playerBaseRigFPOuter = playerCameraGO.transform.Find("baseRigFP")?.gameObject;

            // If the match was a nested rig named "baseRigFP", step up to its parent.
            // playerBaseRigFPInner is then always the inner rig.
            if (playerBaseRigFPOuter != null && playerBaseRigFPOuter.transform.parent.name == "baseRigFP")
                playerBaseRigFPOuter = playerBaseRigFPOuter.transform.parent.gameObject;
            if (playerBaseRigFPOuter == null)
                return;

            // The inner rig is the child of the outer rig that has the same name "baseRigFP".
            if (playerBaseRigFPInner == null)
                playerBaseRigFPInner = playerBaseRigFPOuter.transform.Find("baseRigFP")?.gameObject;
            if (playerBaseRigFPInner == null)
                return;

            // The hands are looked up by name below the inner rig. Each weapon joint is then
            // looked up below its hand.
            if (playerRightHand == null)
                playerRightHand =
                    MiscUtils.getChildGameObject(playerBaseRigFPInner,
                        "RightHand");
            if (playerRightHand == null)
                return;
            if (playerLeftHand == null)
                playerLeftHand =
                    MiscUtils.getChildGameObject(playerBaseRigFPInner,
                        "LeftHand");
            if (playerLeftHand == null)
                return;
            if (playerGunJoint == null)
                playerGunJoint =
                    MiscUtils.getChildGameObject(playerRightHand, "RightWeapon");
            if (playerGunJoint == null)
                return;
            if (playerPropJoint == null)
                playerPropJoint =
                    MiscUtils.getChildGameObject(playerLeftHand, "LeftWeapon");
            if (playerPropJoint == null)
                return;

            // Graphics and Model are the third-person side of the character, separate from the
            // first-person rig under the camera.
            if (playerGraphicsGO == null)
                playerGraphicsGO = MiscUtils.getChildGameObject(_playerCharacter.gameObject, "Graphics");
            if (playerGraphicsGO == null)
                return;
            if (playerModelGO == null)
                playerModelGO = MiscUtils.getChildGameObject(playerGraphicsGO, "Model");
            if (playerModelGO == null)
                return;

            if (playerRagdollGO == null)
            {
                // Every direct child of Model is checked with a case-sensitive Contains. If more
                // than one name contains "Ragdoll", the last one wins.
                foreach (Transform xfrm in playerModelGO.transform)
                {
                    if (xfrm.name.Contains("Ragdoll"))
                        playerRagdollGO = xfrm.gameObject;
                }
            }
            if (playerRagdollGO == null)
                return; // needed for hand interactions with blocks ("IsAnimationAttackingTime" uses this)

            if (playerOriginGO == null)
                playerOriginGO = MiscUtils.getChildGameObject(playerRagdollGO, "Origin");
            if (playerOriginGO == null)
                return;

            // Contains FP ["Head"] 
            if (fullBodyHeadGO == null)
                fullBodyHeadGO = MiscUtils.getChildGameObject(playerOriginGO.gameObject, "Head");
            if (fullBodyHeadGO == null)
                return;

            // FP ["RightHand"] 
            if (fullBodyRightHandGO == null)
                fullBodyRightHandGO = MiscUtils.getChildGameObject(playerOriginGO.gameObject,
                    "RightHand");
            if (fullBodyRightHandGO == null)
                return;

            // used for melee weapons
            if (fullBodyGunJointGO == null)
                fullBodyGunJointGO = MiscUtils.getChildGameObject(fullBodyRightHandGO.gameObject,
                    "RightWeapon");
            if (fullBodyGunJointGO == null)
                return;


            // FP ["LeftHand"] 
            if (fullBodyLeftHandGO == null)
                fullBodyLeftHandGO = MiscUtils.getChildGameObject(playerOriginGO.gameObject, "LeftHand");
            if (fullBodyLeftHandGO == null)
                return;

            if (fullBodyPropJointGO == null)
                fullBodyPropJointGO = MiscUtils.getChildGameObject(fullBodyLeftHandGO.gameObject,
                    "LeftWeapon");
            if (fullBodyPropJointGO == null)
                return;

            // "body" rendering (transparency type needed for "MakeLocalPlayerBodyInvisibleVR"
            if (fullBodyRenderer_body == null || forceRebuildBody)
            {
                // If the body mesh is missing, or a rebuild was asked for, the avatar is
                // regenerated in third-person form and the lookup is tried again.
                var bodyTransform = playerRagdollGO.transform.Find("body");
                if (bodyTransform == null || forceRebuildBody)
                {
                    ForceThirdPersonAvatar();
                    bodyTransform = playerRagdollGO.transform.Find("body");
                }

                // forceRebuildBody is cleared only once a body is found. If the rebuild still
                // yields no body, the flag stays set and the next call rebuilds again.
                if (bodyTransform != null)
                {
                    fullBodyRenderer_body = bodyTransform.GetComponent<SkinnedMeshRenderer>();

                    forceRebuildBody = false;
                    if (Time.timeScale == 0) // unlock physics, because getting items, paintings, reading books, etc. sometimes locks it
                    {
                        // pauseNextFrame records that the pause was lifted here.
                        Time.timeScale = 1.0f;
                        pauseNextFrame = true;
                    }
                }
            }
            if (fullBodyRenderer_body == null)
                return;
            // The clothes mesh is optional, so a null here does not stop the method. The
            // first-person clothes are required later only when this one exists.
            if (fullBodyRenderer_bodyClothes == null)
                fullBodyRenderer_bodyClothes =
                    fullBodyRenderer_body.transform.Find("bodyClothes")?.GetComponent<SkinnedMeshRenderer>();

            // "hands" rendering (transparency type needed for "MakeLocalPlayerBodyInvisibleVR"
            if (fullBodyRenderer_hands == null)
            {
                var handsTransform = playerRagdollGO.transform.Find("hands");
                if (handsTransform != null)
                    fullBodyRenderer_hands = handsTransform.GetComponent<SkinnedMeshRenderer>();
            }
            if (fullBodyRenderer_hands == null)
                return;

            if (fullBodyAnimator == null)
                fullBodyAnimator = playerRagdollGO.GetComponent<Animator>();
            if (fullBodyAnimator == null)
                return;


            // This must come after the hands are located, because the rebuild briefly detaches
            // both hands. An empty list means nothing rendered yet, so the method stops and
            // retries later.
            CheckAndMaybeFixFirstPersonBodyRenderers();
            if (firstPersonRenderers.Count == 0)
                return;

            // Runs after the body lookup, which may have called ForceThirdPersonAvatar and moved
            // the ragdoll renderers to the local-player layer that this check tests for.
            CheckAndMaybeFixFullBodyRenderers();
            if (fullBodyRenderers.Count == 0)
                return;


            if (firstPersonBodyAnimator == null)
                firstPersonBodyAnimator = playerBaseRigFPInner.GetComponent<Animator>();
            if (firstPersonBodyAnimator == null)
                return;

            if (firstPersonRenderer_bodyClothes == null && fullBodyRenderer_bodyClothes != null)
            {
                var bodyClothesGO = MiscUtils.getChildGameObject(playerBaseRigFPInner, "bodyClothes");
                if (bodyClothesGO != null)
                    firstPersonRenderer_bodyClothes = bodyClothesGO.GetComponent<SkinnedMeshRenderer>();
            }
            // The first-person clothes are required only when the full-body clothes exist; without
            // full-body clothes this step passes with both null.
            if (firstPersonRenderer_bodyClothes == null && fullBodyRenderer_bodyClothes != null)
                return;

            // The path form of GameObject.Find looks for a LeftHand child of SteamVRObjects and
            // only finds active objects.
            if (steamVRLeftHand == null)
                steamVRLeftHand = GameObject.Find("SteamVRObjects/LeftHand");
            if (steamVRLeftHand == null)
                return;
            if (steamVRRightHand == null)
                steamVRRightHand = GameObject.Find("SteamVRObjects/RightHand");
            if (steamVRRightHand == null)
                return;

            // holding item type rotater - useful when switching from one hold type to another and the rotation math gets messed up
            if (playerLeftHandHoldTypeRotater == null)
            {
                // Each hand gets two levels: a hold-type rotater with zero offset directly under
                // the SteamVR hand, then an item rotater under it that carries the default hand
                // offsets. The hold-type level can be re-rotated without losing the per-setting
                // offsets below it.
                playerLeftHandHoldTypeRotater = new GameObject("playerLeftHandHoldTypeRotater");
                // Assigning transform.parent keeps the object's world pose, so the local position
                // and angles are set right after to place it on the hand.
                playerLeftHandHoldTypeRotater.transform.parent = steamVRLeftHand.transform;
                playerLeftHandHoldTypeRotater.transform.localPosition = Vector3.zero;
                playerLeftHandHoldTypeRotater.transform.localEulerAngles = Vector3.zero;
            }
            if (playerLeftHandHoldTypeRotater == null)
                return;

            // left hand item rotater (for various reasons/settings)
            if (playerLeftHandRotater == null)
            {
                playerLeftHandRotater = new GameObject("playerLeftHandRotater");
                playerLeftHandRotater.transform.parent = playerLeftHandHoldTypeRotater.transform;
                // The left item rotater starts from the default left-hand position and rotation
                // offsets, not from zero.
                playerLeftHandRotater.transform.localPosition = defaultLeftHandPositionOffset;
                playerLeftHandRotater.transform.localEulerAngles = defaultLeftHandRotationOffset;
            }
            if (playerLeftHandRotater == null)
                return;


            if (playerRightHandHoldTypeRotater == null)
            {
                // The right hand mirrors the left: a zero-offset hold-type rotater, then an item
                // rotater with the default right-hand offsets.
                playerRightHandHoldTypeRotater = new GameObject("playerRightHandHoldTypeRotater");
                playerRightHandHoldTypeRotater.transform.parent = steamVRRightHand.transform;
                playerRightHandHoldTypeRotater.transform.localPosition = Vector3.zero;
                playerRightHandHoldTypeRotater.transform.localEulerAngles = Vector3.zero;
            }
            if (playerRightHandHoldTypeRotater == null)
                return;

            if (playerRightHandRotater == null) // right hand item rotater (for various reasons/settings)
            {
                playerRightHandRotater = new GameObject("playerRightHandRotater");
                playerRightHandRotater.transform.parent = playerRightHandHoldTypeRotater.transform;
                playerRightHandRotater.transform.localPosition = defaultRightHandPositionOffset;
                playerRightHandRotater.transform.localEulerAngles = defaultRightHandRotationOffset;
            }
            if (playerRightHandRotater == null)
                return;


            // SteamVR Laser 
            if (playerLeftLaserRotater == null)
            {
                // The laser rotater sits directly under the SteamVR hand, next to the hold-type
                // rotater and not under it, so item hold offsets do not turn the laser. The laser
                // holder is moved under it only once, when the rotater is created.
                playerLeftLaserRotater = new GameObject("playerLeftLaserRotater");
                playerLeftLaserRotater.transform.parent = steamVRLeftHand.transform;
                playerLeftLaserRotater.transform.localPosition = Vector3.zero;
                playerLeftLaserRotater.transform.localEulerAngles = Vector3.zero;

                // parent the laser holder to the rotater so the laser follows hand movement
                leftPointer.steamLaserPointer.holder.transform.parent = playerLeftLaserRotater.transform;
			}
            if (playerLeftHandRotater == null)
                return;

            if (playerRightLaserRotater == null)
            {
                playerRightLaserRotater = new GameObject("playerRightHandRotater");
                playerRightLaserRotater.transform.parent = steamVRRightHand.transform;
                playerRightLaserRotater.transform.localPosition = Vector3.zero;
                playerRightLaserRotater.transform.localEulerAngles = Vector3.zero;

                // parent the laser holder to the rotater so the laser follows hand movement
                rightPointer.steamLaserPointer.holder.transform.parent = playerRightLaserRotater.transform;
			}
            if (playerRightHandRotater == null)
                return;

            if (playerRightHandDuplicateGunJoint == null)
            {
                // The duplicate gun joint rides on the right item rotater, so it follows the right
                // hand's hold-type and item offsets.
                playerRightHandDuplicateGunJoint = new GameObject("playerRightHandDuplicateGunJoint");
                playerRightHandDuplicateGunJoint.transform.parent = playerRightHandRotater.transform;
            }
            if (playerRightHandDuplicateGunJoint == null)
                return;


            /*
             * Map screen
             */
            if (uiRootGO == null)
            {
                // "/UIRoot" matches only a root-level object with that name.
                uiRootGO = GameObject.Find("/UIRoot");
            }
            if (uiRootGO == null)
                return;
            if (mapAreaGO == null)
            {
                mapAreaGO = MiscUtils.getChildGameObject(uiRootGO, "mapArea", true, true); // needed to get the map up in the clouds in VR
            }
            if (mapAreaGO == null)
                return;

            // Reached only when every lookup above succeeded on this call or an earlier one.
            allObjectsLocated = true;
        }


        /// <summary>
        /// Switches the local model out of first-person view and regenerates its meshes, so the
        /// ragdoll gets a full body. The head's gaze controller is removed, and every ragdoll
        /// renderer is moved to the local-player layer. Clearing the first-person list makes the
        /// next check rebuild it. It uses playerRagdollGO, which LocatePlayerObjects finds before
        /// calling this. If the character has no EModelSDCS, nothing changes.
        /// </summary>
        public static void ForceThirdPersonAvatar()
        {
            var eModel = _playerCharacter.gameObject.GetComponent<EModelSDCS>();
            if (eModel != null)
            {
                eModel.IsFPV = false;
                eModel.GenerateMeshes();

                var headGazeController = playerRagdollGO.transform.Find("head")?.GetComponent<CharacterGazeController>();
                CharacterGazeController.DestroyImmediate(headGazeController);

                foreach (var renderer in playerRagdollGO.GetComponentsInChildren<Renderer>())
                {
                    // Setting the layer here also satisfies the layer test in
                    // CheckAndMaybeFixFullBodyRenderers, so that list does not keep rebuilding.
                    renderer.gameObject.layer = LOCALPLAYER_LAYER;
                }

                firstPersonRenderers.Clear();
            }
        }

        /// <summary>
        /// The list is rebuilt when it is empty or when any entry has been destroyed (a destroyed
        /// Unity object compares equal to null). A rebuild collects every active renderer below the
        /// inner first-person rig.
        /// </summary>
        private static void CheckAndMaybeFixFirstPersonBodyRenderers()
        {
            rebuildFirstPersonRendererList = false;
            if (firstPersonRenderers.Count == 0)
            {
                rebuildFirstPersonRendererList = true;
            }

            else
            {
                foreach (var renderer in firstPersonRenderers)
                {
                    if (renderer == null)
                        rebuildFirstPersonRendererList = true;
                }
            }

            if (rebuildFirstPersonRendererList)
            {
                firstPersonRenderers.Clear();

                // Bit of a hack to prevent renderers attached to the hands
                // from being added, by detaching the hands while collecting.
                var leftHandParent = playerLeftHand.transform.parent;
                var rightHandParent = playerRightHand.transform.parent;
                // Setting the parent to null keeps the hands' world pose, and setting it back
                // afterwards does too, so the hands do not move. Their renderers, such as held
                // items, are simply left out of the collection.
                playerLeftHand.transform.parent = null;
                playerRightHand.transform.parent = null;

                foreach (var r in playerBaseRigFPInner.GetComponentsInChildren<Renderer>())
                {
                    firstPersonRenderers.Add(r);
                }

                playerLeftHand.transform.parent = leftHandParent;
                playerRightHand.transform.parent = rightHandParent;
            }
        }
        /// <summary>
        /// The list is rebuilt when it is empty, when any entry was destroyed, or when any renderer
        /// is no longer on the local-player layer. A rebuild collects every active renderer under
        /// the ragdoll.
        /// </summary>
        private static void CheckAndMaybeFixFullBodyRenderers()
        {
            rebuildFullBodyRendererList = false;
            if (fullBodyRenderers.Count == 0)
            {
                rebuildFullBodyRendererList = true;
            }

            else
            {
                foreach (var renderer in fullBodyRenderers)
                {
                    if (renderer == null || renderer.gameObject.layer != LOCALPLAYER_LAYER)
                        rebuildFullBodyRendererList = true;
                }
            }

            if (rebuildFullBodyRendererList)
            {
                fullBodyRenderers.Clear();

                foreach (var r in playerRagdollGO.GetComponentsInChildren<Renderer>())
                {
                    fullBodyRenderers.Add(r);
                }
            }
        }

        /// <summary>
        /// Runs the same step-by-step lookup as LocatePlayerObjects for each remote VR player
        /// listed by the network manager, keeping the cached objects on that player's own record. A
        /// failed step moves on to the next player, so each record has its own allObjectsLocated
        /// state.
        /// </summary>
        public static void LocateOtherPlayerObjects()
        {
            foreach (var entityID in VRNetManager.otherVRPlayersList)
            {
                var otherVRPlayer = otherVRPlayers[entityID];
                var entity = GetOtherPlayer(entityID);
                // A missing record, entity or object skips only this player; the others are still
                // located this frame.
                if (otherVRPlayer == null || entity == null)
                    continue;

                // Cleared on every pass and set again only when this player's chain finishes, so a
                // player whose objects disappear reads as not located.
                otherVRPlayer.allObjectsLocated = false;
                if (otherVRPlayer.playerGameObject == null)
                    otherVRPlayer.playerGameObject = entity.gameObject;
                if (otherVRPlayer.playerGameObject == null)
                    continue;
                // Physics is a sibling of the player object under the same parent, not a child of
                // it.
                if (otherVRPlayer.playerPhysicsGO == null)
                    otherVRPlayer.playerPhysicsGO = otherVRPlayer.playerGameObject.transform.parent
                        .Find("Physics")?.gameObject;
                if (otherVRPlayer.playerPhysicsGO == null)
                    continue;
                if (otherVRPlayer.playerGraphicsGO == null)
                    otherVRPlayer.playerGraphicsGO =
                        otherVRPlayer.playerGameObject.transform.Find("Graphics")?.gameObject;
                if (otherVRPlayer.playerGraphicsGO == null)
                    continue;
                if (otherVRPlayer.playerModelGO == null)
                    otherVRPlayer.playerModelGO = otherVRPlayer.playerGraphicsGO.transform.Find("Model")?.gameObject;
                if (otherVRPlayer.playerModelGO == null)
                    continue;

                if (otherVRPlayer.playerRagdollGO == null)
                {
                    // As with the local player, the last direct child of Model whose name contains
                    // "Ragdoll" is used.
                    foreach (Transform xfrm in otherVRPlayer.playerModelGO.transform)
                    {
                        if (xfrm.name.Contains("Ragdoll"))
                            otherVRPlayer.playerRagdollGO = xfrm.gameObject;
                    }
                }
                if (otherVRPlayer.playerRagdollGO == null)
                    continue;
                if (otherVRPlayer.playerOriginGO == null)
                    otherVRPlayer.playerOriginGO =
                        otherVRPlayer.playerRagdollGO.transform.Find("Origin")?.gameObject;
                if (otherVRPlayer.playerOriginGO == null)
                    continue;

                if (otherVRPlayer.fullBodyAnimator == null)
                    otherVRPlayer.fullBodyAnimator = otherVRPlayer.playerRagdollGO.GetComponent<Animator>();
                if (otherVRPlayer.fullBodyAnimator == null)
                    continue;


                otherVRPlayer.allObjectsLocated = true;
            }
        }

        /// <summary>
        /// Sets the player character's rotation and some offset data for VR.
        /// This is separate from the player movement system.
        /// </summary>
        private void updatePlayerCharacterTransform()
        {
            if (_playerCharacter == null) // reset while no player character exists yet (start of each game/level)
            {
                // Zeroing the last HMD values here also makes the first frame with a character
                // skip the delta steps below and only record a baseline.
                _lastHmdLocalPosition = Vector3.zero;
                _lastHmdLocalEulerAngles = Vector3.zero;
                _vrPlayerSteamVRObjects.transform.localPosition = Vector3.zero;
                _vrPlayerSteamVRObjects.transform.localEulerAngles = Vector3.zero;
                return;
            }

            var hmdTransform = Player.instance.hmdTransform;
            var localDelta = new Vector3(0, 0, 0);
            var playerGlobalDeltas = new Vector3(0, 0, 0);
            var currentPlayer_GlobalRotationY = 0.0f;

            if (attachedToPlayer)
            {
                // The headset does not drive the character while it is in a vehicle, ragdolled or
                // dead. In those states the last HMD values are not updated either.
                if (!isAttachedToVehicle() &&
                    !_playerCharacter.emodel.IsRagdollActive && !_playerCharacter.IsDead()) // do not drive if this is true!
                {
                    // applying headset rotation deltas to character rotation back in the game world
                    if (_lastHmdLocalEulerAngles != Vector3.zero)
                    {
                        // The character turns by the headset's yaw change, and the VR rig root
                        // turns by the opposite amount, so the view stays put while the body
                        // follows. Example: last yaw 350, now 10, so deltaRotY is -340, which
                        // leaves the same orientation as +20.
                        var deltaRotY = hmdTransform.localEulerAngles.y - _lastHmdLocalEulerAngles.y;
                        _playerCharacter.SetRotation(new Vector3(0,
                            _playerCharacter.transform.eulerAngles.y + deltaRotY, 0));
                        _instance.transform.localEulerAngles = new Vector3(0,
                            _instance.transform.localEulerAngles.y - deltaRotY, 0);
                    }

                    // Stored even on a skipped first frame, so the next frame has a baseline to
                    // diff against.
                    _lastHmdLocalEulerAngles = hmdTransform.localEulerAngles;

                    // applying headset movement deltas to character position in the game world
                    if (_lastHmdLocalPosition != Vector3.zero)
                    {
                        // get our current HMD pos delta, flatten it
                        localDelta = hmdTransform.localPosition - _lastHmdLocalPosition;
                        // Dropping y keeps vertical head motion, such as crouching in real life,
                        // from moving the character.
                        localDelta.y = 0.0f;
                        // The HMD-local delta is turned into a world delta by the character's yaw
                        // minus the HMD's local yaw. Example: yaw 90 and local yaw 30 give 60, so
                        // a local step of (0, 0, 0.1) becomes about (0.087, 0, 0.05).
                        currentPlayer_GlobalRotationY =
                            _playerCharacter.rotation.y - hmdTransform.localRotation.eulerAngles
                                .y;
                        var localToGlobalRot = Quaternion.Euler(0f, currentPlayer_GlobalRotationY, 0f);
                        playerGlobalDeltas = localToGlobalRot * localDelta;
                        _playerCharacter.position =
                            _playerCharacter.position +
                            playerGlobalDeltas;
                        // Both the entity position and its physics transform move by the same
                        // world delta, so the two stay aligned.
                        _playerCharacter.PhysicsTransform.position =
                            _playerCharacter.PhysicsTransform.position +
                            playerGlobalDeltas;

                        // The transform position has to be captured before SetPosition, which also
                        // moves the transform, and restored after it.
                        var safeKeeper = _playerCharacter.transform.position;
                        player_vp_FPController.SetPosition(player_vp_FPController.SmoothPosition +
                                                           playerGlobalDeltas);
                        _playerCharacter.transform.position =
                            safeKeeper; // setting smooth position moves _playerCharacter.transform.position with it, so restore it

                        // The SteamVR object root moves by the opposite world delta, which cancels
                        // the headset offset that was just passed on to the character.
                        _vrPlayerSteamVRObjects.transform.position -= playerGlobalDeltas;
                    }

                    // Stored after the delta is applied, so the next frame measures only new
                    // headset movement.
                    _lastHmdLocalPosition = hmdTransform.localPosition;
                }
            }
        }


        /// <summary>
        /// Resets the player character position to match the VR hmd position and rotation to match VR hmd
        /// </summary>
        public static void ResetVRPositionAndRotation()
        {
            // The rig root is reset first, then the SteamVR objects are offset by the negated
            // camera x and z, which puts the headset horizontally over the rig origin. y stays 0,
            // so floor height is kept. Example: a camera at local (0.3, 1.7, -0.2) gives an offset
            // of (-0.3, 0, 0.2).
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localEulerAngles = Vector3.zero;
            // Reset position to 0,0,0...
            _vrPlayerSteamVRObjects.transform.localPosition = new Vector3(
                _vrCam.transform.localPosition.x * -1, 0, _vrCam.transform.localPosition.z * -1);
            _vrPlayerSteamVRObjects.transform.localEulerAngles = Vector3.zero;

            // get angle between hmd forward vector and _playerCharacter, apply as y-axis diff
            var extraYRotation = MiscUtils.getSignedAngleBetweenVectorsOnPlane(_vrCam.transform.forward,
                _playerCharacter.transform.forward, Vector3.up);
            // Turning the rig root by the signed angle, measured on the horizontal plane, from the
            // headset's forward to the character's forward points the view where the character
            // faces.
            instance.transform.Rotate(Vector3.up, extraYRotation);

            // Clearing the last HMD values makes the next update take a fresh baseline, instead of
            // reading the reset as head movement.
            _lastHmdLocalPosition = Vector3.zero;
            _lastHmdLocalEulerAngles = Vector3.zero;

            // Match character position to VR position...
            if (playerModelGO != null)
                playerModelGO.transform.localPosition = PLAYER_AVATAR_DEFAULT_LOCALPOSITION;
            if (vroidAvatarGO != null)
                vroidAvatarGO.transform.localPosition = VROID_AVATAR_DEFAULT_LOCALPOSITION;

            // Destroy existing shards
            VRGUI.DestroyAllShards();
            SuperShard.DestroyAllSuperShards();
        }

        /// <summary>
        /// Acts only on a change in ragdoll state and only after the game is fully loaded; before
        /// then the last-frame value is not updated. When the ragdoll starts, the player is
        /// detached from any vehicle and astral projection starts. When it ends, projection ends
        /// only if the player is alive. A death leaves it running, but the state change is still
        /// recorded.
        /// </summary>
        public static void HandlePlayerRagdoll()
        {
            if (MiscUtils.isGameFullyLoaded())
            {
                var playerRagdollThisFrame = _playerCharacter.emodel.IsRagdollActive;
                if (playerRagdollThisFrame != playerRagdollLastFrame)
                {
                    if (playerRagdollThisFrame)
                    {
                        // player ragdoll activated
                        if (isAttachedToVehicle())
                        {
                            _playerCharacter.SendDetach();
                        }

                        StartAstralProjection();
                    }
                    else
                    {
                        // ragdoll ended while the player is still alive
                        if (!_playerCharacter.IsDead())
                        {
                            EndAstralProjection();
                        }
                    }

                    playerRagdollLastFrame = playerRagdollThisFrame;
                }
            }
        }
    }
}
