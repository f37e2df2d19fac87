using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.XR;
using Valve.VR;
using Valve.VR.InteractionSystem;
using RootMotion.FinalIK;
using BepInEx;
using _fenneTo.Utilities;
using UnityEngine.XR.Management;
using UnityEngine.Rendering.PostProcessing;

namespace _fenneTo.VRCore
{
    internal partial class VRPlayer : MonoBehaviour
    {
        public static bool VR_DEBUG_ON = false; // initial default, will be overwritten immediately based on config file
        public static bool VR_OPTIMIZE_TIMERS = false; // initial default, will be overwritten immediately based on config file
        public static bool VR_NETWORK_DEBUG_ON = false; // enable debug logging of packet traffic

        public static readonly bool VR_UI_TESTING = false; // only intended for quick menu testing
        public static readonly float VR_UI_TESTING_SCALE = 0.1f;
        public static readonly bool VR_DEBUG_DRIFTTEST = false; // will cause tracking node drift debug output to show regardless of whether VR debugging is enabled
        public static readonly bool VR_DEBUG_LOG_MAIN_UPDATES = false;
        public static readonly bool VR_DEBUG_VISIBLE_VRIK_TARGETS = false;
        public static readonly bool VR_DEBUG_LOG_COLLISION_DATA = false;
        public static readonly bool VR_DEBUG_VRIK_HEAD_CALIBRATION_MODE = false;

        public static bool debugCtrlShiftSPressed = false;
        public static bool debugGUICtrlShiftSPressed = false;

        public static readonly Vector3 MAIN_MENU_START_POSITION = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// At 60 updates per second the spacing between network updates is 1/60, about 0.0167
        /// seconds.
        /// </summary>
        public static readonly float MAX_NETWORK_UPDATES_PER_SECOND = 60.0f;
        private static readonly float VR_INPUT_GYRO_EXIT_PRESS_TIMEOUT = 1.5f;

        private static readonly float OTHERPLAYER_VRIK_DELAY = 5.0f; // delay before spawning any other player's VRIK
        /// <summary>
        /// Matches MODEL_DEFAULT_LOCALPOSITION, so the two defaults should be changed together.
        /// </summary>
        private static readonly Vector3 PLAYER_AVATAR_DEFAULT_LOCALPOSITION = new Vector3(0f, -0.115f, 0f);
        private static readonly Vector3 VROID_AVATAR_DEFAULT_LOCALPOSITION = Vector3.zero;

        public static readonly string PLAYER_EYE_CAMERA_NAME = "Camera";



        public static bool fineTuneModeEnabled = false;
        public static bool fineTuneModeRightHand = false;
        public static bool fineTuneMenuShard = false;
        /// <summary>
        /// -1 means no super shard has been fine-tuned yet.
        /// </summary>
        public static int lastSuperShardFineTuned = -1;


        public static readonly string questControlsImagePath = Path.Combine(BepInEx.Paths.GameRootPath, "Mods", "7DVR", "Config", "Images", "Quest.jpg");
        public static readonly string indexControlsImagePath = Path.Combine(BepInEx.Paths.GameRootPath, "Mods", "7DVR", "Config", "Images", "Index.jpg");
        public static readonly string viveControlsImagePath = Path.Combine(BepInEx.Paths.GameRootPath, "Mods", "7DVR", "Config", "Images", "Vive.jpg");
        /// <summary>
        /// The Quest image is the starting choice until another controller image is selected.
        /// </summary>
        public static string selectedControlsImagePath = questControlsImagePath;

        public static readonly string thanksImagePath = Path.Combine(BepInEx.Paths.GameRootPath, "Mods", "7DVR", "Config", "Images", "Thanks.png");
        public static readonly string donateImagePath = Path.Combine(BepInEx.Paths.GameRootPath, "Mods", "7DVR", "Config", "Images", "Donate.png");
        public static readonly string patreonImagePath = Path.Combine(BepInEx.Paths.GameRootPath, "Mods", "7DVR", "Config", "Images", "Patreon.png");
        public static readonly string coffeeImagePath = Path.Combine(BepInEx.Paths.GameRootPath, "Mods", "7DVR", "Config", "Images", "Coffee.png");
        public static readonly string documentationImagePath = Path.Combine(BepInEx.Paths.GameRootPath, "Mods", "7DVR", "Config", "Images", "Documentation.png");



        // offsets for player's hand IKTargets, which by default are at the player's controllers. 
        private static Vector3 defaultLeftHandPositionOffset = new Vector3(-0.0234f, 0.0469f, -0.1077f);
        /// <summary>
        /// Rotation offsets are Euler angles in degrees, so values near 360 equal small negative
        /// tilts, e.g. 323.0424 is about -36.96.
        /// </summary>
        private static Vector3 defaultLeftHandRotationOffset = new Vector3(323.0424f, 7.6097f, 58.5838f);
        private static Vector3 defaultRightHandPositionOffset = new Vector3(0.05f, -0.01f, -0.13f);
        private static Vector3 defaultRightHandRotationOffset = new Vector3(108f, 24f, 133f);


        private static Vector3 defaultFakePropJointPositionOffset = Vector3.zero;
        private static Vector3 defaultFakePropJointRotationOffset = Vector3.zero;

        // keep an up-to-date copy of the character held item (gun) laser pointer reference for easy use in other functions
        public static Transform characterHeldItemGunLaserPointTransform = null;
        public static Transform duplicateHeldItemGunLaserPointTransform = null;
        public static GameObject characterHeldItemGunLaserGO = null;
        public static GameObject duplicateHeldItemGunLaserGO = null;
        public static bool heldItemGunLaserCurrentlyActive = false;
        public static GameObject gunLaserPointCopy = null;

        // keep an up-to-date copy of the character held item (gun) flashlights for easy use in other functions
        public static Transform characterHeldItemGunFlashlightTransform = null;
        public static Transform duplicateHeldItemGunFlashlightTransform = null;
        public static bool toggleGunLightAttachmentThisFrame = false;

        public static GameObject uiRootGO = null;

        public static GameObject mapAreaGO = null;

        public static bool SetItemSuccessful = false; // a flag to track whether handling and storing the held item transform succeeded at the time of its equipping

        public static bool meleePowerEnabled = false;

        public static Vector3 nonAimingGunjointLocalPosition = Vector3.zero;
        public static Quaternion nonAimingGunjointLocalRotation = Quaternion.Euler(Vector3.zero);

        public static Vector3 nonAimingPlayerHandLocalPosition = Vector3.zero;
        public static Quaternion nonAimingPlayerHandLocalRotation = Quaternion.Euler(Vector3.zero);

        public static bool characterHeldItemIsBroken = false; // a flag to track whether the currently held melee weapon is broken
        /// <summary>
        /// Keyed by name so the original materials can be put back after damage feedback ends;
        /// entries left behind would restore stale materials.
        /// </summary>
        public static Dictionary<string, Material> characterHeldItemNormalMaterialsDict = new Dictionary<string, Material>(); // a temporary holding place for the held item materials when damage feedback activates on a broken melee weapon

        public static bool attackShouldCauseRagdoll = false;
        public static float ragdollAttackVelocity = 0f;

        private static readonly string PLAYER_PREFAB_NAME = "ValheimVRPlayer";
        private static readonly string START_SCENE = "start";
        public static readonly string RIGHT_HAND = "RightHand";
        public static readonly string LEFT_HAND = "LeftHand";
        private static readonly int HANDS_LAYER = 10;
        /// <summary>
        /// The mask is derived from HANDS_LAYER, so changing the layer number moves the mask with
        /// it; layer 10 gives 1 &lt;&lt; 10 = 1024.
        /// </summary>
        private static readonly int HANDS_LAYER_MASK = 1 << HANDS_LAYER;

        private static Vector3 FIRST_PERSON_OFFSET = new Vector3(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// The third-person offsets grow with zoom level, each one higher and farther behind: from
        /// (1.0 up, 0.6 back) out to (3.2 up, 4.4 back), with the same sideways shift of -0.5.
        /// </summary>
        private static Vector3 THIRD_PERSON_0_OFFSET = new Vector3(-0.5f, 1.0f, -0.6f); 
        private static Vector3 THIRD_PERSON_1_OFFSET = new Vector3(-0.5f, 1.4f, -1.5f);
        private static Vector3 THIRD_PERSON_2_OFFSET = new Vector3(-0.5f, 1.9f, -2.6f);
        private static Vector3 THIRD_PERSON_3_OFFSET = new Vector3(-0.5f, 3.2f, -4.4f);



        private static HeadZoomLevel _headZoomLevel = HeadZoomLevel.FirstPerson; // default value for joystick zoom-mode
        public static bool disableHandsCam = false;
        public static float vrCamFOV = 65f;
        public static FidelityFX.Fsr3UpscalerShaders fsr3UpscalerShaders = new FidelityFX.Fsr3UpscalerShaders();



        private static Transform _originalPlayerEyeParent = null;
        public static ScreenEffects playerEyeCameraScreenEffectManager = null;
        private static ScreenEffects _vrCamScreenEffectManager = null;
        private static CameraMatrixOverride _playerEyeCamera_CameraMatrixOverride = null;
        public static PostProcessLayer playerEyeCameraPostProcessLayer = null;
        public static PostProcessVolume playerEyeCameraPostProcessVolume = null;
        public static bool playerIsMovingByInput = false;
        public static bool debugLeftHandedAllowed = true;

        private static bool _leftPointerLaserFadeModeSet = false;
        private static bool _rightPointerLaserFadeModeSet = false;

        private static Vector3 _playerRightHandRotaterHomePosition = Vector3.zero;
        private static Quaternion _playerRightHandRotaterHomeRotation = Quaternion.Euler(Vector3.zero);


        private static Vector3 _duplicateHeldItemRotaterHomePosition = Vector3.zero;
        private static Quaternion _duplicateHeldItemRotaterHomeRotation = Quaternion.Euler(Vector3.zero);

        private static Vector3 _rightPointerHomePosition = Vector3.zero;
        private static Quaternion _rightPointerHomeRotation = Quaternion.Euler(Vector3.zero);

        private static Vector3 _playerLeftHandRotaterHomePosition = Vector3.zero;
        private static Quaternion _playerLeftHandRotaterHomeRotation = Quaternion.Euler(Vector3.zero);

        private static Vector3 _duplicatePropItemRotaterHomePosition = Vector3.zero;
        private static Quaternion _duplicatePropItemRotaterHomeRotation = Quaternion.Euler(Vector3.zero);


        private static Vector3 _leftPointerHomePosition = Vector3.zero;
        private static Quaternion _leftPointerHomeRotation = Quaternion.Euler(Vector3.zero);



        public static int playerMeshRendererLayer = 24;

        /// <summary>
        /// Starts dirty so calibration runs at least once on startup.
        /// </summary>
        public static bool vrikCalibrationDirty = true;



        private static Vector3 defaultPosDiff_VRIKRoot_playerCharacter = Vector3.zero;
        private static Vector3 defaultRotDiff_VRIKRoot_playerCharacter = Vector3.zero;
        private static Vector3 defaultPosDiff_VRIKPelvis_VRIKRoot = Vector3.zero;
        private static Vector3 defaultRotDiff_VRIKPelvis_VRIKRoot = Vector3.zero;
        private static Vector3 defaultPelvisLocalPos = Vector3.zero; // for storing the original position of the pelvis
        private static Quaternion defaultPelvisLocalRot = Quaternion.Euler(Vector3.zero); // for storing the original rotation of the pelvis

        /// <summary>
        /// Guards against building VRIK twice.
        /// </summary>
        private static bool playerVRIKInitialized = false; // a flag to make sure VRIK is set up just once

        private static float defaultVRIKMaintainPelvisPosition = 0f;

        public static Vector3 vehicleDefaultVRIKRootLocalPosition = Vector3.zero;
        private static bool attachedToVehicleLastFrame = false;

        private static Vector3 vehicleSeatPosition = Vector3.zero; // used to store the vehicle's seat position for VRIK to use
        private static Vector3 vehicleSeatEulerAngles = Vector3.zero; // used to store the vehicle's seat rotation for VRIK to use

        /// <summary>
        /// 1 keeps the game's own scale; the value multiplies the player's height.
        /// </summary>
        public static float playerHeightScale = 1f; // calibrates how tall a player should be relative to the original game player-to-world scale ratio

        // controller dummy transform offset vectors. By default, set them to approximate avatar hand position, but that's also overwritten semi-immediately in the configs file

        private static Vector3 vrikHeadTarget_defaultPositionOffset = new Vector3(0.0239f, 0.0175f, -0.1398f);
        /// <summary>
        /// Euler degrees: 356.7997 and 358.6465 are small negative tilts of about -3.2 and -1.35,
        /// not near-full turns.
        /// </summary>
        private static Vector3 vrikHeadTarget_defaultRotationOffset = new Vector3(356.7997f, 358.6465f, 3.6167f);
        private static Vector3 vrikRightHandTarget_defaultPositionOffset = new Vector3(0.079f, 0.0035f, -0.1289f);
        private static Vector3 vrikRightHandTarget_defaultRotationOffset = new Vector3(52.8551f, 182.4728f, 303.034f);
        /// <summary>
        /// Left-hand defaults are mirrored from the right-hand ones, so only the right-hand values
        /// need tuning. These initializers must stay below the right-hand fields: static fields
        /// initialize in textual order, and moving them above would mirror zero vectors.
        /// </summary>
        private static Vector3 vrikLeftHandTarget_defaultPositionOffset = MirrorVRIKTargetPosition(vrikRightHandTarget_defaultPositionOffset);
        /// <summary>
        /// Same ordering rule as the position: the right-hand rotation offset must already be
        /// assigned when this line runs.
        /// </summary>
        private static Vector3 vrikLeftHandTarget_defaultRotationOffset = MirrorVRIKTargetEulers(vrikRightHandTarget_defaultRotationOffset);


        public static bool allObjectsLocated = false; // a flag to track whether all important objects have been located

        private static bool forceRebuildBody = false; // for missing limbs fix
        private static bool pauseNextFrame = false; // for necessary frame-pause actions

        private static List<Renderer> firstPersonRenderers = new List<Renderer>();
        private static List<Renderer> fullBodyRenderers = new List<Renderer>();
        public static List<GameObject> localPlayerFullBodyGOsForLayerFix = new List<GameObject>();
        public static List<GameObject> otherPlayerFullBodyGOsForLayerFix = new List<GameObject>();



        // meleeAttack.melee_attack layer corresponding to the animation's name
        public static int animationMeleeAttackLayer = -1;



        // for VRKeys virtual keyboard
        private static readonly string VRKEYS_PREFAB_NAME = "VRKeys";
        private static readonly Vector3 VRKEYS_LOCAL_SCALE = new Vector3(.5f, .5f, .5f);
        private static readonly Vector3 VRKEYS_LOCAL_POSITION_OFFSET = new Vector3(0.0f, 1.0f, 1.0f);
        public static bool virtualKeyboardLockedOpen = false;


        private static readonly string VR_MAINMENUSCENERY_PREFAB_NAME = "MainMenuScenery";

        public static bool inputSecondaryIsPressed = false;
        public static bool inputPreviousSlotIsPressed = false;
        public static bool shiftHeldByMenuPreviousSlotAction = false;
        public static bool inputRunToggled = false;
        public static bool inputRunToggledAndPressed = false;
        public static bool runButtonPressedBySimulation = false;

        public static int inputGyroExitPressesCount = 0;


        public static bool stopCharacterMovement = false;
        public static bool stopVehicleMovement = false;
        public static bool playerStandingAfterPhysicalSneak = true;


        public static bool dynamicPerformanceDynamicObjectQualityEnabled = true;

        //stuff for dynamic performance mode; (initial values are overwritten by config file quite quickly)
        public static int dynamicPerformanceTargetFPS = 30;
        /// <summary>
        /// The margin above the target FPS before an upgrade is considered; at the defaults that is
        /// 30 + 5 = 35 FPS.
        /// </summary>
        public static int dynamicPerformanceUpgradeFPSDelta = 5;
        /// <summary>
        /// The thresholds are fractions of dynamicPerformanceTargetFPS: at the default 30 FPS,
        /// "really bad" means below 25.5 and "terrible" below 19.8.
        /// </summary>
        public static float dynamicPerformanceReallyBadFPSPercentage = 0.85f;
        public static float dynamicPerformanceTerribleFPSPercentage = 0.66f;
        public static float dynamicPerformanceTimeBeforeDowngrade = 5f;
        public static float dynamicPerformanceTimeBadFPSStarted = 0f; // timer for feedback
        public static float dynamicPerformanceTimeReallyBadFPSStarted = 0f; // timer for feedback
        public static float dynamicPerformanceTimeTerribleFPSStarted = 0f; // timer for feedback
        public static float dynamicPerformanceTimeBeforeUpgrade = 5f; // time before increasing LOD
        public static float dynamicPerformanceTimeGoodFPSStarted = 0f; // timer for good-FPS feedback
        /// <summary>
        /// The working LOD bias. It is meant to stay between dynamicPerformanceLodBiasMin (0.5) and
        /// dynamicPerformanceLodBiasMax (10). The steps below move it by 0.1 for bad frame rates, 2
        /// for really bad and 10 for terrible, so one terrible step can cross most of the range.
        /// </summary>
        public static float dynamicPerformanceLodBias = 1f; // actual value that will be changed
        public static float dynamicPerformanceLodBiasBadDowngradeStep = .1f;
        public static float dynamicPerformanceLodBiasReallyBadDowngradeStep = 2f;
        public static float dynamicPerformanceLodBiasTerribleDowngradeStep = 10f;
        public static float dynamicPerformanceLodBiasUpgradeStep = 0.1f;
        public static float dynamicPerformanceLodBiasMin = 0.5f;
        /// <summary>
        /// A second, higher floor of 1 for the bias, separate from the absolute minimum of 0.5; its
        /// name ties it to the non-terrible cases.
        /// </summary>
        public static float dynamicPerformanceLodBiasNonTerribleMin = 1f;
        public static float dynamicPerformanceLodBiasMax = 10f;

        private static float timeOfLastLODBiasUpdate = 0f;
        /// <summary>
        /// The LOD bias is reevaluated at most once per second.
        /// </summary>
        private static float lodBiasUpdateInterval = 1f;

        /// <summary>
        /// Garbage collection runs no more often than once every 60 seconds, measured from
        /// _timeLastGarbageCollection.
        /// </summary>
        private static float _minTimeBeforeGarbageCollection = 60f;
        private static float _timeLastGarbageCollection = 0f;

        // for broadcasting hello to all connected VR users
        private static bool _shouldBroadcastVRHello = true;



        // for networked players


        public static Dictionary<int, OtherPlayerVRData> otherVRPlayers = new Dictionary<int, OtherPlayerVRData>();


        /// <summary>
        /// Add-on detection runs once; the loaded flags below are only meaningful after this
        /// becomes true.
        /// </summary>
        public static bool alreadyCheckedForMods = false;
        public static bool modVRoidLoaded = false;
        public static bool modSCoreLoaded = false;
        public static bool modAfterlifeLoaded = false;
        public static bool modTarkovGunsLoaded = false;
        public static bool modIZYWeaponsLoaded = false;
        public static bool modQuartzLoaded = false;


        public static Animator vroidAvatarAnimator = null;

        /// <summary>
        /// FieldInfo is resolved through reflection, so the add-on still loads when VRoid is
        /// absent, and these fields may stay null.
        /// </summary>
        private static Component vroidAvatarManager = null; // this is a mod component; kept as Component so we can access it without directly using VRoid
        private static FieldInfo vroidAvatarManager_NET_ModelName = null;
        /// <summary>
        /// Compared against the current model name so that an avatar change can be detected; empty
        /// means nothing has been checked yet.
        /// </summary>
        private static string vroidAvatarNameLastChecked = "";

        public static GameObject vroidAvatarGO = null;
        public static GameObject vroidArmsGO = null;
        public static GameObject vroidLegsGO = null;

        public static List<Renderer> vroidMeshRenderers = new List<Renderer>();

        // controller dummy transform offset vectors. By default, set them to some rough approximate avatar hand position, but that's also overwritten semi-immediately in the configs file
        private static Vector3 vroidVrikHeadTarget_defaultPositionOffset = new Vector3(0.0081f, -0.0610f, -0.0955f);
        private static Vector3 vroidVrikHeadTarget_defaultRotationOffset = new Vector3(1.0703f, 354.7766f, 358.6130f);
        private static Vector3 vroidVrikLeftHandTarget_defaultPositionOffset = new Vector3(-0.0234f, 0.0323f, -0.0455f);
        private static Vector3 vroidVrikLeftHandTarget_defaultRotationOffset = new Vector3(2.9996f, 347.1434f, 41.1392f);
        private static Vector3 vroidVrikRightHandTarget_defaultPositionOffset = new Vector3(-0.0225f, 0.0438f, -0.0151f);
        private static Vector3 vroidVrikRightHandTarget_defaultRotationOffset = new Vector3(342.9669f, 160.4801f, 210.8608f);

        public static float timeLastCheckedForVRoidGOs = 0f;

        public static VRIK playerVRoidVRIK = null;
        public static VRIK playerNormalVRIK = null;



        public static GameObject vroidOtherPlayerFineTuneGunjoint = null;
        public static GameObject vroidOtherPlayerFineTuneGunjointParent = null;

        public static Vector3 vroidDefaultPelvisLocalPos = Vector3.zero;
        public static Quaternion vroidDefaultPelvisLocalRot = Quaternion.Euler(Vector3.zero);


        // SCore-related variables
        public static bool sCoreLockpickingMinigameActive = false;
        public static GameObject sCoreLockpickingMinigameLockGO = null;




        private static bool afterlifeRepatchCompleted = false; // a flag to make sure the repatcher method is only called once per load




        public static bool attachedToPlayer = false;

        /// <summary>
        /// Window-order handles in the form the native window-positioning API expects: -1 topmost,
        /// 0 top, 1 bottom.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_TOP = IntPtr.Zero;
        private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);




        // for fixing a first-click issue
        private static bool _firstClickDone = false;
        private static bool _firstSetFocusDone = false;




        public static bool debugNoFlipForLeftHanded = false;


        private static int fixedUpdateCounter = 0;

        private static int waitCounter = 0;
        private static bool waitLoopActive = false;


        public static bool mainMenuSceneryActive = false;


        public static float movementFullVelocity = 1f;

        public static readonly string HANDS_CAM_NAME = "Hands Camera";
        public static GameObject playersRoot = null;



        private static bool oneTimeActionsDone = false;

        private static bool playerRagdollLastFrame = false;



        public static bool playerAstralProjecting = false;
        private static Transform preAstralProjectionUIPanelParent = null;
        private static Vector3 preAstralProjectionUIPanelLocalPos = Vector3.zero;
        private static Vector3 preAstralProjectionUIPanelLocalEul = Vector3.zero;




        /// <summary>
        /// This runs a config read during static initialization of the class, so the config has to
        /// be readable by the time anything first touches VRPlayer; it seeds last-frame state so a
        /// change in the option can be detected against it.
        /// </summary>
        public static bool vehicleCameraLockOptionLastFrame = _7DVRConfig.VehicleComfortCameraLock();

        /// <summary>
        /// The negative sign is what lowers the body; a positive value would raise a seated player.
        /// </summary>
        public static readonly float AMOUNT_TO_LOWER_BUTT_IN_VEHICLE = -0.15f; //  move player slightly down while in a sitting position
        public static readonly float AMOUNT_TO_LOWER_OTHER_BUTT_IN_VEHICLE = -0.15f; //  move other players' avatars slightly down while in a sitting position

        public static GameObject debugVisibleVehicleBlock = null;

        public static float lastVRIKUpdate = 0f;




        public static Vector3 lastOriginPosition = Vector3.zero;




        public static bool bodyVisibleEnabledLastFrame = true;

        public static bool nerdCageHandled = false;
        public static bool raiderShoulderHandled = false;



        /// <summary>
        /// Other players within 30 units stay visible no matter what other visibility rules apply.
        /// </summary>
        private static readonly float OTHER_PLAYER_ALWAYS_VISIBLE_DISTANCE = 30.0f;

        // some default rest positions for the wire to look nice and 'slack'
        public static readonly Vector3 wireBoneRestingPos = new Vector3(0f, -0.1f, 0f);
        public static readonly Quaternion wireBoneRestingRot = new Quaternion(0f, 0f, 0f, 1f);







        private static Transform origHeldItemGOTransformLastFrame = null; // a tracked variable for using alternate methods of item positioning
        private static Transform fixedHeldItemGOTransformLastFrame = null; // a tracked variable for using alternate methods of item positioning
        private static Transform fixedPropItemGOTransformLastFrame = null; // a tracked variable for using alternate methods of item positioning



        // IzyWeapons mod support

        private static Transform izyWeaponTransform = null;


        // a list of renderers for the arms parts
        private static List<SkinnedMeshRenderer> izyArmRenderers = new List<SkinnedMeshRenderer>();


        // a flag for temporary swapping of the itemRotater for left-handed players
        private static bool southpawMirrorItemRotater = false;
        private static readonly string izyHandgroupsName = "Handgroups";


        public static Transform specialGameObjectTransformForSouthpawMirror = null;

        // a custom axis across which southpaw gunjoint calibrations are mirrored
        public static Vector3 specialAxisForSouthpawMirror = Vector3.left;














        private static bool moveObjectsHome_rangedObjectStabilized = false;



        // for moving RangedWeapon hand and gunjoint objects back "home" after an item swap
        private static Vector3 fakeHandLocalPosLastFrame = Vector3.zero;
        private static Vector3 fakeHandLocalEulLastFrame = Vector3.zero;
        private static Vector3 fakeGunJointLocalPosLastFrame = Vector3.zero;
        private static Vector3 fakeGunJointLocalEulLastFrame = Vector3.zero;





        private static int animationStableLastFrameChecked = 0;
        private static bool animationStableThisFrame = false;

        private static float timeToStartChecking = 0f;
        /// <summary>
        /// Change tolerances: position is in world units and Euler angles are in degrees.
        /// </summary>
        private static readonly float POSITION_CHANGE_TOLERANCE = 0.01f;
        private static readonly float EULERS_CHANGE_TOLERANCE = 0.1f;
        /// <summary>
        /// Checking starts 0.2 seconds after an item swap, so swap animations are not counted as
        /// movement.
        /// </summary>
        private static readonly float DELAY_BEFORE_START_CHECKING = 0.2f; // for starting the check-timer after an item swap event

        /// <summary>
        /// The waiting period after equipping a new item, measured from timeNewItemEquipped.
        /// </summary>
        private static readonly float TIME_TO_WAIT_AFTER_NEW_ITEM = 1f;
        /// <summary>
        /// An item's new gunjoint transforms are only set after 5 consecutive frames with changes
        /// under 0.001 in position and 0.1 degrees in rotation.
        /// </summary>
        private static readonly int NUM_STABLE_FRAMES_BEFORE_SET = 5; // for checking animation stability in calibration of the new gunjoint transforms
        private static readonly float POSITION_STABILITY_THRESHHOLD = 0.001f;
        private static readonly float ROTATION_STABILITY_THRESHHOLD = 0.1f;

        private static float timeNewItemEquipped = 0f;
        private static int numStableFrames = 0;




        private static GameObject characterHeldItemGOLastFrame = null;














        private static UnityEngine.Vector3 duplicateHeldItemRotaterLocalPosLastFrame = Vector3.zero;
        private static UnityEngine.Vector3 duplicateHeldItemRotaterLocalEulLastFrame = Vector3.zero;



        // arm-position calibration in progress flag
        private static bool autoItemCalibrationInProgress = false;



        // meant to prevent positional debugging event repeating if the change is not significant
        private static readonly float DIFF_TOLERANCE = 0.001f;




        private static Vector3 heldItemLocalPositionLastFrame = Vector3.zero;
        private static Quaternion heldItemLocalRotationLastFrame = Quaternion.identity;
        private static Vector3 propItemLocalPositionLastFrame = Vector3.zero;
        private static Quaternion propItemLocalRotationLastFrame = Quaternion.identity;
        private static float lastHeldItemTransformNetworkUpdate = 0f;
        private static bool shouldSendNetworkUpdate = false;
        private static float sendHeldItemTransformOverrideTimer = 0f;
        private static Dictionary<Transform, Transform> matchingHandParts = new Dictionary<Transform, Transform>();
        /// <summary>
        /// Expected count of hand parts; a mismatch with matchingHandParts is what the one-time
        /// finger-count warning below reports.
        /// </summary>
        private static readonly int correctNumberHandParts = 20; // hard-coded number determined by manually counting in-game
        private static bool alreadyIssuedFingerCountWarning = false; // reduces repeated warnings to just 1
        private static bool handsSwapped = false;
        private static float fingerXChange = 1f;
        private static float fingerYChange = 1f;
        private static float fingerZChange = 1f;


        private static Vector3 _amountToAdjustPlayerCharacter = Vector3.zero;


        private static Vector3 _originalPlayerEyeCamPosition = Vector3.zero;
        private static Quaternion _originalPlayerEyeCamRotation = Quaternion.Euler(Vector3.zero);




        // for testing maxima on maximum position offsets
        private static float _xMaxChangeForLog = 0f;
        private static float _yMaxChangeForLog = 0f;
        private static float _zMaxChangeForLog = 0f;

        /// <summary>
        /// Caps on per-axis position change; Z allows four times the X range, 0.2 against 0.05.
        /// There is no Y cap, while the Y maximum is still tracked for logging.
        /// </summary>
        private static readonly float _MAX_X_CHANGE = 0.05f;
        private static readonly float _MAX_Z_CHANGE = 0.2f;



        public static bool attachedToVehicleOverride = false;


        // a FPS counter for overlay display:
        private static FPSCounter _fpsCounter = null;




        /// <summary>
        /// Removals are collected here rather than made during iteration over otherVRPlayers, since
        /// a Dictionary cannot be changed while it is enumerated.
        /// </summary>
        private static List<Int32> playersToRemove = new List<Int32>();
        private static bool deadLastFrame = false;
        private static float timeOfDeath = 0f;
        /// <summary>
        /// Ten seconds after death, tracked from timeOfDeath, before rotation is reset.
        /// </summary>
        private static readonly float DEATH_ROTATION_RESET_TIMER = 10f;

        private static readonly Vector3 GRAPHICS_DEFAULT_LOCALPOSITION = Vector3.zero;
        private static readonly Vector3 GRAPHICS_DEFAULT_LOCALEULERS = Vector3.zero;
        private static readonly Vector3 MODEL_DEFAULT_LOCALPOSITION = new Vector3(0f, -0.115f, 0f);
        private static readonly Vector3 MODEL_DEFAULT_LOCALEULERS = Vector3.zero;
        private static readonly Vector3 RAGDOLL_DEFAULT_LOCALPOSITION = Vector3.zero;
        private static readonly Vector3 RAGDOLL_DEFAULT_LOCALEULERS = Vector3.zero;
        private static readonly Vector3 ORIGIN_DEFAULT_LOCALPOSITION = Vector3.zero;
        private static readonly Vector3 ORIGIN_DEFAULT_LOCALEULERS = Vector3.zero;


        // fix hierarchy failsafes
        private static readonly float FIX_HIERARCHY_INTERVAL = 30f; // a chance to fix drifted transforms every 30 seconds
        /// <summary>
        /// Starting the timer at the full interval rather than zero matters to whatever consumes
        /// it, since its first check then uses the whole 30-second value.
        /// </summary>
        private static float fixHierarchyTransformsTimer = FIX_HIERARCHY_INTERVAL;




        private static List<GameObject> staleGOs = new List<GameObject>();


        private static readonly float VEHICLE_VELOCITY_FOR_VIGNETTE = 1f;
        private static readonly float PLAYER_VELOCITY_FOR_VIGNETTE = 0.5f;
        /// <summary>
        /// Vignette needs both conditions: speed over the threshold (1 for vehicles, 0.5 on foot)
        /// sustained for at least 0.4 seconds from moveStartTime.
        /// </summary>
        private static readonly float MOVE_TIME_REQUIRED_BEFORE_VIGNETTE = 0.4f;
        private static float moveStartTime = 0f;



        /// <summary>
        /// Starting far in the past makes any "time since disconnect" check read as long ago before
        /// any real disconnect has happened.
        /// </summary>
        public static float lastDisconnectTime = -1000f;



        private static readonly float REGULAR_UPDATE_TIMER_MAX = 5f; // five seconds between regular updates
        /// <summary>
        /// Starting at the maximum works the same way: the timer begins at the full five seconds.
        /// </summary>
        private static float regularUpdateTimer = REGULAR_UPDATE_TIMER_MAX;









        public static bool scheduleSendBasicInfoToVRPlayers = false;
        private static float scheduleSendBasicInfoToVRPlayersStartTime = 0f;




        private static bool readyToSendStats = false;
        private static bool readyToSendHeldItemTransforms = false;







        private static bool resetTestFullbody = true;

        private static bool reverseXPos = false;
        private static bool reverseYPos = false;
        private static bool reverseZPos = false;
        private static bool reverseXRot = false;
        private static bool reverseYRot = false;
        private static bool reverseZRot = false;

        private static bool handPosOn = true;
        private static bool handRotOn = true;
        private static bool itemPosOn = true;
        private static bool itemRotOn = true;
        private static bool laserPosOn = true;
        private static bool laserRotOn = true;



        // initialize debugging nullable GameObjects
        private static GameObject testItemHolder = null;
        private static GameObject testItem = null;
        private static GameObject testVisibleGunjoint = null;
        private static GameObject testVisibleFixedPropjoint = null;

        private static GameObject testLeftMotionControllerPointer = null;
        private static GameObject testRightMotionControllerPointer = null;

        private static GameObject testLeftHandRotaterDefaultPointer = null;
        private static GameObject testRightHandRotaterDefaultPointer = null;
        private static GameObject testLeftHandRotaterPointer = null;
        private static GameObject testRightHandRotaterPointer = null;

        private static GameObject testLeftHandVRIKTargetPointer = null;
        private static GameObject testRightHandVRIKTargetPointer = null;

        private static GameObject testLeftFakeHandPointer = null;
        private static GameObject testRightFakeHandPointer = null;
        private static GameObject testPropJointPointer = null;
        private static GameObject testGunJointPointer = null;

        private static GameObject testLeftItemRotaterPointer = null;
        private static GameObject testRightItemRotaterPointer = null;

        private static GameObject testPlayerLeftLaserRotaterPointer = null;
        private static GameObject testPlayerRightLaserRotaterPointer = null;
        
        private static bool debugCopyTransforms = false;

        private static readonly bool DEBUG_CREATE_TEST_POINTERS_OLD = false; // deprecated
        private static readonly bool DEBUG_CREATE_TEST_POINTERS = false;

        private static GameObject debugDuplicateHeldItemRotaterPointer = null;
        private static GameObject debugDuplicatePropItemRotaterPointer = null;

        private static GameObject duplicateHeldItemSouthpawMirrorerPointer = null;


        private static GameObject characterHeldObjectPointer = null;






        private static int layerToReport = 0;




    }
}
