/*
 * Runs the local VR player and its rig every frame, and also keeps some work going for other
 * players. Awake resolves layer indices, hooks the before-render callback and, only when VR player
 * mode is on, loads prefabs, records the game window handle and pulls that window to the front. In
 * VR mode, Update runs a fixed chain: instance and GUI checks, main-menu scenery, head position,
 * world attachment, cameras, hands and pointers, input, character, VRIK, held item, keyboard and
 * post-processing; outside VR mode it attaches the flat player instead. LateUpdate then solves
 * VRIK, held-item changes and vehicles, for the local player and for others. Rig objects and state
 * are shared through static fields, so other code reaches them without a reference to the
 * component.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Policy;
using _fenneTo.Utilities;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.SpatialTracking;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Screen = UnityEngine.Screen;

namespace _fenneTo.VRCore
{
    partial class VRPlayer : MonoBehaviour
    {
        #region Layers
        /// <summary>
        /// Filled by Awake from layer names through LayerMask.NameToLayer, which gives -1 when no
        /// layer has that name.
        /// </summary>
        public static int LOCALPLAYER_LAYER;
        public static int HOLDINGITEM_LAYER;

        #endregion
        
        #region HandHolders and Targets

        private GameObject fineTuneObject;
        private Transform fineTuneObjectParent;

        /// <summary>
        /// Created on demand by Update through InstantiateMeshHelper whenever meshHelperGO is
        /// missing or has been destroyed.
        /// </summary>
        public static GameObject meshHelperGO;
        public static MeshHelper meshHelper;
        
        #region Concerning VR Stuff
        
        public static GameObject steamVRLeftHand;
        public static GameObject steamVRRightHand;
        public static GameObject playerLeftLaserRotater;
        public static GameObject playerRightLaserRotater;
        public static GameObject playerLeftHandHoldTypeRotater;
        public static GameObject playerLeftHandRotater;
        public static GameObject playerRightHandHoldTypeRotater;
        public static GameObject playerRightHandRotater;
        public static GameObject duplicateHeldItemRotater;
        public static GameObject duplicatePropItemRotater;
        public static GameObject duplicateHeldItemSouthpawMirrorer;
        public static GameObject duplicatePropItemSouthpawMirrorer;
        
        public static GameObject fakeRightHand;
        public static GameObject fakeGunJoint;
        public static GameObject fakeLeftHand;
        public static GameObject fakePropJoint;

        public static GameObject playerRightHandDuplicateGunJoint;
        public static GameObject playerCameraGO;
        public static GameObject playerBaseRigFPOuter;
        public static GameObject playerBaseRigFPInner;
        public static GameObject playerLeftHand;
        public static GameObject playerRightHand;
        public static GameObject playerGunJoint;
        public static GameObject playerPropJoint;
        #endregion
        #endregion

        #region Height Adjustment
        private static GameObject _playerHeightAdjuster;
        private static bool seatedModeLastFrame = false;
        private static GameObject _playerCrouchHeightAdjuster;
        #endregion

        #region Get It On

        /// <summary>
        /// Set at the end of a VR-mode Awake and returned by GetVRPlayerInstance; only one
        /// component is remembered, and a later Awake replaces it.
        /// </summary>
        private static VRPlayer VRPlayerInstance;
        public static ItemClass _heldItem;
        public static GameObject characterHeldItemGO;
        public static GameObject characterPropItemGO;
        public static GameObject characterTempPropItemGO;
        public static GameObject duplicateHeldItemGO;
        public static GameObject duplicatePropItemGO;
        
        public static GameObject emptyHandCharacterHeldItemGO;
        public static GameObject emptyHandCharacterPropItemGO;
        public static bool characterHeldItemGOXScaleNormallyPositive;
        public static bool characterPropItemGOXScaleNormallyPositive;
        public static Transform characterHeldItemGONormalParent;
        public static Transform characterPropItemGONormalParent;
        public static Material brokenMaterial;

        private DetailedCapsule _heldItemRangeCapsule;
        public static GameObject vrHeldItemGameObject;
        public static GameObject vrHeldItemPropGameObject;
        public static VRHeldItem vrHeldItem;
        public static VRHeldItem vrHeldItemProp;
        private static GameObject _prefab;
        private static GameObject _instance;
        public static Camera _vrCam;
        private static Camera _handsCam;
        private static Camera _skyboxCam;

        private static TrackedPoseDriver _vrCamTrackedPoseDriver;
        private AmplifyOcclusionEffect amplifyOcclusionEffect;
        public static LANTALOR.FSR.FSR3_BIRP FSR3Component;
        public static vp_FPController player_vp_FPController;
        public static GameManager _gameManager;

        public static GUIWindowManager _guiWindowManager;
        public static XUi playerXUi;
        public static EntityPlayerLocal _playerCharacter;
        public static bool _playerCharacterLoaded = false;
        public static Transform _playerEyeTransform;
        public static Camera _playerEyeCamera;
        public static LocalPlayerCamera localPlayerCameraTFPComponent;
        public static VRCameraVignetteManager cameraVignetteManager;
        
        public static Transform _hmdTransform;
        /// <summary>
        /// Zeroed in Awake before any head tracking has been read.
        /// </summary>
        private static Vector3 _lastHmdLocalEulerAngles;
        private static Vector3 _lastHmdLocalPosition;

        private static GameObject _vrPlayerSteamVRObjects;

        
        private static GameObject _leftPointerGO;
        private static GameObject _rightPointerGO;
        public static VRUniversalPointer leftPointer
        {
            get { return _leftPointer; }
        }
        public static VRUniversalPointer rightPointer
        {
            get { return _rightPointer; }
        }
        /// <summary>
        /// The left pointer is checked first, so when both lasers are enabled the left one is
        /// returned; null when neither pointer exists or neither laser is enabled.
        /// </summary>
        public static VRUniversalPointer activePointer
        {
            get
            {
                if (leftPointer != null && leftPointer.steamLaserPointer.enabled)
                {
                    return leftPointer;
                }
                if (rightPointer != null && rightPointer.steamLaserPointer.enabled)
                {
                    return rightPointer;
                }
                return null;
            }
        }


        /// <summary>
        /// True only when the head zoom is first person and the rig is attached to the player;
        /// either alone is not enough.
        /// </summary>
        public static bool inFirstPerson
        {
            get
            {
                return _headZoomLevel == HeadZoomLevel.FirstPerson && attachedToPlayer;
            }
        }

        /// <summary>
        /// Read-only access to the static _instance object.
        /// </summary>
        public static GameObject instance
        {
            get
            {
                return _instance;
            }
        }
        
        private UnityEngine.Camera _defaultUIRootCamera;
        public static UnityEngine.Camera _defaultWeaponCamera;
        private UnityEngine.Camera _defaultPlayerCamera;
        private UnityEngine.Camera _defaultOcclusionCamera;
        public static Hand _leftHand;
        public static VRUniversalPointer _leftPointer;
        public static Hand _rightHand;
        public static VRUniversalPointer _rightPointer;
        /// <summary>
        /// Set to RIGHT_HAND in Awake, and only in VR player mode.
        /// </summary>
        public static string preferredHand;
        private static SkinnedMeshRenderer _leftHandRenderer;
        private static SkinnedMeshRenderer _rightHandRenderer;
        #endregion

        #region Custom Transforms Data
        private static _7DVRHeldItemConfig.ItemData rightCustomConfig;
        private static _7DVRHeldItemConfig.ItemData leftCustomConfig;
        private static _7DVRHeldItemConfig.HoldTypeData holdTypeCustomConfig;

        
        #endregion
        #region VRIK
        public static VRIK playerVRIK;
        public static GameObject vrikHeadTarget;
        public static GameObject vrikLeftHandTarget;
        public static GameObject vrikRightHandTarget;
        public static GameObject vrikPelvisTarget;
        private static float defaultCharacterCenterToHeadHeight;
        private static float seatedCharacterCenterToHeadHeight;
        
        #endregion
        #region VEHICLE STUFFS
        private static GameObject vehicleVRPlayerLocation;
        private static Vector3 preVehicleVRPlayerLocalPosition;
        private static Quaternion preVehicleVRPlayerLocalRotation;
        public static GameObject vehicleActualGameObject;
        private static GameObject vehicleVRPlayerComfortRotationOffsetter;
        public static GameObject vehicleVRPlayerComfortPositionOffsetter;
        private static GameObject vehicleComfortHeadTracker;
        #endregion

        #region Player Animations
        public static GameObject playerGraphicsGO;
        public static GameObject playerModelGO;
        public static GameObject playerRagdollGO;
        public static GameObject playerOriginGO;
        private static SkinnedMeshRenderer fullBodyRenderer_body;
        private static SkinnedMeshRenderer fullBodyRenderer_bodyClothes;
        private static SkinnedMeshRenderer fullBodyRenderer_hands;
        private static SkinnedMeshRenderer firstPersonRenderer_bodyClothes;
        public static Animator firstPersonBodyAnimator;
        public static Animator fullBodyAnimator;
        private static VRIKAnimatedLocomotion fullBodyAnimatorControls;
        private static GameObject fullBodyHeadGO;
        private static GameObject fullBodyRightHandGO;
        private static GameObject fullBodyGunJointGO;
        private static GameObject fullBodyLeftHandGO;
        private static GameObject fullBodyPropJointGO;
        private Vector3 fullBodyHeadGO_OriginalScale;
        public static GameObject debugPlayerRagdollGOCopy;
        private static Renderer debugPlayerRagdollCopyRenderer;
        #endregion

        #region VR Stuffs
        public static GameObject _VRKeysGO;
        public static VRKeys.Keyboard _virtualKeyboard;
        private static GameObject _vrkeysPrefab;
        private static GameObject _vrMainMenuSceneryPrefab;
        public static GameObject vrMainMenuSceneryGO;
        private static GameObject _3DRenderTexturesGO;
        private static GameObject _characterPreviewGO;
        #endregion

        public static bool isPhysicalSneaking = false;
        private float standingHMDHeight;
        public static bool isLadderAttached = false;

        public static VRIKAnimatedLocomotion vroidAvatarAnimatorControls;
        public static GameObject vroidHeadGO;
        public static Vector3 vroidHeadGO_OriginalScale;
        #region Window Handle Management Stuffs
        /// <summary>
        /// Win32 window calls used by Set7DaysWindowToTop and CheckAndSetGameFocus to bring the
        /// game window forward; these bind to user32.dll, so they only work on Windows.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetActiveWindow();
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern uint SetActiveWindow(IntPtr hWnd);
        [DllImport("user32.dll", EntryPoint = "SetWindowPos", SetLastError = true)]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_SHOWWINDOW = 0x0040;
        /// <summary>
        /// Handle of the window that was active when Awake ran; CheckAndSetGameFocus compares the
        /// current active window against it.
        /// </summary>
        private static IntPtr _gameSystemWindowID;
        #endregion
        
        private static bool rebuildFirstPersonRendererList = false;
        private static bool rebuildFullBodyRendererList = false;
        #region Debug Stuffs

        public static GameObject astralProjectionCameraSpot;
        public static GameObject heldItemPlacementOnVRIKTarget;
        public static GameObject propItemPlacementOnVRIKTarget;
        private static GameObject duplicateHeldItemGOLastFrame;
        private static GameObject duplicatePropItemGOLastFrame;
        private static Vector3 tempVector3;
        public static GameObject vrikTargetPointer;
        public static GameObject handPointer;
        private GameObject _debugPlayerDirectionRay;
        private GameObject _debugPlayerAimRay;
        private static GameObject[] signObjects;
        #endregion

        /// <summary>
        /// Logs and hands off to StartFineTuneObject; with the default, the right hand is the one
        /// adjusted.
        /// </summary>
        public void StartAdjustItem(GameObject itemToAdjust, bool rightHand = true)
        {
            LogUtils.LogDebug("Let the fine tuning begin!");
            StartFineTuneObject(itemToAdjust, rightHand);
        }
        /// <summary>
        /// Same shape as StartAdjustItem, but starts the menu fine-tune path.
        /// </summary>
        public void StartAdjustMenu(GameObject itemToAdjust, bool rightHand = true)
        {
            LogUtils.LogDebug("Shard adjusting time!");
            StartFineTuneMenu(itemToAdjust, rightHand);
        }

        /// <summary>
        /// The save flag passes straight through to EndFineTuneObject, which decides whether the
        /// adjustment is kept.
        /// </summary>
        public void StopAdjustItem(bool save)
        {
            LogUtils.LogDebug("Let the fine tuning end! Save?:" + save);
            EndFineTuneObject(save);
        }
        
        public void StopAdjustMenu(bool save)
        {
            LogUtils.LogDebug("Stop playing with shard:" + save);
            EndFineTuneMenu(save);
        }

        #region HandAnimationStuff
        private static int firstPersonAnimatorLastState = -1;
        private static int fullBodyAnimatorLastState = -1;
        #endregion




        public static VRPlayer GetVRPlayerInstance()
        {
            return VRPlayerInstance;
        }

        /// <summary>
        /// Layer lookup, the render hook and CopyMiscFiles run before the config check, so they
        /// happen even when VR player mode is off; everything after the check runs only in VR mode.
        /// </summary>
        void Awake()
        {
            LOCALPLAYER_LAYER = LayerMask.NameToLayer("LocalPlayer");
            HOLDINGITEM_LAYER = LayerMask.NameToLayer("HoldingItem");
            // Application.onBeforeRender is a static event, so OnBeforeRender keeps being called
            // every frame until it is removed.
            Application.onBeforeRender += OnBeforeRender;
            CopyMiscFiles();
            if (!_7DVRConfig.VRPlayer())
            {
                return;
            }

            // The prefab is loaded before ensurePlayerInstance, and FIRST_PERSON_OFFSET is built
            // from the three camera offset settings, so both are ready when the instance is
            // created.
            _prefab = VRAssetManager.GetAsset<GameObject>(PLAYER_PREFAB_NAME);
            preferredHand = RIGHT_HAND;
            FIRST_PERSON_OFFSET = new Vector3(_7DVRConfig.CameraXOffset(), _7DVRConfig.CameraYOffset(), _7DVRConfig.CameraZOffset());
            ensurePlayerInstance();
            #region KeyboardStuffs

            _vrkeysPrefab = VRAssetManager.GetAsset<GameObject>(VRKEYS_PREFAB_NAME);
            _vrMainMenuSceneryPrefab = VRAssetManager.GetAsset<GameObject>(VR_MAINMENUSCENERY_PREFAB_NAME);
            #endregion
            _lastHmdLocalEulerAngles = new Vector3(0f, 0f, 0f);
            _lastHmdLocalPosition = new Vector3(0f, 0f, 0f);





            // The backup camera is made before VRPlayerInstance is published.
            CameraUtils.createBackupCamera();
            VRPlayerInstance = this;
                    
            // GetActiveWindow reports the active window of the calling thread, so this captures
            // the game window only if it is active while Awake runs.
            _gameSystemWindowID = new IntPtr(GetActiveWindow());
            Set7DaysWindowToTop();

            // Keeps the game running while the SteamVR dashboard is open and leaves the physics
            // rate unlinked from the headset refresh rate; Update sets the physics timestep
            // itself.
            SteamVR_Settings.instance.pauseGameWhenDashboardVisible = false;
            SteamVR_Settings.instance.lockPhysicsUpdateRateToRenderFrequency = false;

        }

        /// <summary>
        /// Frame driver: the early returns for the game manager, player instance and GUI window
        /// manager skip every later step, including the broadcast, the hierarchy and layer fixes
        /// and CleanUp.
        /// </summary>
        void Update()
        {
            if (VR_DEBUG_LOG_MAIN_UPDATES)
                LogUtils.LogDebug("Update() begin");
            #region DEBUG STUFF
            // Requires Left Control and Left Alt to be held while S goes down this frame; both
            // debug flags are set together.
            if ((Input.GetKey(KeyCode.LeftControl) &&
                 Input.GetKey(KeyCode.LeftAlt)) &&
                Input.GetKeyDown(KeyCode.S))
            {
                debugCtrlShiftSPressed = true;
                debugGUICtrlShiftSPressed = true;
            }
            // Started on every frame, before the game manager check, so it runs even on frames
            // that return early.
            StartCoroutine(ScheduleEndOfFrame());
            #endregion
            if (!ensureGameManager())
            {
                return;
            }
            HandleOneTimeActions();

            // Outside VR mode, only the flat player attachment and the performance settings run
            // here, followed by the shared steps at the end.
            if (!_7DVRConfig.VRPlayer())
            {
                attachFlatPlayerToPlayerCharacter();
                UpdateDynamicPerformanceSettings();
            }
            else
            {
                // 0.020 seconds gives 50 physics steps per second, and this is applied again on
                // every VR frame.
                Time.fixedDeltaTime = 0.020f;

                // One-shot pause: the time scale is set to zero and the flag is cleared, so the
                // pause is applied only once until the flag is set again.
                if (pauseNextFrame)
                {
                    Time.timeScale = 0;
                    pauseNextFrame = false;
                }
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("Update() Start",0);
                if (!ensurePlayerInstance())
                {
                    return;
                }
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("ensurePlayerInstance",0);
                if (!ensureGUIWindowManager())
                {
                    return;
                }

                // Unity's overloaded null check is also true for a destroyed object, so a
                // destroyed helper is rebuilt here.
                if (!meshHelperGO)
                {
                    InstantiateMeshHelper();
                }
                
                // Main-menu scenery is handled before the head position and world attachment, and
                // cameras are enabled before the hands and pointers are set up and inputs are
                // read.
                maybeDoMainMenuStuff();
                maybeUpdateHeadPosition();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("maybeUpdateHeadPosition",0);
                attachVrPlayerToWorldObject();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("attachVrPlayerToWorldObject",0);
                enableCameras();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("enableCameras",0);


                checkAndSetHandsAndPointers();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("checkAndSetHandsAndPointers",0);



                #region Custom Input Handling
                handleInputs();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("handleInputs",0);
                #endregion

                #region PlayerCharacter Stuffs
                
                // Player objects are located before the ragdoll, death and transform steps in this
                // group run.
                LocatePlayerObjects();
                HandlePlayerRagdoll();
                HandlePlayerDead();
                updatePlayerCharacterTransform();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("updatePlayerCharacterTransform",0);
                UpdateFakeObjects();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("UpdateFakeObjects",0);

                #endregion


                #region VRIK Stuffs
                // VRIK is added first and initialized in a separate call on the same frame.
                maybeAddVRIK();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("maybeAddVRIK",0);
                MaybeInitializeVRIK();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("MaybeInitializeVRIK",0);

                #endregion

                #region HeldItemStuff
                // The held item is updated after VRIK setup and the character transform have run
                // for this frame.
                updateHeldItem();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("updateHeldItem",0);
                #endregion

                #region CameraStuff
                HandleVignetteStuff();
                #endregion
                    #region KeyboardStuff
                handleKeyboard();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("handleKeyboard",0);

                #endregion




                #region NGUI
                // Culls the NGUI layer from the VR camera on every frame.
                CameraExtensions.LayerCullingHide(_vrCam, "NGUI");
                #endregion
                TryAddStatusEffects();
                HandleVRPostProcessing();
                HandleOtherMods();
                UpdateDynamicPerformanceSettings();
                MaybeUpdateLODBias();
                MaybeSendBasicInfoToVRPlayers();
                if(_7DVRConfig.VRDebugOn())
                    doDebugStuff();
            }
            
            // These steps run in both VR and flat mode, after the mode-specific work.
            MaybeBroadcastVRHello();
            HandleOtherPlayerRagdollOrDead();
            FixPlayerHierarchyTransforms();
            FixLayers();
            
            CleanUp();
            if (VR_DEBUG_LOG_MAIN_UPDATES)
                LogUtils.LogDebug("Update() end");
        }

        /// <summary>
        /// Unity calls LateUpdate after every Update and after animation, so VRIK and the held-item
        /// check here see this frame's animated poses.
        /// </summary>
        void LateUpdate()
        {
            if (VR_DEBUG_LOG_MAIN_UPDATES)
                LogUtils.LogDebug("LateUpdate() begin");

            if (_7DVRConfig.VRPlayer())
            {
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("LateUpdate() Start",0);
                // Player objects are located again before VRIK is updated.
                LocatePlayerObjects();
                updateVRIK();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("updateVRIK",0);
                CheckHeldItemTransformChanged();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("CheckHeldItemTransformChanged",0);
                UpdateVehicle();
                if(VR_OPTIMIZE_TIMERS)
                    MiscUtils.optimizerLogTime("UpdateVehicle",0);
            }
            
            // Other players are handled whether or not the local player is in VR mode.
            LocateOtherPlayerObjects();
            UpdateOtherPlayerVRIKs();
            UpdateOtherPlayerVehicle();
            if(VR_OPTIMIZE_TIMERS)
                MiscUtils.optimizerLogTime("UpdateOtherPlayerVehicle",0);
            
            if (VR_DEBUG_LOG_MAIN_UPDATES)
                LogUtils.LogDebug("LateUpdate() end");
        }

        /// <summary>
        /// Only counts physics steps; DelayLogLoop reads the counter through its argument.
        /// </summary>
        void FixedUpdate()
        {
            if (VR_DEBUG_LOG_MAIN_UPDATES)
                LogUtils.LogDebug("FixedUpdate() begin");
            fixedUpdateCounter++;
            
            if (VR_DEBUG_LOG_MAIN_UPDATES)
                LogUtils.LogDebug("FixedUpdate() end");
        }

        /// <summary>
        /// Logs ten lines, one every 0.1 seconds, so it covers about one second; the frame and
        /// fixed-update numbers stay as captured at the start, while waitCounter grows with each
        /// line.
        /// </summary>
        private IEnumerator DelayLogLoop(int frameNumAtStart, int fixedUpdateCounterAtStart)
        {
            for (int i = 0; i < 10; i++)
            {
                LogUtils.LogDebug("Frame: "+frameNumAtStart +"        Fixed Update: " + fixedUpdateCounterAtStart + "      WaitCounter: "+ waitCounter++);
                yield return new WaitForSeconds(0.1f);
            }
        }
        
        /// <summary>
        /// Uses the main window's display size, falling back to Screen.width and Screen.height when
        /// the display info reports a width of zero.
        /// </summary>
        public static void CheckAndSetGameFocus()
        {
            MouseOperations.MousePoint pointerPosition = MouseOperations.GetCursorPosition();
            int currentWindowWidth;
            int currentWindowHeight;
            if (Screen.mainWindowDisplayInfo.width != 0)
            {
                currentWindowWidth = Screen.mainWindowDisplayInfo.width;
                currentWindowHeight = Screen.mainWindowDisplayInfo.height;
            }
            else
            {
                currentWindowWidth = Screen.width;
                currentWindowHeight = Screen.height;
            }
            // The zero check also keeps the modulo below from dividing by zero, which throws for
            // integers.
            if (currentWindowWidth != 0 &&
                currentWindowHeight != 0 )
            {
                // A cursor at or past the right edge is wrapped back into range: with width 1920,
                // X = 2500 becomes 2500 % 1920 = 580. Y is wrapped the same way, keeping the
                // wrapped X.
                if (pointerPosition.X >= currentWindowWidth)
                {
                    pointerPosition.X %= currentWindowWidth;
                    MouseOperations.SetCursorPosition(pointerPosition.X, pointerPosition.Y);
                }
                if (pointerPosition.Y >= currentWindowHeight)
                {
                    pointerPosition.Y %= currentWindowHeight;
                    MouseOperations.SetCursorPosition(pointerPosition.X, pointerPosition.Y);
                }
            }

            // When another window has become active, the game window is pulled back to the front
            // and _firstClickDone is set.
            if (new IntPtr(GetActiveWindow()) != _gameSystemWindowID)
            {
                Set7DaysWindowToTop();
                _firstClickDone = true;
            }
        }
            
        /// <summary>
        /// Two simulated Alt+Tab presses are sent first, and then the stored handle is placed at
        /// the top, made foreground and made active, in that order.
        /// </summary>
        public static void Set7DaysWindowToTop()
        {
            BoundInputSimulator.simulateAltTab();
            BoundInputSimulator.simulateAltTab();
            // SWP_NOSIZE and SWP_NOMOVE make Windows ignore the zero position and size arguments,
            // so only the Z order changes; SWP_SHOWWINDOW shows the window.
            SetWindowPos(_gameSystemWindowID, HWND_TOP, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW);
            SetForegroundWindow(_gameSystemWindowID);
            SetActiveWindow(_gameSystemWindowID);
        }
        

        /// <summary>
        /// Creates a new root object holding the MeshHelper component and stores both statics.
        /// </summary>
        private void InstantiateMeshHelper()
        {
            meshHelperGO = new GameObject("MeshHelper");
            meshHelper = meshHelperGO.AddComponent<MeshHelper>();
        }

        /// <summary>
        /// Without a player character, builds the main-menu scenery or handles its input. Once a
        /// character exists, it removes the scenery and moves the UI back into the world. Finally,
        /// while the scenery is active, it positions the character preview.
        /// </summary>
        private void maybeDoMainMenuStuff()
        {
            if (_playerCharacter == null)
            {
                // When no world is loaded, all ambient light colors are set to clear.
                if (GameManager.Instance?.World == null)
                {
                    RenderSettings.ambientLight = Color.clear;
                    RenderSettings.ambientSkyColor = Color.clear;
                    RenderSettings.ambientEquatorColor = Color.clear;
                    RenderSettings.ambientGroundColor = Color.clear;
                }
                if (!mainMenuSceneryActive)
                {
                    // The scenery is instantiated once and reused on later frames; if the prefab
                    // failed to load, the method logs and returns, skipping the preview step.
                    if (vrMainMenuSceneryGO == null)
                    {
                        if (_vrMainMenuSceneryPrefab == null)
                        {
                            LogUtils.LogError("MainMenuScenery Prefab is not loaded!");
                            return;
                        }
                        else
                        {
                            vrMainMenuSceneryGO = Instantiate(_vrMainMenuSceneryPrefab);
                        }
                    }
                    if (vrMainMenuSceneryGO != null)
                    {
                        vrMainMenuSceneryGO.SetActive(true);

                        // Each named child is looked up through FindInChildren and may be null;
                        // the null checks below guard every hide.
                        Transform vrMainMenuSceneryGOActualMenuItem = vrMainMenuSceneryGO.transform.FindInChildren("7DVR_MainMenuScenery_ActualMenuQuad");
                        Transform vrMainMenuSceneryGOCuddleCompanionCube = vrMainMenuSceneryGO.transform.FindInChildren("7DVR_MainMenuScenery_CuddleCompanionCube");
                        Transform vrMainMenuSceneryGOControlsInfoPanel = vrMainMenuSceneryGO.transform.FindInChildren("7DVR_MainMenuScenery_ControlsInfoPanel");
                        Transform vrMainMenuSceneryGOThanksInfoPanel = vrMainMenuSceneryGO.transform.FindInChildren("7DVR_MainMenuScenery_ThanksInfoPanel");
                        Transform vrMainMenuSceneryGODonateInfoPanel = vrMainMenuSceneryGO.transform.FindInChildren("7DVR_MainMenuScenery_DonateInfoPanel");
                        Transform vrMainMenuSceneryGOPatreonInfoPanel = vrMainMenuSceneryGO.transform.FindInChildren("7DVR_MainMenuScenery_PatreonInfoPanel");
                        Transform vrMainMenuSceneryGOCoffeeInfoPanel = vrMainMenuSceneryGO.transform.FindInChildren("7DVR_MainMenuScenery_CoffeeInfoPanel");
                        Transform vrMainMenuSceneryGODocumentationInfoPanel = vrMainMenuSceneryGO.transform.FindInChildren("7DVR_MainMenuScenery_DocumentationInfoPanel");
                        if (vrMainMenuSceneryGOActualMenuItem != null) vrMainMenuSceneryGOActualMenuItem.gameObject.SetActive(false);
                        if (vrMainMenuSceneryGOCuddleCompanionCube != null) vrMainMenuSceneryGOCuddleCompanionCube.gameObject.SetActive(false);
                        if (vrMainMenuSceneryGOControlsInfoPanel != null) vrMainMenuSceneryGOControlsInfoPanel.gameObject.SetActive(false);
                        if (vrMainMenuSceneryGOThanksInfoPanel != null) vrMainMenuSceneryGOThanksInfoPanel.gameObject.SetActive(false);
                        if (vrMainMenuSceneryGODonateInfoPanel != null) vrMainMenuSceneryGODonateInfoPanel.gameObject.SetActive(false);
                        if (vrMainMenuSceneryGOPatreonInfoPanel != null) vrMainMenuSceneryGOPatreonInfoPanel.gameObject.SetActive(false);
                        if (vrMainMenuSceneryGOCoffeeInfoPanel != null) vrMainMenuSceneryGOCoffeeInfoPanel.gameObject.SetActive(false);
                        if (vrMainMenuSceneryGODocumentationInfoPanel != null) vrMainMenuSceneryGODocumentationInfoPanel.gameObject.SetActive(false);

                        // mainMenuSceneryActive is set only when the UI panel, the companion cube
                        // and UnSetUIPanelAlwaysOnTop all succeed. Until then, this whole block
                        // runs again each frame, hiding the children and re-running each info
                        // panel's Init.
                        if (VRGUI.SetUIPanelForMainMenu(vrMainMenuSceneryGOActualMenuItem))
                        {
                            if (VRGUI.SetCuddleCompanionCubeForMainMenu(vrMainMenuSceneryGOCuddleCompanionCube))
                            {
                                
                                // A panel whose Init fails simply keeps no transform; it does not
                                // stop the other panels or the chain.
                                if (controlsInfoPanel.Init("controlsInfoPanel", selectedControlsImagePath,true))
                                {
                                    controlsInfoPanel.SetTransform(vrMainMenuSceneryGOControlsInfoPanel);
                                    controlsInfoPanel.SetURL("https://docs.example/controls");
                                }
                                if (thanksInfoPanel.Init("thanksInfoPanel", thanksImagePath,true))
                                {
                                    thanksInfoPanel.SetTransform(vrMainMenuSceneryGOThanksInfoPanel);
                                }
                                if (donateInfoPanel.Init("donateInfoPanel", donateImagePath, true))
                                {
                                    donateInfoPanel.SetTransform(vrMainMenuSceneryGODonateInfoPanel);
                                }
                                if (patreonInfoPanel.Init("patreonInfoPanel", patreonImagePath, true))
                                {
                                    patreonInfoPanel.SetTransform(vrMainMenuSceneryGOPatreonInfoPanel);
                                    patreonInfoPanel.SetURL("https://support.example/membership");
                                }
                                if (coffeeInfoPanel.Init("coffeeInfoPanel", coffeeImagePath, true))
                                {
                                    coffeeInfoPanel.SetTransform(vrMainMenuSceneryGOCoffeeInfoPanel);
                                    coffeeInfoPanel.SetURL("https://support.example/coffee");
                                }
                                if (documentationInfoPanel.Init("documentationInfoPanel", documentationImagePath, true))
                                {
                                    documentationInfoPanel.SetTransform(vrMainMenuSceneryGODocumentationInfoPanel);
                                    documentationInfoPanel.SetURL("https://docs.example/guide");
                                }


                                if (VRGUI.UnSetUIPanelAlwaysOnTop())
                                {
                                    mainMenuSceneryActive = true;
                                }
                                
                            }
                        }

                        // The VR camera background is cleared whenever the scenery exists, even if
                        // the UI chain did not complete this frame.
                        if (_vrCam != null)
                            _vrCam.backgroundColor = Color.clear;
                    }
                }
                else
                {
                    // Once the scenery is up, only the main-menu input is processed here each
                    // frame.
                    MainMenuHandleInput();
                }
            }
            else
            {
                if (mainMenuSceneryActive)
                {
                    if (vrMainMenuSceneryGO != null)
                    {
                        // DestroyImmediate removes the scenery at once, so vrMainMenuSceneryGO
                        // compares equal to null from here on, and a later return to the menu
                        // instantiates it again.
                        DestroyImmediate(vrMainMenuSceneryGO);
                        InfoPanel.DeactivateAllInfoPanels();
                    }
                    // mainMenuSceneryActive is cleared only when every in-world UI step succeeds;
                    // otherwise the steps are tried again next frame.
                    if (VRGUI.SetUIPanelForLoadedWorld())
                    {
                        if (VRGUI.SetCuddleCompanionCubeForLoadedWorld())
                        {
                            if (VRGUI.SetUIPanelAlwaysOnTop())
                            {
                                mainMenuSceneryActive = false;
                            }
                        }
                    }
                }
            }

            // The search stops once the preview has been found and stored, so its fixed local
            // position of (-1.8, 1.5, 1.0) is applied a single time. A leading slash in
            // GameObject.Find matches only a root-level object.
            if (mainMenuSceneryActive && _characterPreviewGO == null)
            {
                if (_3DRenderTexturesGO == null)
                {
                    _3DRenderTexturesGO = GameObject.Find("/3D RenderTextures");
                }
                if (_3DRenderTexturesGO!=null)
                {
                    _characterPreviewGO = _3DRenderTexturesGO.transform.Find("characterpreview")?.gameObject;
                }

                if (_characterPreviewGO != null)
                {
                    _characterPreviewGO.transform.localPosition = new Vector3(-1.8f,1.5f,1.0f);
                }
            }
        }
    }
}
