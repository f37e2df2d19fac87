using _fenneTo.Utilities;
using UnityEngine;
using Valve.VR;
using Valve.VR.Extras;
using Valve.VR.InteractionSystem;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        #region Rig

        private static readonly string STEAMVR_OBJECTS_NAME = "SteamVRObjects";

        // Set once when the prefab turns out not to hold a SteamVR rig, so the failure is
        // reported once and not retried every frame.
        private static bool _playerRigUnusable = false;

        /// <summary>
        /// Builds the SteamVR rig from the prefab once and caches its parts: SteamVRObjects
        /// (moved by recentering), its "VRCamera" (the headset), the two hands and the hands
        /// camera. A height adjuster is put between the rig root (turned with the character) and
        /// SteamVRObjects, so seated calibration can lift the play space. False while there is
        /// no usable rig.
        /// </summary>
        private bool ensurePlayerInstance()
        {
            if (_instance != null)
                return true;
            if (_playerRigUnusable)
                return false;

            GameObject rig = _prefab != null ? Instantiate(_prefab) : null;
            Transform steamVRObjects = rig != null ? rig.transform.FindInChildren(STEAMVR_OBJECTS_NAME) : null;
            Transform vrCamera = steamVRObjects != null ? steamVRObjects.Find(CameraUtils.VR_CAMERA) : null;
            if (vrCamera == null || vrCamera.GetComponent<Camera>() == null
                || rigHand(steamVRObjects, LEFT_HAND) == null || rigHand(steamVRObjects, RIGHT_HAND) == null
                || Player.instance == null || Player.instance.hmdTransform == null)
            {
                LogUtils.LogError("Prefab " + PLAYER_PREFAB_NAME + " holds no SteamVR rig (" + STEAMVR_OBJECTS_NAME + " with "
                    + CameraUtils.VR_CAMERA + ", " + LEFT_HAND + " and " + RIGHT_HAND + " hands, a Player); the VR player stays off.");
                if (rig != null)
                    Destroy(rig);
                _playerRigUnusable = true;
                return false;
            }

            _instance = rig;
            DontDestroyOnLoad(_instance);
            DisableRigidBodies(_instance);
            _vrPlayerSteamVRObjects = steamVRObjects.gameObject;
            _vrCam = vrCamera.GetComponent<Camera>();

            _playerHeightAdjuster = new GameObject("PlayerHeightAdjuster");
            _playerHeightAdjuster.transform.SetParent(steamVRObjects.parent, false);
            steamVRObjects.SetParent(_playerHeightAdjuster.transform, false);

            Transform handsCamera = _instance.transform.FindInChildren(HANDS_CAM_NAME);
            _handsCam = handsCamera != null ? handsCamera.GetComponent<Camera>() : null;
            if (_handsCam == null)
            {
                // Without one in the prefab, the hands camera draws only the hands layer (hands,
                // lasers) over the VR camera's picture.
                var handsCameraGO = new GameObject(HANDS_CAM_NAME);
                handsCameraGO.transform.SetParent(vrCamera, false);
                _handsCam = handsCameraGO.AddComponent<Camera>();
                _handsCam.CopyFrom(_vrCam);
                _handsCam.clearFlags = CameraClearFlags.Depth;
                _handsCam.cullingMask = HANDS_LAYER_MASK;
                _handsCam.depth = _vrCam.depth + 1;
            }
            _handsCam.enabled = false;

            attachVrPlayerToMainCamera();
            // The pointers exist as soon as the rig does: VRGUI reads them once it sees the rig.
            checkAndSetHandsAndPointers();
            LogUtils.LogInfo("VR player rig created.");
            return true;
        }

        private static Hand rigHand(Transform steamVRObjects, string handName)
        {
            Transform hand = steamVRObjects.Find(handName);
            return hand != null ? hand.GetComponent<Hand>() : null;
        }

        /// <summary>
        /// Puts a VRUniversalPointer over each hand's SteamVR laser (added when the prefab's hand
        /// has none). Done again after each return to the main menu, which clears
        /// laserPointersInitialized, so a rebuilt rig gets its hands and pointers back.
        /// </summary>
        private void checkAndSetHandsAndPointers()
        {
            if (laserPointersInitialized && _leftPointer != null && _rightPointer != null)
                return;

            _leftHand = rigHand(_vrPlayerSteamVRObjects.transform, LEFT_HAND);
            _rightHand = rigHand(_vrPlayerSteamVRObjects.transform, RIGHT_HAND);
            _leftPointer = ensureHandPointer(_leftHand);
            _rightPointer = ensureHandPointer(_rightHand);
            laserPointersInitialized = true;
        }

        private static VRUniversalPointer ensureHandPointer(Hand hand)
        {
            VRUniversalPointer pointer = hand.GetComponent<VRUniversalPointer>();
            if (pointer == null)
                pointer = hand.gameObject.AddComponent<VRUniversalPointer>();
            if (pointer.steamLaserPointer == null)
                pointer.steamLaserPointer = hand.GetComponent<SteamVR_LaserPointer>();
            if (pointer.steamLaserPointer == null)
                pointer.steamLaserPointer = hand.gameObject.AddComponent<SteamVR_LaserPointer>();
            return pointer;
        }

        #endregion

        #region Attaching to the player

        /// <summary>
        /// Finds the game's local player. For a new character (first game, or after a disconnect)
        /// its eye camera, controller and UI are cached and the rig counts as not attached yet.
        /// False while no world has a local player (main menu, loading).
        /// </summary>
        private static bool locateLocalPlayer()
        {
            EntityPlayerLocal player = GameManager.Instance?.World?.GetPrimaryPlayer();
            if (player == null || player.cameraTransform == null)
                return false;

            if (player != _playerCharacter)
            {
                _playerCharacter = player;
                _playerEyeTransform = player.cameraTransform;
                _originalPlayerEyeParent = _playerEyeTransform.parent;
                _playerEyeCamera = _playerEyeTransform.GetComponent<Camera>();
                player_vp_FPController = player.GetComponent<vp_FPController>();
                playerXUi = null;
                attachedToPlayer = false;
                LogUtils.LogInfo("Local player found: " + player.entityName);
            }
            if (playerXUi == null)
                playerXUi = LocalPlayerUI.GetUIForPlayer(player)?.xui;
            return true;
        }

        /// <summary>
        /// Flat (Ally) mode has no rig: attaching only means knowing the local player.
        /// </summary>
        private void attachFlatPlayerToPlayerCharacter()
        {
            if (locateLocalPlayer())
            {
                attachedToPlayer = true;
                _playerCharacterLoaded = true;
            }
        }

        /// <summary>
        /// Hangs the rig under the local character once a game has one: its root at the
        /// character's feet, turned with it. At the main menu the rig stays free in the scene.
        /// Vehicles and astral projection move it elsewhere and back themselves.
        /// </summary>
        private void attachVrPlayerToWorldObject()
        {
            if (!locateLocalPlayer() || attachedToPlayer)
                return;

            _instance.transform.SetParent(_playerCharacter.transform, false);
            _instance.transform.localPosition = headOffset();
            _instance.transform.localEulerAngles = Vector3.zero;
            attachedToPlayer = true;
            _playerCharacterLoaded = true;
            LogUtils.LogInfo("VR player attached to " + _playerCharacter.entityName);
        }

        /// <summary>
        /// Picks up camera offsets changed from the options (SetCameraOffset marks them dirty)
        /// and, while the rig rides the character, holds it at the offset of the zoom level.
        /// </summary>
        private void maybeUpdateHeadPosition()
        {
            if (_7DVRConfig.CameraDirty())
            {
                FIRST_PERSON_OFFSET = new Vector3(_7DVRConfig.CameraXOffset(), _7DVRConfig.CameraYOffset(), _7DVRConfig.CameraZOffset());
                _7DVRConfig.CameraRefreshed();
            }

            if (attachedToPlayer && _playerCharacter != null && _instance.transform.parent == _playerCharacter.transform)
                _instance.transform.localPosition = headOffset();
        }

        private static Vector3 headOffset()
        {
            switch (_headZoomLevel)
            {
                case HeadZoomLevel.ThirdPerson0: return THIRD_PERSON_0_OFFSET;
                case HeadZoomLevel.ThirdPerson1: return THIRD_PERSON_1_OFFSET;
                case HeadZoomLevel.ThirdPerson2: return THIRD_PERSON_2_OFFSET;
                case HeadZoomLevel.ThirdPerson3: return THIRD_PERSON_3_OFFSET;
                default: return FIRST_PERSON_OFFSET;
            }
        }

        #endregion

        #region Cameras and menu input

        /// <summary>
        /// The headset shows the rig's cameras: the VR camera on, the hands camera on while the
        /// rig rides a character (the menu reset turns it off), the game's eye camera off and out
        /// of the headset (the fancy camera borrows it only while rendering). The VR camera gets
        /// its vignette, overlay measuring and ambient occlusion once, and a copy of each new
        /// character's screen effects.
        /// </summary>
        private void enableCameras()
        {
            _vrCam.enabled = true;
            _handsCam.enabled = attachedToPlayer && !disableHandsCam;

            if (cameraVignetteManager == null)
            {
                cameraVignetteManager = _vrCam.gameObject.AddComponent<VRCameraVignetteManager>();
                NGUITools.AddMissingComponent<CamRenderFunctionality>(_vrCam.gameObject);
                maybeAddAmplifyOcclusion(_vrCam);
                amplifyOcclusionEffect.enabled = _7DVRConfig.EnableVRAmbientOcclusion();
            }

            if (_playerEyeCamera != null)
            {
                _playerEyeCamera.enabled = false;
                _playerEyeCamera.stereoTargetEye = StereoTargetEyeMask.None;

                // A new character brings the game's effects manager (on its eye camera); the VR
                // camera's copy shows them unless the fancy camera renders the eye camera.
                ScreenEffects eyeEffects = _playerCharacter != null ? _playerCharacter.ScreenEffectManager : null;
                if (eyeEffects != null && eyeEffects != playerEyeCameraScreenEffectManager && eyeEffects != _vrCamScreenEffectManager)
                {
                    playerEyeCameraScreenEffectManager = eyeEffects;
                    if (_vrCamScreenEffectManager == null)
                        _vrCamScreenEffectManager = _vrCam.gameObject.AddComponent<ScreenEffects>();
                    CopyClassFields(eyeEffects, ref _vrCamScreenEffectManager);
                    _playerCharacter.ScreenEffectManager = _7DVRConfig.EnableFancyCamera() ? eyeEffects : _vrCamScreenEffectManager;
                }
            }
        }

        /// <summary>
        /// Main menu (no character): the stick walks the rig through the menu scenery along the
        /// headset's facing. The first menu frame, and Recalibrate, put the headset back over the
        /// start spot, facing the menu.
        /// </summary>
        private void MainMenuHandleInput()
        {
            if (!mainMenuIsRunning || SteamVR_Actions.main_RecalibrateAction.GetStateDown(SteamVR_Input_Sources.Any))
            {
                _instance.transform.position = MAIN_MENU_START_POSITION;
                _instance.transform.eulerAngles = Vector3.zero;
                _vrPlayerSteamVRObjects.transform.localPosition = new Vector3(-_vrCam.transform.localPosition.x, 0f, -_vrCam.transform.localPosition.z);
                _vrPlayerSteamVRObjects.transform.localEulerAngles = Vector3.zero;
                _instance.transform.Rotate(Vector3.up, MiscUtils.getSignedAngleBetweenVectorsOnPlane(_vrCam.transform.forward, Vector3.forward, Vector3.up));
                mainMenuIsRunning = true;
            }

            Vector2 move = SteamVR_Actions.main_moveAction.GetAxis(SteamVR_Input_Sources.Any);
            if (move != Vector2.zero)
            {
                Vector3 forward = Vector3.ProjectOnPlane(_vrCam.transform.forward, Vector3.up).normalized;
                Vector3 right = Vector3.ProjectOnPlane(_vrCam.transform.right, Vector3.up).normalized;
                _instance.transform.position += (forward * move.y + right * move.x) * (mainMenuMoveSpeed * Time.unscaledDeltaTime);
            }
        }

        #endregion
    }
}
