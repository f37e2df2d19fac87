/*
 * Renders the game's NGUI interface into a screen-sized RenderTexture through a separate GUI
 * camera and shows it in VR in one of three ways, chosen each frame from the UI mode config: on a
 * floating world-space quad, on small shard quads attached to the hands and player, or by handing
 * over to SuperShard objects. Awake and OnEnable resolve layers, add the input module and build
 * the GUI camera. Every Update then waits for the UIRoot object and the panel quad to exist. After
 * that it copies the UIRoot camera into the GUI camera, places the panel and cursor, expires
 * overlay effects, hooks the laser pointers, switches between classic shards and super shards, and
 * toggles what is visible. Laser tracking turns a hit on a panel or shard into a simulated mouse
 * position. Most state is static, so other classes can reposition, mirror, relayer or destroy
 * panels, shards and cameras between frames, and several of those static methods assume Update has
 * already built the objects they touch.
 */
using _fenneTo.Patches;
using _fenneTo.Utilities;
using InControl;
using System;
using System.Collections.Generic;
using Unity.XR.OpenVR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using UnityEngine.XR;
using Valve.VR;
using Valve.VR.Extras;

namespace _fenneTo.VRCore.UI
{
    /// <summary>
    /// Only one VRGUI may sit on a GameObject. Per-instance fields hold camera and pointer
    /// references, while the panels, shards and layer values are static, so any second instance
    /// would share the same static objects.
    /// </summary>
    [DisallowMultipleComponent]
    internal class VRGUI : MonoBehaviour
    {
        /// <summary>
        /// The spinning cube copies the panel's material, so it shows the live GUI.
        /// uiCubeforMainMenu is a clone placed in main-menu scenery. uiLight is created together
        /// with the cube but is switched off again on every call to CuddleCompanionCube.
        /// </summary>
        private static GameObject uiCube;
        private static GameObject uiCubeforMainMenu;
        private static GameObject uiLight;
        private static readonly Vector3 UI_CUBE_DEFAULT_SCALE = Vector3.one;
        private static readonly Vector3 UI_CUBE_DEFAULT_POSITION = new Vector3(5f, 0f, 3f);
        private static readonly string MAIN_MENU_UI_CUBE_NAME = "CUDDLE COMPANION CUBE!!!!!";

        public static readonly string GUI_CANVAS = "GUI";

        /// <summary>
        /// These layer numbers are resolved by name in Awake, and each _MASK holds the single bit
        /// for its layer. If a name does not exist, NameToLayer returns -1. Because C# masks an int
        /// shift count to its low five bits, 1 &lt;&lt; -1 then becomes bit 31.
        /// </summary>
        public static int UI_LAYER;
        private static int LOCALPLAYER_LAYER;
        private static int LOCALPLAYER_LAYER_MASK;
        private static int CCLOCALPHYSICS_LAYER;
        private static int CCLOCALPHYSICS_LAYER_MASK;
        private static int HOLDINGITEM_LAYER;
        private static int HOLDINGITEM_LAYER_MASK;

        public static readonly int UI_LAYER_MASK = 1 << UI_LAYER;

        /// <summary>
        /// This is fixed layer 12, whose mask is 4096. updateOtherUIs and enableUiCameras point the
        /// UI panel camera at it. The laser also targets this layer while super shards are used
        /// once the game is fully loaded.
        /// </summary>
        public static readonly int NGUI_LAYER = 12;
        public static readonly int NGUI_LAYER_MASK = 1 << NGUI_LAYER;

        /// <summary>
        /// The classic panel sits on layer 5 (mask 32), which is the only layer the UI panel camera
        /// culls in classic mode. Layer 0 is where both SetUIPanelAlwaysOnTop and
        /// UnSetUIPanelAlwaysOnTop leave the main-menu panel.
        /// </summary>
        public static readonly int UI_PANEL_LAYER = 5;
        public static readonly int UI_PANEL_LAYER_MAINMENU = 0;
        public static readonly int UI_PANEL_LAYER_MASK = 1 << UI_PANEL_LAYER;

        /// <summary>
        /// createOverlay passes this key and display name to OpenVR's CreateOverlay.
        /// </summary>
        private static readonly string OVERLAY_KEY = "7DAYS_VR_MOD_OVERLAY";
        private static readonly string OVERLAY_NAME = "7Days VR";

        /// <summary>
        /// Object names work as type tags. isUiPanel and isClickableSuperShard recognise laser
        /// targets by an exact name or by a contained marker, so renaming any of these changes
        /// which hits move the cursor.
        /// </summary>
        private static readonly string UI_PANEL_NAME = "VRUIPanel";
        private static readonly string MAIN_MENU_UI_PANEL_NAME = "VRUIPanelMainMenu";
        public static readonly string UI_PANEL_CAMERA_NAME = "UI Panel Camera";

        private static readonly string MAINSUPERSHARD_NAME = "MainShard";
        private static readonly string VRGUISHARD_CLICKABLE_NAME = "_VRGUISHARDCLICKABLE";
        private static readonly string LEFTARMUIPANEL_NAME = "leftArmUIPanel";
        private static readonly string SUPERSHARD_CLICKABLE_NAME = "_SuperShard_CLICKABLE";

        public static int debugIterator = 0;

        /// <summary>
        /// This is the panel height in world units. The width is this value times the screen
        /// aspect, so a 1920x1080 screen gives a quad of about 5.33 x 3 in ensureUIPanel.
        /// </summary>
        private static readonly float UI_PANEL_SCALER = 3f;
        /// <summary>
        /// This local offset from the parent is 2 up and 5 forward. The parent is the VR player
        /// normally, or the vehicle transform while the UI is fixed to it. The main shard uses the
        /// same offset.
        /// </summary>
        public static readonly Vector3 UI_PANEL_OFFSET = new Vector3(0f, 2.0f, 5f);

        /// <summary>
        /// Overlay effect quads are sized at 0.6 world units per 1024 texture pixels and placed 0.2
        /// in front of the VR camera. Spot effects are pushed up to a further 0.4 at random. The
        /// step size is the 0.005 increment used when measuring the visible edges.
        /// </summary>
        private static readonly float OVERLAY_EFFECTS_PANEL_SCALER = 0.6f;
        private static readonly Vector3 OVERLAY_EFFECTS_PANEL_OFFSET = new Vector3(0f, 0f, 0.2f);
        private static readonly float OVERLAY_EFFECTS_PANEL_OFFSET_SPOTZRANGE = 0.4f;
        public static readonly float OVERLAY_EFFECTS_PANEL_OFFSET_TEST_STEPSIZE = 0.005f;
        /// <summary>
        /// These are the measured edges of the eye frustum at the overlay depth, in VR camera local
        /// space. A value of 0 means not yet measured, which is what
        /// CalculateOverlayEffectsPanelOffsets tests. overlayEffectsPanelOffsetsStored turns true
        /// only once all four are non-zero.
        /// </summary>
        public static bool overlayEffectsPanelOffsetsStored = false;
        public static float overlayEffectsPanelOffsetLeft = 0f;
        public static float overlayEffectsPanelOffsetRight = 0f;
        public static float overlayEffectsPanelOffsetTop = 0f;
        public static float overlayEffectsPanelOffsetBottom = 0f;

        /// <summary>
        /// This mask covers every layer except 2, Unity's built-in Ignore Raycast layer. It is the
        /// starting mask for a laser that is not aiming at the UI.
        /// </summary>
        private static readonly int DEFAULT_STEAMVRLASER_LAYER_MASK = ~(1 << 2);

        /// <summary>
        /// These are the yaw differences, in degrees, that the floating panel may drift from the
        /// view before maybeRotateUIPanel swings it back: 40 while the cursor is visible and 5
        /// otherwise.
        /// </summary>
        private static readonly float UI_PANEL_PLAYER_MAX_ANGLE_MENU = 40f;
        private static readonly float UI_PANEL_PLAYER_MAX_ANGLE_NORMAL = 5f;

        /// <summary>
        /// Each entry describes one overlay effect quad: its GameObject, the Time.time at which
        /// UpdateOverlayEffectsPanels destroys it, and the material instance made for it, which is
        /// destroyed along with it.
        /// </summary>
        public struct OverlayScreenEffectStruct
        {
            public GameObject go;
            public float destroyTime;
            public Material material;
        }

        /// <summary>
        /// This flag is set once the GUI camera has copied the UIRoot camera. After that,
        /// updateUiPanel copies again only if the game re-enables that camera.
        /// </summary>
        private bool uiRootCameraCopied = false;
        private GameObject _unusedCanvasObject;
        private GameObject _uiRoot;
        /// <summary>
        /// This is the game's own NGUI camera on UIRoot. It is kept disabled so that only the GUI
        /// camera draws its view, into guiTexture.
        /// </summary>
        private static Camera _uiRootCamera;
        /// <summary>
        /// EnsureVRCursor builds this cursor sprite under the SoftCursor object. It is shown only
        /// while the preferred hand's laser is on the UI.
        /// </summary>
        private static GameObject _softCursorMouse;

        private static Camera _uiPanelCamera;
        private static Camera _guiCamera;
        private RenderTexture _overlayTexture;
        private Canvas _guiCanvas;
        public static GameObject _uiPanel;
        public static GameObject _uiPanelForMainMenu;

        /// <summary>
        /// The depth is high so this camera renders after lower-depth cameras. Because it clears
        /// only depth, the UI layer is drawn over the world view.
        /// </summary>
        private int _uiPanelCameraDepth = 100;

        private float _origSteamRenderingScale = 1f;

        /// <summary>
        /// This is the OpenVR overlay handle. A value of 0 means no overlay exists, which
        /// destroyOverlay checks before calling into OpenVR.
        /// </summary>
        ulong _overlay = 0;
        /// <summary>
        /// This screen-sized target receives the GUI camera's output, and the panel and main-menu
        /// panel materials sample it.
        /// </summary>
        public static RenderTexture guiTexture;
        public static Material subtractShaderMaterial;
        /// <summary>
        /// Entries are keyed by texture name plus screen rect, so one texture requested at one rect
        /// maps to a single quad however often it is requested.
        /// </summary>
        public static Dictionary<string, OverlayScreenEffectStruct> OverlayScreenEffectsDict = new Dictionary<string, OverlayScreenEffectStruct>();

        /// <summary>
        /// Each pointer is subscribed once in maybeInitializePointers. maybeUpdateLaserRaycastLayer
        /// then reassigns its raycastLayerMask every frame.
        /// </summary>
        SteamVR_LaserPointer _leftPointer;
        SteamVR_LaserPointer _rightPointer;

        /// <summary>
        /// maybeUpdateMapShader finds and configures these over several calls, and updateMapTexture
        /// keeps the material's texture in step with the UITexture.
        /// </summary>
        GameObject _mapViewTextureGO;
        UITexture _mapUITexture;
        Material _mapMaterial;

        VRGUI_InputModule _inputModule;

        /// <summary>
        /// This panel is a clone of _uiPanel parented to the left hand. It is not in allShardGOs,
        /// but MirrorAllShards and DestroyAllShards handle it alongside the shards.
        /// </summary>
        public static GameObject leftArmUIPanel;
        /// <summary>
        /// These local positions and Euler angles are relative to the hand the object is parented
        /// to, in a right-handed layout. MirrorShard flips them for left-handed players.
        /// </summary>
        static Vector3 _leftArmUIDefaultPosition = new Vector3(-0.2867f, -0.1245f, -0.0187f);
        static Vector3 _leftArmUIDefaultRotation = new Vector3(51.5649f, 179.9185f, 238.3215f);

        public static GameObject statsShardGO;
        public static VRGUIShard statsShard;
        static Vector3 _statsShardDefaultPosition = new Vector3(-0.2528f, -0.1043f, 0.0167f);
        static Vector3 _statsShardDefaultRotation = new Vector3(55.5985f, 193.3827f, 245.4241f);

        public static GameObject mpShardGO;
        public static VRGUIShard mpShard;
        static Vector3 _mpShardDefaultPosition = new Vector3(-0.2744f, -0.0521f, -0.0659f);
        static Vector3 _mpShardDefaultRotation = new Vector3(59.463f, 193.126f, 244.5791f);

        public static GameObject toolbeltShardGO;
        public static VRGUIShard toolbeltShard;
        static Vector3 _toolbeltShardDefaultPosition = new Vector3(-0.1609f, -0.0548f, -0.0771f);
        static Vector3 _toolbeltShardDefaultRotation = new Vector3(55.0871f, 192.5074f, 244.5064f);

        public static GameObject questShardGO;
        public static VRGUIShard questShard;
        static Vector3 _questShardDefaultPosition = new Vector3(0.1711f, 0.0367f, -0.1303f);
        static Vector3 _questShardDefaultRotation = new Vector3(44.9535f, 166.8736f, 115.5447f);

        public static GameObject lootShardGO;
        public static VRGUIShard lootShard;
        static Vector3 _lootShardDefaultPosition = new Vector3(0.1822f, -0.0585f, -0.0163f);
        static Vector3 _lootShardDefaultRotation = new Vector3(52.4365f, 168.3833f, 116.5442f);

        /// <summary>
        /// These screen rects for each classic shard are passed together with _uiPanel to
        /// VRGUIShard.Init. Every component lies between 0 and 1. The five preset blocks below have
        /// the same layout.
        /// </summary>
        static Vector4 _statsShardDefaultScreenRect = new Vector4(0f, 0f, 0.104166664f, 0.6666667f);
        static Vector4 _mpShardDefaultScreenRect = new Vector4(0f, 0.6666667f, 0.17708333f, 1f);
        static Vector4 _toolbeltShardDefaultScreenRect = new Vector4(0.28645834f, 0f, 0.703125f, 0.097222224f);
        static Vector4 _questShardDefaultScreenRect = new Vector4(0.7786458f, 0.5f, 1f, 0.9675926f);
        static Vector4 _lootShardDefaultScreenRect = new Vector4(0.8854167f, 0f, 1f, 0.5f);
        static Vector4 _mainShardDefaultScreenRect = new Vector4(0.16666667f,0.097222224f,0.7786458f,1f);



        //DZvals
        static Vector3 _statsShardDefaultPosition_DistrictZero = _statsShardDefaultPosition;
        /// <summary>
        /// Static field initialisers run in textual order, so these preset copies pick up the
        /// vanilla values declared above. A preset changes a shard's transform only by assigning
        /// new literals, as the stats shard entries of the last preset do.
        /// </summary>
        static Vector3 _statsShardDefaultRotation_DistrictZero = _statsShardDefaultRotation;
        static Vector3 _mpShardDefaultPosition_DistrictZero = _mpShardDefaultPosition;
        static Vector3 _mpShardDefaultRotation_DistrictZero = _mpShardDefaultRotation;
        static Vector3 _toolbeltShardDefaultPosition_DistrictZero = _toolbeltShardDefaultPosition;
        static Vector3 _toolbeltShardDefaultRotation_DistrictZero = _toolbeltShardDefaultRotation;
        static Vector3 _questShardDefaultPosition_DistrictZero = _questShardDefaultPosition;
        static Vector3 _questShardDefaultRotation_DistrictZero = _questShardDefaultRotation;
        static Vector3 _lootShardDefaultPosition_DistrictZero = _lootShardDefaultPosition;
        static Vector3 _lootShardDefaultRotation_DistrictZero = _lootShardDefaultRotation;

        static Vector4 _statsShardDefaultScreenRect_DistrictZero = new Vector4(0f, 0f, 0.15234375f, 0.6666667f);
        static Vector4 _mpShardDefaultScreenRect_DistrictZero = new Vector4(0f, 0.6666667f, 0.17708333f, 1f);
        static Vector4 _toolbeltShardDefaultScreenRect_DistrictZero = new Vector4(0.15234375f, 0f, 0.859375f, 0.089351855f);
        static Vector4 _questShardDefaultScreenRect_DistrictZero = new Vector4(0.7786458f, 0.6f, 1f, 0.9675926f);
        static Vector4 _lootShardDefaultScreenRect_DistrictZero = new Vector4(0.8854167f, 0f, 1f, 0.6f);
        static Vector4 _mainShardDefaultScreenRect_DistrictZero = new Vector4(0.16666667f, 0.089351855f, 0.7786458f, 1f);

        //DFvals
        static Vector3 _statsShardDefaultPosition_DarknessFalls = _statsShardDefaultPosition;
        static Vector3 _statsShardDefaultRotation_DarknessFalls = _statsShardDefaultRotation;
        static Vector3 _mpShardDefaultPosition_DarknessFalls = _mpShardDefaultPosition;
        static Vector3 _mpShardDefaultRotation_DarknessFalls = _mpShardDefaultRotation;
        static Vector3 _toolbeltShardDefaultPosition_DarknessFalls = _toolbeltShardDefaultPosition;
        static Vector3 _toolbeltShardDefaultRotation_DarknessFalls = _toolbeltShardDefaultRotation;
        static Vector3 _questShardDefaultPosition_DarknessFalls = _questShardDefaultPosition;
        static Vector3 _questShardDefaultRotation_DarknessFalls = _questShardDefaultRotation;
        static Vector3 _lootShardDefaultPosition_DarknessFalls = _lootShardDefaultPosition;
        static Vector3 _lootShardDefaultRotation_DarknessFalls = _lootShardDefaultRotation;
        static Vector4 _statsShardDefaultScreenRect_DarknessFalls = new Vector4(0f, 0f, 0.104166664f, 0.6666667f);
        static Vector4 _mpShardDefaultScreenRect_DarknessFalls = new Vector4(0f, 0.6666667f, 0.17708333f, 1f);
        static Vector4 _toolbeltShardDefaultScreenRect_DarknessFalls = new Vector4(0.17317708f, 0f, 0.8151042f, 0.094444446f);
        static Vector4 _questShardDefaultScreenRect_DarknessFalls = new Vector4(0.7786458f, 0.6f, 1f, 0.9675926f);
        static Vector4 _lootShardDefaultScreenRect_DarknessFalls = new Vector4(0.8854167f, 0f, 1f, 0.6f);
        static Vector4 _mainShardDefaultScreenRect_DarknessFalls = new Vector4(0.17708333f, 0.09537037f, 0.7786458f, 1f);

        //War3zuk vals
        static Vector3 _statsShardDefaultPosition_War3zuk = _statsShardDefaultPosition;
        static Vector3 _statsShardDefaultRotation_War3zuk = _statsShardDefaultRotation;
        static Vector3 _mpShardDefaultPosition_War3zuk = _mpShardDefaultPosition;
        static Vector3 _mpShardDefaultRotation_War3zuk = _mpShardDefaultRotation;
        static Vector3 _toolbeltShardDefaultPosition_War3zuk = _toolbeltShardDefaultPosition;
        static Vector3 _toolbeltShardDefaultRotation_War3zuk = _toolbeltShardDefaultRotation;
        static Vector3 _questShardDefaultPosition_War3zuk = _questShardDefaultPosition;
        static Vector3 _questShardDefaultRotation_War3zuk = _questShardDefaultRotation;
        static Vector3 _lootShardDefaultPosition_War3zuk = _lootShardDefaultPosition;
        static Vector3 _lootShardDefaultRotation_War3zuk = _lootShardDefaultRotation;
        static Vector4 _statsShardDefaultScreenRect_War3zuk = new Vector4(0f, 0f, 0.14739583f, 0.6666667f);
        static Vector4 _mpShardDefaultScreenRect_War3zuk = new Vector4(0f, 0.6666667f, 0.17708333f, 1f);
        static Vector4 _toolbeltShardDefaultScreenRect_War3zuk_Normal = new Vector4(0.27083334f, 0f, 0.7265625f, 0.17037037f);
        static Vector4 _toolbeltShardDefaultScreenRect_War3zuk_Menu = new Vector4(0.27083334f, 0f, 0.7265625f, 0.09861111f); //unused
        static Vector4 _questShardDefaultScreenRect_War3zuk = new Vector4(0.7786458f, 0.6f, 1f, 0.9675926f);
        static Vector4 _lootShardDefaultScreenRect_War3zuk = new Vector4(0.8489583f, 0f, 1f, 0.6f);
        static Vector4 _mainShardDefaultScreenRect_War3zuk = new Vector4(0.17708333f, 0.17037037f, 0.7786458f, 1f);

        //AsiaMod vals
        static Vector3 _statsShardDefaultPosition_AsiaMod = _statsShardDefaultPosition;
        static Vector3 _statsShardDefaultRotation_AsiaMod = _statsShardDefaultRotation;
        static Vector3 _mpShardDefaultPosition_AsiaMod = _mpShardDefaultPosition;
        static Vector3 _mpShardDefaultRotation_AsiaMod = _mpShardDefaultRotation;
        static Vector3 _toolbeltShardDefaultPosition_AsiaMod = _toolbeltShardDefaultPosition;
        static Vector3 _toolbeltShardDefaultRotation_AsiaMod = _toolbeltShardDefaultRotation;
        static Vector3 _questShardDefaultPosition_AsiaMod = _questShardDefaultPosition;
        static Vector3 _questShardDefaultRotation_AsiaMod = _questShardDefaultRotation;
        static Vector3 _lootShardDefaultPosition_AsiaMod = _lootShardDefaultPosition;
        static Vector3 _lootShardDefaultRotation_AsiaMod = _lootShardDefaultRotation;

        static Vector4 _statsShardDefaultScreenRect_AsiaMod = new Vector4(0f, 0f, 0.109375f, 0.6666667f);
        static Vector4 _mpShardDefaultScreenRect_AsiaMod = new Vector4(0f, 0.6666667f, 0.17708333f, 1f);
        static Vector4 _toolbeltShardDefaultScreenRect_AsiaMod = new Vector4(0.22786458f, 0f, 0.7760417f, 0.1388889f);
        static Vector4 _questShardDefaultScreenRect_AsiaMod = new Vector4(0.7786458f, 0.6f, 1f, 0.9675926f);
        static Vector4 _lootShardDefaultScreenRect_AsiaMod = new Vector4(0.8489583f, 0f, 1f, 0.6f);
        static Vector4 _mainShardDefaultScreenRect_AsiaMod = new Vector4(0.17708333f, 0.17037037f, 0.7786458f, 1f);

        //Afterlife vals
        static Vector3 _statsShardDefaultPosition_Afterlife = new Vector3(-0.1475f, -0.1071f, -0.0029f);
        static Vector3 _statsShardDefaultRotation_Afterlife = new Vector3(56.8731f, 196.7414f, 247.7593f);
        static Vector3 _mpShardDefaultPosition_Afterlife = _mpShardDefaultPosition;
        static Vector3 _mpShardDefaultRotation_Afterlife = _mpShardDefaultRotation;
        static Vector3 _toolbeltShardDefaultPosition_Afterlife = _toolbeltShardDefaultPosition;
        static Vector3 _toolbeltShardDefaultRotation_Afterlife = _toolbeltShardDefaultRotation;
        static Vector3 _questShardDefaultPosition_Afterlife = _questShardDefaultPosition;
        static Vector3 _questShardDefaultRotation_Afterlife = _questShardDefaultRotation;
        static Vector3 _lootShardDefaultPosition_Afterlife = _lootShardDefaultPosition;
        static Vector3 _lootShardDefaultRotation_Afterlife = _lootShardDefaultRotation;

        static Vector4 _statsShardDefaultScreenRect_Afterlife = new Vector4(0f, 0f, 0.29427084f, 0.16666667f);
        static Vector4 _mpShardDefaultScreenRect_Afterlife = new Vector4(0f, 0.6666667f, 0.17708333f, 1f);
        static Vector4 _toolbeltShardDefaultScreenRect_Afterlife = new Vector4(0.28645834f, 0f, 0.703125f, 0.12638889f);
        static Vector4 _questShardDefaultScreenRect_Afterlife = new Vector4(0.7786458f, 0.5f, 1f, 1f);
        static Vector4 _lootShardDefaultScreenRect_Afterlife = new Vector4(0.8854167f, 0f, 1f, 0.5f);
        static Vector4 _mainShardDefaultScreenRect_Afterlife = new Vector4(0.17708333f, 0.12685186f, 0.7786458f, 1f);

        /// <summary>
        /// This list holds the six classic shards, added in a fixed order by EnsureClassicShards. A
        /// destroyed (null) entry marks the whole set as not ready, so the set is rebuilt.
        /// </summary>
        public static List<GameObject> allShardGOs = new List<GameObject>();
        /// <summary>
        /// This flag is cleared by DestroyAllShards or by a destroyed entry in allShardGOs. While
        /// it is false, EnsureClassicShards rebuilds and re-registers the set.
        /// </summary>
        static bool _allShardsReady = false;
        /// <summary>
        /// While this is true, the panel and shards are parented to a vehicle transform, and
        /// neither maybeRotateUIPanel nor rotateMainShard turns them.
        /// </summary>
        static bool _uiPanelFixedToPlayerCharacter = false;
        static bool stopUiCubeMaterialUpdate = false;

        /// <summary>
        /// This flag makes fixUIToPlayerCharacter save local transforms only on its first call,
        /// until setNormalUIRotation clears it. Repeated fixing therefore does not overwrite the
        /// saved pose from before the vehicle.
        /// </summary>
        static bool localUITransformStored = false;

        static Vector3 _storedUIPanelLocalPosition;
        static Quaternion _storedUIPanelLocalRotation;
        static Vector3 _storedMainShardLocalPosition;
        static Quaternion _storedMainShardLocalRotation;
        static Vector3 _storedMainSuperShardLocalPosition;
        static Quaternion _storedMainSuperShardLocalRotation;

        public static RenderTexture statsRenderTex;
        public static RenderTexture toolbeltRenderTex;
        public static RenderTexture questRenderTex;

        public static Texture2D texToSave;

        public static GameObject mainShardGO;
        public static VRGUIShard mainShard;

        /// <summary>
        /// Once this is true, MaybePlayTFPLogoVideo returns at once. Every path through that method
        /// that gets past its guards sets it.
        /// </summary>
        public static bool tfpLogoAlreadyPlayed = false;
        /// <summary>
        /// MaybePlayTFPLogoVideo updates this counter every frame. While its Counter is below 20,
        /// the intro is held back.
        /// </summary>
        private static FPS mainMenuFPS = new FPS(1f);

        /// <summary>
        /// Resolves the layers and adds VRGUI_InputModule to EventSystem.current, which must
        /// already exist or the call throws. It also loads the subtract material whose shader every
        /// overlay effect material is built from.
        /// </summary>
        public void Awake()
        {
            LogUtils.LogDebug("VRGUI: Awake()");

            UI_LAYER = LayerMask.NameToLayer("NGUI");
            LOCALPLAYER_LAYER = UnityEngine.LayerMask.NameToLayer("LocalPlayer");
            CCLOCALPHYSICS_LAYER = UnityEngine.LayerMask.NameToLayer("CC Local Physics");
            HOLDINGITEM_LAYER = UnityEngine.LayerMask.NameToLayer("HoldingItem");

            LOCALPLAYER_LAYER_MASK = 1 << LOCALPLAYER_LAYER;
            CCLOCALPHYSICS_LAYER_MASK = 1 << CCLOCALPHYSICS_LAYER;
            HOLDINGITEM_LAYER_MASK = 1 << HOLDINGITEM_LAYER;

            _inputModule = EventSystem.current.gameObject.AddComponent<VRGUI_InputModule>();

            subtractShaderMaterial = VRAssetManager.GetAsset<Material>("SubtractShaderMaterial");
        }

        /// <summary>
        /// Builds a new GUI camera and guiTexture on every enable, before the first Update needs
        /// them. It also subscribes debug logging to two dashboard events, which OnDisable
        /// unsubscribes.
        /// </summary>
        public void OnEnable()
        {
            LogUtils.LogDebug("VRGUI: OnEnable()");

            createGuiCamera();

            SteamVR_Events.System(EVREventType.VREvent_DashboardThumbSelected).Listen(DebugSteamDashboardActivated);
            SteamVR_Events.System(EVREventType.VREvent_DashboardRequested).Listen(DebugSteamDashboardDeactivated);
        }

        /// <summary>
        /// Runs every frame from updateUiPanel. On the first call it creates the cube, without a
        /// collider and kept across scene loads, and a white light above it. Later calls only
        /// restyle, spin and show or hide the cube.
        /// </summary>
        private void CuddleCompanionCube()
        {
            if (uiCube == null)
            {
                uiCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                DestroyImmediate(uiCube.GetComponent<Collider>());
                DontDestroyOnLoad(uiCube);

                uiCube.transform.position = UI_CUBE_DEFAULT_POSITION;
                uiCube.transform.localScale = UI_CUBE_DEFAULT_SCALE;

                uiLight = new GameObject("Test UI Light");
                DontDestroyOnLoad(uiLight);
                Light light = uiLight.AddComponent<Light>();
                light.color = Color.white;
                uiLight.transform.position = new Vector3(0.0f, 5f, 0.0f);
            }

            // The main-menu clone is used only while it is active in the hierarchy. Otherwise the
            // cube kept for the loaded world is used.
            GameObject cubeToDisplay = uiCubeforMainMenu != null && uiCubeforMainMenu.activeInHierarchy ? uiCubeforMainMenu : uiCube;

            if (!stopUiCubeMaterialUpdate)
            {
                // Sharing the panel's material makes the cube show the live GUI texture. This
                // continues until SetCuddleCompanionCubeMaterial sets its own material and latches
                // the stop flag.
                cubeToDisplay.GetComponent<Renderer>().material = _uiPanel.GetComponent<Renderer>().material;
            }
            // The cube spins at 30, 50 and 15 degrees per second about x, y and z, scaled by frame
            // time so the speed does not depend on frame rate.
            cubeToDisplay.transform.Rotate(30 * Time.deltaTime, 50 * Time.deltaTime, 15 * Time.deltaTime);
            // The config switch hides or shows only uiCube. The main-menu clone keeps whatever
            // state SetCuddleCompanionCubeForMainMenu gave it.
            if (!_7DVRConfig.CompanionCube())
            {
                uiCube.SetActive(false);
            }
            else
            {
                if (cubeToDisplay == uiCube)
                {
                    uiCube.SetActive(true);
                }
            }
            uiLight.SetActive(false);
        }

        /// <summary>
        /// Does nothing before CuddleCompanionCube has built the cube. Once it applies, the stop
        /// flag stays set, so the panel material never replaces this one again.
        /// </summary>
        public static void SetCuddleCompanionCubeMaterial(Material mat)
        {
            if (uiCube != null)
            {
                uiCube.GetComponent<Renderer>().material = mat;
                stopUiCubeMaterialUpdate = true;
            }
        }

        /// <summary>
        /// ensureGuiCanvas short-circuits, so nothing else runs until UIRoot exists. Within a
        /// frame, updateOtherUIs must run before ToggleUIs, because in classic mode ToggleUIs
        /// dereferences the shards and arm panel that EnsureClassicShards creates.
        /// </summary>
        public void Update()
        {
            if (ensureGuiCanvas() && ensureUIPanel())
            {
                updateUiPanel();
                MaybePlayTFPLogoVideo();
                UpdateOverlayEffectsPanels();
                maybeInitializePointers();

                updateOtherUIs();

                ToggleUIs();

                if (_7DVRConfig.VRDebugOn()) doDebugStuff();
            }
        }

        /// <summary>
        /// Releases the OpenVR overlay handle if one exists and removes the two dashboard listeners
        /// added in OnEnable.
        /// </summary>
        public void OnDisable()
        {
            LogUtils.LogDebug("VRGUI: OnDisable()");

            destroyOverlay();

            SteamVR_Events.System(EVREventType.VREvent_DashboardThumbSelected).RemoveListener(DebugSteamDashboardActivated);
            SteamVR_Events.System(EVREventType.VREvent_DashboardRequested).RemoveListener(DebugSteamDashboardDeactivated);
        }

        private void DebugSteamDashboardActivated(VREvent_t eventData)
        {
            LogUtils.LogDebug("SteamVR Dashboard Activated in scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        private void DebugSteamDashboardDeactivated(VREvent_t eventData)
        {
            LogUtils.LogDebug("SteamVR Dashboard Deactivated in scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Keeps the GUI camera a copy of the game's UI camera, aims its output at guiTexture, and
        /// maps the simulated mouse onto the cursor sprite. It then runs the per-frame cube,
        /// rotation and laser-mask updates.
        /// </summary>
        void updateUiPanel()
        {
            if (!ensureUIPanel()) { LogUtils.LogError("Couldn't create UI Panel!"); return; }

            EnsureVRCursor();

            if (guiTexture == null) LogUtils.LogDebug("No guiTexture!");
            if (_guiCanvas == null) LogUtils.LogDebug("No _guiCanvas!");

            if (_guiCanvas != null && guiTexture != null)
            {
                // The copy runs the first time, and again on any frame where the game has switched
                // the UIRoot camera back on. The copy then turns that camera off again.
                if (!uiRootCameraCopied || _uiRootCamera.enabled)
                {
                    _uiRoot = GameObject.Find("UIRoot");
                    if (_uiRoot != null)
                    {
                        _uiRootCamera = _uiRoot.GetComponent<Camera>();
                        // CopyFrom copies every camera setting, including target texture and clear
                        // flags, so those are set again afterwards. The clear background leaves
                        // transparent areas of the panel empty.
                        _guiCamera.CopyFrom(_uiRootCamera);
                        _guiCamera.targetTexture = guiTexture;
                        _guiCamera.clearFlags = CameraClearFlags.SolidColor;
                        _guiCamera.backgroundColor = Color.clear;
                        uiRootCameraCopied = true;
                        // Parenting under UIRoot keeps the GUI camera in the same space as the
                        // NGUI widgets it copies its view from.
                        _guiCamera.transform.parent = _uiRoot.transform;

                        if (_uiRootCamera != null)
                        {
                            // The root camera is turned off so only the GUI camera renders the UI.
                            // Its eye target is cleared, and its aspect is matched to the screen.
                            _uiRootCamera.enabled = false;
                            _uiRootCamera.stereoTargetEye = StereoTargetEyeMask.None;
                            _uiRootCamera.aspect = (float)Screen.width / Screen.height;
                        }

                        // If the XUi component exists at this path, its window group is recentred
                        // each time the camera is copied.
                        Transform xuiTransform = _uiRoot.transform.Find("GUI(Player1)/NGUI Camera/XUi");
                        if (xuiTransform != null)
                        {
                            XUi xui = xuiTransform.gameObject.GetComponent<XUi>();
                            xui.RecenterWindowGroup(null, true);
                        }
                    }
                }

                _uiPanel.GetComponent<Renderer>().material.mainTexture = guiTexture;

                // This maps pixel coordinates onto the cursor plane, where y runs from -1 to 1 and
                // x from -aspect to aspect. For example, at 1920x1080 the point (960, 540) gives
                // 0.5 and 0.5, so y = 0 and x = -1.78 + 1.78 = 0, which is the centre. The point
                // (0, 0) gives (-1.78, -1).
                float mouseXPercentage = SoftwareCursor.simulatedMousePosition.x / Screen.width;
                float mouseYPercentage = SoftwareCursor.simulatedMousePosition.y / Screen.height;

                float mouseYlocal = -1 + (mouseYPercentage * 2);
                var ratio = (float)Screen.width / Screen.height;
                float mouseXlocal = ratio * -1 + (mouseXPercentage * ratio * 2);

                _softCursorMouse.transform.position = new(mouseXlocal, mouseYlocal, 0f);

                CuddleCompanionCube();
                maybeRotateUIPanel();
                // With super shards, the main shard is not rotated here; their rotation is handled
                // in the super-shard branch of maybeRotateUIPanel.
                if (!_7DVRConfig.UseSuperShards()) rotateMainShard();
                // Each hand is handled separately. Only the preferred hand shows or hides the
                // cursor sprite.
                maybeUpdateLaserRaycastLayer(true);
                maybeUpdateLaserRaycastLayer(false);
            }
        }

        /// <summary>
        /// Requires _uiRoot, set by ensureGuiCanvas, and expects a SoftCursor child under it. It
        /// builds the sprite once and reuses it while it exists.
        /// </summary>
        void EnsureVRCursor()
        {
            if (_softCursorMouse == null)
            {
                if (_uiRoot != null)
                {
                    var cursor = _uiRoot.transform.Find("SoftCursor").gameObject;

                    var cursorPanel = cursor.GetComponent<UIPanel>();
                    if (cursorPanel != null)
                    {
                        // NGUI draws panels in depth order, so a depth of 20000 keeps the cursor
                        // above the other UI panels.
                        cursorPanel.depth = 20000;
                    }

                    _softCursorMouse = new GameObject("7DVR Soft Cursor");
                    _softCursorMouse.transform.parent = cursor.transform;
                    _softCursorMouse.transform.localPosition = Vector3.zero;

                    UITexture texture = _softCursorMouse.AddComponent<UITexture>();
                    Texture2D cursorTex = SoftwareCursor.cursorTexture;
                    texture.mainTexture = cursorTex;
                    texture.pivot = UIWidget.Pivot.TopLeft;
                    // The cursor is shown at 1.3 times the texture size, with the int cast
                    // dropping the fraction. A 32x32 texture becomes 41x41.
                    texture.SetDimensions((int)(cursorTex.width * 1.3f), (int)(cursorTex.height * 1.3f));
                }
            }
        }

        /// <summary>
        /// Keys are gathered first and removed afterwards, because removing from a Dictionary while
        /// enumerating it throws. Every effect is cleared at once when the player's health is zero
        /// or below.
        /// </summary>
        void UpdateOverlayEffectsPanels()
        {
            List<string> toRemove = new List<string>();
            foreach (var overlayKVP in OverlayScreenEffectsDict)
            {
                if (overlayKVP.Value.destroyTime <= Time.time || VRPlayer._playerCharacter.Health <= 0)
                {
                    toRemove.Add(overlayKVP.Key);
                }
            }
            foreach (var key in toRemove)
            {
                DestroyImmediate(OverlayScreenEffectsDict[key].go);
                DestroyImmediate(OverlayScreenEffectsDict[key].material);
                OverlayScreenEffectsDict.Remove(key);
            }
        }

        /// <summary>
        /// Creates a quad for a texture and screen rect pair the first time it is seen, placed near
        /// the matching edge of view by texture name. Every call, including repeats, copies the
        /// caller's material colour onto the effect's own material.
        /// </summary>
        public static void UpdateOrCreateOverlayPanel(Rect screenRect, Texture texture, Material mat)
        {
            var key = texture.name + "___" + screenRect.ToString();
            if (!OverlayScreenEffectsDict.TryGetValue(key, out OverlayScreenEffectStruct effect))
            {
                effect = new();
                // The lifetime is fixed at 6 seconds from creation. A later call with the same key
                // updates only the colour and does not push back destroyTime.
                effect.destroyTime = Time.time + 6;

                effect.go = GameObject.CreatePrimitive(PrimitiveType.Quad);
                effect.go.name = "OverlayPanel-" + key;
                DestroyImmediate(effect.go.GetComponent<Collider>());
                effect.go.layer = UI_PANEL_LAYER;
                // For a 512x256 texture this gives x = 0.6 * 0.5 = 0.3 and y = 0.6 * 0.25 = 0.15
                // world units.
                float x = OVERLAY_EFFECTS_PANEL_SCALER * (texture.width / (1024f));
                float y = OVERLAY_EFFECTS_PANEL_SCALER * (texture.height / (1024f));
                effect.go.transform.localScale = new Vector3(x, y, 1f);
                // Parenting to the VR camera makes the effect follow the head. The localPosition
                // set below is what places it.
                effect.go.transform.SetParent(VRPlayer._vrCam.transform, false);
                effect.go.transform.position = VRPlayer._vrCam.transform.position;
                float hOffset = 0;
                float vOffset = 0;
                float zOffset = 0;
                // The name is tested for "top" first, so a texture named with both "top" and
                // "left" is placed as a top effect.
                if (texture.name.Contains("top"))
                {
                    // This shifts the quad down from the measured top edge by y times (0.5 minus
                    // the config offset). With y = 0.15 and an offset of 0, that is top - 0.075,
                    // so the quad's upper edge lies on the frustum edge.
                    vOffset = overlayEffectsPanelOffsetTop - y * (0.5f - _7DVRConfig.BloodSpatterOverlayTopOffset());
                }
                else if (texture.name.Contains("bottom"))
                {
                    vOffset = overlayEffectsPanelOffsetBottom + y * (0.5f - _7DVRConfig.BloodSpatterOverlayBottomOffset());
                }
                else if (texture.name.Contains("left"))
                {
                    hOffset = overlayEffectsPanelOffsetLeft + x * (0.5f - _7DVRConfig.BloodSpatterOverlayLeftOffset());
                }
                else if (texture.name.Contains("right"))
                {
                    hOffset = overlayEffectsPanelOffsetRight - x * (0.5f - _7DVRConfig.BloodSpatterOverlayRightOffset());
                }
                else
                {
                    // Spot effects land at a random point inside the four measured edges and at a
                    // random extra depth of up to 0.4. Before the offsets are measured they are
                    // all 0, so spots sit at the centre.
                    hOffset = UnityEngine.Random.Range(overlayEffectsPanelOffsetLeft, overlayEffectsPanelOffsetRight);
                    vOffset = UnityEngine.Random.Range(overlayEffectsPanelOffsetBottom, overlayEffectsPanelOffsetTop);
                    zOffset = UnityEngine.Random.Range(0f, OVERLAY_EFFECTS_PANEL_OFFSET_SPOTZRANGE);
                }
                effect.go.transform.localPosition = OVERLAY_EFFECTS_PANEL_OFFSET + new Vector3(hOffset, vOffset, zOffset);

                // Building a new material from the shader gives each effect its own instance.
                // Destroying it later never touches subtractShaderMaterial.
                effect.material = new(subtractShaderMaterial.shader);
                effect.material.mainTexture = texture;
                effect.go.GetComponent<Renderer>().material = effect.material;
            }
            effect.material.color = mat.color;

            OverlayScreenEffectsDict[key] = effect;
        }

        /// <summary>
        /// Measures how far the view reaches at OVERLAY_EFFECTS_PANEL_OFFSET. It steps a probe
        /// outward 0.005 at a time until it leaves the frustum, then keeps the last inside
        /// position. Left needs rightEye false and right needs rightEye true, so both calls are
        /// needed before the offsets count as stored.
        /// </summary>
        public static void CalculateOverlayEffectsPanelOffsets(bool rightEye)
        {

            var dummyGO = new GameObject();
            dummyGO.transform.parent = VRPlayer._vrCam.gameObject.transform;
            dummyGO.transform.localPosition = Vector3.zero;
            dummyGO.transform.localEulerAngles = Vector3.zero;

            LogUtils.LogDebug("--------------------------------------------------------------");
            LogUtils.LogDebug("Calculating OverlayEffectsPanelOffset values:");
            if (overlayEffectsPanelOffsetLeft == 0f && !rightEye)
            {
                dummyGO.transform.localPosition = OVERLAY_EFFECTS_PANEL_OFFSET;
                while (MiscUtils.IsPointInCameraViewFrustrum(VRPlayer._vrCam, dummyGO.transform.position, StereoTargetEyeMask.Left))
                {
                    dummyGO.transform.localPosition -= new Vector3(OVERLAY_EFFECTS_PANEL_OFFSET_TEST_STEPSIZE, 0f, 0f);
                }
                // If the probe first fails at x = -0.300, the stored left edge is -0.295, the last
                // step that was still visible.
                overlayEffectsPanelOffsetLeft = dummyGO.transform.localPosition.x + OVERLAY_EFFECTS_PANEL_OFFSET_TEST_STEPSIZE;
                LogUtils.LogDebug("overlayEffectsPanelOffsetLeft set:   " + overlayEffectsPanelOffsetLeft.ToString());
            }
            if (overlayEffectsPanelOffsetRight == 0f & rightEye)
            {
                dummyGO.transform.localPosition = OVERLAY_EFFECTS_PANEL_OFFSET;
                while (MiscUtils.IsPointInCameraViewFrustrum(VRPlayer._vrCam, dummyGO.transform.position, StereoTargetEyeMask.Right))
                {
                    dummyGO.transform.localPosition += new Vector3(OVERLAY_EFFECTS_PANEL_OFFSET_TEST_STEPSIZE, 0f, 0f);
                }
                overlayEffectsPanelOffsetRight = dummyGO.transform.localPosition.x - OVERLAY_EFFECTS_PANEL_OFFSET_TEST_STEPSIZE;
                LogUtils.LogDebug("overlayEffectsPanelOffsetRight set:  " + overlayEffectsPanelOffsetRight.ToString());
            }
            // Top and bottom are measured against the left eye on either call, and only while they
            // are still 0.
            if (overlayEffectsPanelOffsetTop == 0f)
            {
                dummyGO.transform.localPosition = OVERLAY_EFFECTS_PANEL_OFFSET;
                while (MiscUtils.IsPointInCameraViewFrustrum(VRPlayer._vrCam, dummyGO.transform.position, StereoTargetEyeMask.Left))
                {
                    dummyGO.transform.localPosition += new Vector3(0f, OVERLAY_EFFECTS_PANEL_OFFSET_TEST_STEPSIZE, 0f);
                }
                overlayEffectsPanelOffsetTop = dummyGO.transform.localPosition.y - OVERLAY_EFFECTS_PANEL_OFFSET_TEST_STEPSIZE;
                LogUtils.LogDebug("overlayEffectsPanelOffsetTop set:    " + overlayEffectsPanelOffsetTop.ToString());
            }
            if (overlayEffectsPanelOffsetBottom == 0f)
            {
                dummyGO.transform.localPosition = OVERLAY_EFFECTS_PANEL_OFFSET;
                while (MiscUtils.IsPointInCameraViewFrustrum(VRPlayer._vrCam, dummyGO.transform.position, StereoTargetEyeMask.Left))
                {
                    dummyGO.transform.localPosition -= new Vector3(0f, OVERLAY_EFFECTS_PANEL_OFFSET_TEST_STEPSIZE, 0f);
                }
                overlayEffectsPanelOffsetBottom = dummyGO.transform.localPosition.y + OVERLAY_EFFECTS_PANEL_OFFSET_TEST_STEPSIZE;
                LogUtils.LogDebug("overlayEffectsPanelOffsetBottom set: " + overlayEffectsPanelOffsetBottom.ToString());
            }

            LogUtils.LogDebug("--------------------------------------------------------------");

            DestroyImmediate(dummyGO);

            if (overlayEffectsPanelOffsetLeft != 0f && overlayEffectsPanelOffsetRight != 0f && overlayEffectsPanelOffsetTop != 0f && overlayEffectsPanelOffsetBottom != 0f)
            {
                overlayEffectsPanelOffsetsStored = true;
            }
        }

        /// <summary>
        /// Turns the floating panel, or the front-attached super shards, about the camera so they
        /// face the view again. This happens only when the yaw gap passes the menu or normal
        /// threshold, and never while the UI is fixed to a vehicle.
        /// </summary>
        void maybeRotateUIPanel()
        {
            if (!_uiPanelFixedToPlayerCharacter)
            {
                if (!_7DVRConfig.UseSuperShards())
                {
                    if (VRPlayer._playerCharacter != null && _uiPanel != null && mainShard != null)
                    {
                        Vector3 playerForward = VRPlayer._vrCam.transform.forward;
                        Vector3 UIPanelForward = _uiPanel.transform.forward;

                        Vector3 playerForwardProjected = Vector3.ProjectOnPlane(playerForward, Vector3.up);
                        Vector3 UIPanelForwardProjected = Vector3.ProjectOnPlane(UIPanelForward, Vector3.up);

                        // Both forwards are flattened onto the ground plane first, so head pitch
                        // is ignored. If the panel faces 30 degrees to the right of the view,
                        // angle is 30 and absAngle is 30. The panel then turns only when no cursor
                        // is visible, since 30 exceeds 5 but not 40.
                        float angle = Vector3.SignedAngle(playerForwardProjected, UIPanelForwardProjected, Vector3.up);
                        float absAngle = angle;
                        if (absAngle < 0) absAngle *= -1;
                        if ((absAngle > UI_PANEL_PLAYER_MAX_ANGLE_MENU && Cursor.visible) || (absAngle > UI_PANEL_PLAYER_MAX_ANGLE_NORMAL && !Cursor.visible))
                        {
                            // Rotating by -angle about the camera position brings the panel's
                            // flattened forward in line with the view while keeping its distance
                            // from the head.
                            _uiPanel.transform.RotateAround(VRPlayer._vrCam.transform.position, Vector3.up, angle * -1);
                        }
                        // Unlike the panel, the main shard is realigned to the camera every frame
                        // with no threshold.
                        mainShard.transform.RotateAround(VRPlayer._vrCam.transform.position, Vector3.up, angle * -1);
                    }
                }
                else
                {
                    if (SuperShard.mainSuperShard != null)
                    {
                        // Front-attached super shards follow the view continuously when no cursor
                        // is shown. While a cursor is shown, they turn only past 40 degrees.
                        float angle = MiscUtils.getSignedAngleBetweenVectorsOnPlane(VRPlayer._vrCam.transform.forward, SuperShard.mainSuperShard.transform.forward, Vector3.up);
                        float absAngle = angle;
                        if (absAngle < 0) absAngle *= -1;
                        foreach (var superShard in SuperShard.superShards)
                        {
                            if (superShard.IsFrontAttached())
                            {
                                if (Cursor.visible)
                                {
                                    if (absAngle > UI_PANEL_PLAYER_MAX_ANGLE_MENU)
                                    {
                                        superShard.transform.RotateAround(VRPlayer._vrCam.transform.position, Vector3.up, angle * -1);
                                    }
                                }
                                else
                                {
                                    superShard.transform.RotateAround(VRPlayer._vrCam.transform.position, Vector3.up, angle * -1);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after maybeRotateUIPanel in classic mode. It turns the main shard about the
        /// character's position until it matches the character's flattened facing, so this
        /// alignment, not the camera one, is what the frame ends with.
        /// </summary>
        void rotateMainShard()
        {
            if (!_uiPanelFixedToPlayerCharacter)
            {
                if (VRPlayer._playerCharacter != null && mainShard != null)
                {
                    Vector3 playerForward = VRPlayer._playerCharacter.transform.forward;
                    Vector3 mainShardForward = mainShard.transform.forward;

                    Vector3 playerForwardProjected = Vector3.ProjectOnPlane(playerForward, Vector3.up);
                    Vector3 UIPanelForwardProjected = Vector3.ProjectOnPlane(mainShardForward, Vector3.up);

                    float angle = Vector3.SignedAngle(playerForwardProjected, UIPanelForwardProjected, Vector3.up);

                    mainShard.transform.RotateAround(VRPlayer._playerCharacter.transform.position, Vector3.up, angle * -1);
                }
            }
        }

        /// <summary>
        /// Sets one hand's laser raycast mask each frame. While a cursor is shown and the ray hits
        /// the UI layer, the mask is that layer alone; otherwise it is every layer except Ignore
        /// Raycast and the UI layer. Player and held-item layers are always removed.
        /// </summary>
        void maybeUpdateLaserRaycastLayer(bool rightHand)
        {
            if (_uiPanel != null && ((rightHand && _rightPointer != null && _rightPointer.holder != null)
              || (!rightHand && _leftPointer != null && _leftPointer.holder != null)))
            {
                var pointer = rightHand ? _rightPointer : _leftPointer;
                var isPreferredHand = (rightHand && VRPlayer.preferredHand == VRPlayer.RIGHT_HAND)
                                 || (!rightHand && VRPlayer.preferredHand == VRPlayer.LEFT_HAND);

                // The mask follows the panel's current layer, so the always-on-top and Ignore
                // Raycast switches also change what the lasers hit. A panel on layer 5 gives 32.
                int uiLayerMask = 1 << _uiPanel.layer;
                if (_7DVRConfig.UseSuperShards() && MiscUtils.isGameFullyLoaded())
                {
                    uiLayerMask = NGUI_LAYER_MASK;
                }

                var ray = new Ray(pointer.holder.transform.position, pointer.holder.transform.forward);
                if (Cursor.visible && Physics.Raycast(ray, out var hit, float.PositiveInfinity, uiLayerMask))
                {
                    pointer.raycastLayerMask = uiLayerMask;
                    if (isPreferredHand) _softCursorMouse.SetActive(true);
                    // The cursor sprite is flipped horizontally for left-handed players.
                    if (VRPlayer.preferredHand == VRPlayer.LEFT_HAND)
                    {
                        _softCursorMouse.transform.localScale = new Vector3(-1f, 1f, 1f);
                    }
                    else
                    {
                        _softCursorMouse.transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                }
                else
                {
                    pointer.raycastLayerMask = DEFAULT_STEAMVRLASER_LAYER_MASK;
                    pointer.raycastLayerMask &= ~uiLayerMask;
                    if (isPreferredHand)_softCursorMouse.SetActive(false);
                }

                // These removals apply on both branches, so the laser never stops on the player's
                // own body, physics or held items.
                pointer.raycastLayerMask &= ~VRHeldItem.VRHELDITEM_LAYER_MASK;
                pointer.raycastLayerMask &= ~LOCALPLAYER_LAYER_MASK;
                pointer.raycastLayerMask &= ~CCLOCALPHYSICS_LAYER_MASK;
                pointer.raycastLayerMask &= ~HOLDINGITEM_LAYER_MASK;
            }
        }

        /// <summary>
        /// Reparents the UI under the vehicle transform chosen by the comfort setting. Super shards
        /// go to their RestoreInitialTransform pose. The classic panel and main shard are reset to
        /// UI_PANEL_OFFSET facing forward. The pre-vehicle local pose is saved first, but only once
        /// per fix-and-restore cycle.
        /// </summary>
        public static void fixUIToPlayerCharacter()
        {
            Transform targetTransform = _7DVRConfig.VehicleComfortCameraLock() ?
                VRPlayer.vehicleVRPlayerComfortPositionOffsetter.transform :
                VRPlayer.vehicleActualGameObject.transform;

            if (_7DVRConfig.UseSuperShards())
            {
                if (SuperShard.mainSuperShard != null)
                {
                    foreach (var superShard in SuperShard.superShards)
                    {
                        if (superShard.IsFrontAttached())
                        {
                            superShard.transform.parent = targetTransform;
                            superShard.RestoreInitialTransform();
                        }
                    }
                }
            }
            else
            {
                if (_uiPanel != null)
                {
                    if (!localUITransformStored)
                    {
                        _storedUIPanelLocalPosition = _uiPanel.transform.localPosition;
                        _storedUIPanelLocalRotation = _uiPanel.transform.localRotation;
                    }

                    _uiPanel.transform.parent = targetTransform;
                    _uiPanel.transform.localEulerAngles = Vector3.zero;
                    _uiPanel.transform.localPosition = UI_PANEL_OFFSET;


                }
                if (mainShard != null)
                {
                    if (!localUITransformStored)
                    {
                        _storedMainShardLocalPosition = mainShard.transform.localPosition;
                        _storedMainShardLocalRotation = mainShard.transform.localRotation;
                    }

                    mainShard.transform.parent = targetTransform;
                    mainShard.transform.localEulerAngles = Vector3.zero;
                    mainShard.transform.localPosition = UI_PANEL_OFFSET;
                }
            }

            localUITransformStored = true;

            _uiPanelFixedToPlayerCharacter = true;
        }

        /// <summary>
        /// Undoes fixUIToPlayerCharacter. Super shards are destroyed, and the next updateOtherUIs
        /// pass calls SuperShard.EnsureSuperShards. The classic panel goes back under the VR player
        /// at the default offset, and the main shard gets its saved local pose.
        /// </summary>
        public static void setNormalUIRotation()
        {
            if (_7DVRConfig.UseSuperShards())
            {
                if (SuperShard.mainSuperShard != null)
                {
                    SuperShard.DestroyAllSuperShards();
                }
            }
            else
            {
                if (_uiPanel != null)
                {
                    _uiPanel.transform.parent = VRPlayer.instance.transform;
                    _uiPanel.transform.localPosition = UI_PANEL_OFFSET;
                    _uiPanel.transform.localEulerAngles = Vector3.zero;
                }
                if (mainShard != null)
                {
                    mainShard.transform.parent = VRPlayer.instance.transform;
                    mainShard.transform.localPosition = _storedMainShardLocalPosition;
                    mainShard.transform.localRotation = _storedMainShardLocalRotation;
                }
            }

            _uiPanelFixedToPlayerCharacter = false;
            localUITransformStored = false;
        }

        /// <summary>
        /// Clones _uiPanel once and places the clone on the given main-menu quad, or on the panel
        /// itself if none is given. It then hides the world panel and light. It returns false only
        /// when _uiPanel does not exist yet.
        /// </summary>
        public static bool SetUIPanelForMainMenu(Transform mainMenuQuadTransform)
        {
            if (_uiPanel == null) return false;
            if (_uiPanelForMainMenu == null)
            {
                _uiPanelForMainMenu = Instantiate(_uiPanel);
                _uiPanelForMainMenu.name = MAIN_MENU_UI_PANEL_NAME;
            }
            if (mainMenuQuadTransform == null)
            {
                mainMenuQuadTransform = _uiPanel.transform;
            }

            _uiPanelForMainMenu.transform.position = mainMenuQuadTransform.position;
            LogUtils.LogDebug("_uiPanel localScale.x: " + _uiPanelForMainMenu.transform.localScale.x.ToString());
            LogUtils.LogDebug("_uiPanel localScale.y: " + _uiPanelForMainMenu.transform.localScale.y.ToString());
            LogUtils.LogDebug("Aspect ratio of UI Panel is: " + (_uiPanelForMainMenu.transform.localScale.x / _uiPanelForMainMenu.transform.localScale.y).ToString());
            float ratio = mainMenuQuadTransform.lossyScale.x / _uiPanel.transform.lossyScale.x;
            // Scaling matches the quad by width when the clone's aspect is at least 16:9, and by
            // height when it is narrower. For example, a 1920x1200 screen gives a 4.8 x 3 panel,
            // which is narrower than 16:9. A quad 6 high over a panel 3 high gives ratio 2 and a
            // scale of 9.6 x 6.
            if (_uiPanelForMainMenu.transform.localScale.x / _uiPanelForMainMenu.transform.localScale.y < 1.7777778f)
            {
                ratio = mainMenuQuadTransform.lossyScale.y / _uiPanel.transform.lossyScale.y;
            }
            _uiPanelForMainMenu.transform.localScale = _uiPanel.transform.localScale * ratio;

            _uiPanelForMainMenu.SetActive(true);
            _uiPanel.SetActive(false);
            if (uiLight != null) uiLight.SetActive(false);
            return true;
        }

        /// <summary>
        /// Switches from the main-menu clone back to the world panel. It returns false only before
        /// _uiPanel exists.
        /// </summary>
        public static bool SetUIPanelForLoadedWorld()
        {
            if (_uiPanel == null) return false;
            if (_uiPanelForMainMenu != null)
            {
                _uiPanelForMainMenu.SetActive(false);
            }
            _uiPanel.SetActive(true);
            return true;
        }

        /// <summary>
        /// Called every Update until it has run to completion. It hides both panels while waiting,
        /// then shows the main-menu panel directly or plays the intro video on the GUI camera's
        /// near plane. If the counter stays low after 30 seconds of runtime, or the skipintro
        /// argument is given, it shows the menu without the video.
        /// </summary>
        public static void MaybePlayTFPLogoVideo()
        {
            if (tfpLogoAlreadyPlayed) return;

            mainMenuFPS.Update();
            if (_uiPanel != null) _uiPanel.SetActive(false);
            if (_uiPanelForMainMenu == null) return;
            _uiPanelForMainMenu.SetActive(false);
            if (_guiCamera == null) return;

            // While the counter is below 20 and fewer than 30 seconds have passed since startup,
            // the method returns with both panels still hidden. At 30 seconds it shows the menu
            // and releases the music flag.
            if (mainMenuFPS.Counter < 20f)
            {
                if (Time.realtimeSinceStartup < 30f)
                {
                    return;
                }
                else
                {
                    tfpLogoAlreadyPlayed = true;
                    BackgroundMusicMono_Update_Patch.forceStopBackgroundMusic = false;

                    _uiPanelForMainMenu.SetActive(true);

                    return;
                }
            }
            else if (GameUtils.GetLaunchArgument("skipintro") != null)
            {
                tfpLogoAlreadyPlayed = true;
                BackgroundMusicMono_Update_Patch.forceStopBackgroundMusic = false;

                _uiPanelForMainMenu.SetActive(true);
            }
            else
            {
                // The VideoPlayer is added to the GUI camera and draws on its near plane.
                // Background music is forced off until TFPLogoVideoEndReached clears the flag.
                var videoPlayer = _guiCamera.gameObject.AddComponent<VideoPlayer>();
                videoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
                videoPlayer.url = Application.streamingAssetsPath + "/Video/TFP_Intro.webm";
                videoPlayer.Prepare();
                videoPlayer.Play();
                BackgroundMusicMono_Update_Patch.forceStopBackgroundMusic = true;

                videoPlayer.prepareCompleted += TFPLogoVideoPrepared;
                videoPlayer.loopPointReached += TFPLogoVideoEndReached;
                tfpLogoAlreadyPlayed = true;
            }
        }

        /// <summary>
        /// When preparation completes, the main-menu panel is shown and playback is started.
        /// </summary>
        public static void TFPLogoVideoPrepared(VideoPlayer videoPlayer)
        {
            _uiPanelForMainMenu.SetActive(true);
            videoPlayer.Play();
        }
        /// <summary>
        /// At the end of the clip, background music is released and the VideoPlayer component is
        /// removed from the GUI camera.
        /// </summary>
        public static void TFPLogoVideoEndReached(VideoPlayer videoPlayer)
        {
            BackgroundMusicMono_Update_Patch.forceStopBackgroundMusic = false;
            DestroyImmediate(videoPlayer);
        }

        /// <summary>
        /// Moves the world panel to layer 0, which the UI panel camera does not cull in classic
        /// mode. The panel then renders with the world instead of on top of it. It returns false
        /// until the panel, clone and cursor all exist.
        /// </summary>
        public static bool UnSetUIPanelAlwaysOnTop()
        {
            if (_uiPanel == null || _uiPanelForMainMenu == null || _softCursorMouse == null) return false;

            _uiPanel.layer = UI_PANEL_LAYER_MAINMENU;
            _uiPanelForMainMenu.layer = UI_PANEL_LAYER_MAINMENU;

            return true;
        }
        /// <summary>
        /// Moves the world panel back to layer 5, which the depth-100 UI panel camera draws over
        /// everything else. The main-menu clone stays on layer 0 in both methods.
        /// </summary>
        public static bool SetUIPanelAlwaysOnTop()
        {
            if (_uiPanel == null || _uiPanelForMainMenu == null || _softCursorMouse == null) return false;

            _uiPanel.layer = UI_PANEL_LAYER;
            _uiPanelForMainMenu.layer = UI_PANEL_LAYER_MAINMENU;

            return true;
        }

        /// <summary>
        /// Clones the cube once for the main menu and places it at the given scenery transform, or
        /// at the cube itself if none is given. It scales the clone by the ratio of the x lossy
        /// scales.
        /// </summary>
        public static bool SetCuddleCompanionCubeForMainMenu(Transform mainMenuSceneryCuddleCompanionCubeTransform)
        {
            if (uiCube == null) return false;
            if (uiCubeforMainMenu == null)
            {
                uiCubeforMainMenu = Instantiate(uiCube);
                uiCubeforMainMenu.name = MAIN_MENU_UI_CUBE_NAME;
            }
            if (mainMenuSceneryCuddleCompanionCubeTransform == null)
            {
                mainMenuSceneryCuddleCompanionCubeTransform = uiCube.transform;
            }

            uiCubeforMainMenu.transform.position = mainMenuSceneryCuddleCompanionCubeTransform.position;
            float ratio = mainMenuSceneryCuddleCompanionCubeTransform.lossyScale.x / uiCube.transform.lossyScale.x;
            uiCubeforMainMenu.transform.localScale = uiCube.transform.localScale * ratio;

            uiCubeforMainMenu.SetActive(true);
            uiCube.SetActive(false);
            return true;
        }

        public static bool SetCuddleCompanionCubeForLoadedWorld()
        {
            if (uiCube == null) return false;
            if (uiCubeforMainMenu != null)
            {
                uiCubeforMainMenu.SetActive(false);
            }
            uiCube.SetActive(true);
            return true;
        }

        /// <summary>
        /// Needs several calls. The first one that runs while _mapViewTextureGO is null only looks
        /// up the map object and returns. A later call gives the map UITexture its own material
        /// using the Unlit/Transparent Colored shader.
        /// </summary>
        void maybeUpdateMapShader()
        {
            if (_mapViewTextureGO == null)
            {
                _mapViewTextureGO = GameObject.Find("UIRoot/GUI(Player1)/NGUI Camera/XUi/StackPanels/Center/mapArea/content/mapView/mapViewTexture");
                return;
            }

            if (_mapUITexture == null)
            {
                _mapUITexture = _mapViewTextureGO.GetComponent<UITexture>();
                if (_mapUITexture != null)
                {
                    _mapMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
                    _mapMaterial.mainTexture = _mapUITexture.mainTexture;
                    _mapUITexture.material = _mapMaterial;
                }
            }
        }

        /// <summary>
        /// Copies the UITexture's current texture into the map material and reassigns it, then logs
        /// the global _MainMapPosAndScale vector.
        /// </summary>
        void updateMapTexture()
        {
            if (_mapMaterial != null && _mapUITexture != null)
            {
                _mapMaterial.mainTexture = _mapUITexture.mainTexture;
                _mapUITexture.material = _mapMaterial;

                Vector4 mapPosAndScale = Shader.GetGlobalVector("_MainMapPosAndScale");
                LogUtils.LogDebug("mapPosAndScale: " + mapPosAndScale.ToString());
            }
        }

        /// <summary>
        /// Creates the panel quad and the UI panel camera once. It needs VRPlayer.instance and
        /// guiTexture; otherwise it logs an error and returns false, and Update retries next frame.
        /// </summary>
        private bool ensureUIPanel()
        {
            if (_uiPanel != null) return true;
            if (VRPlayer.instance == null || guiTexture == null)
            {
                LogUtils.LogError("VR Player or guiTexture not instantiated!");
                return false;
            }

            createUiPanelCamera();

            _uiPanel = GameObject.CreatePrimitive(PrimitiveType.Quad);

            _uiPanel.name = UI_PANEL_NAME;
            _uiPanel.layer = UI_PANEL_LAYER;
            Material assetMaterial = VRAssetManager.GetAsset<Material>("vr_panel_unlit");
            _uiPanel.GetComponent<Renderer>().material = assetMaterial;
            _uiPanel.transform.SetParent(VRPlayer.instance.transform, false);

            float aspectRatio = Screen.width / (float)Screen.height;

            _uiPanel.transform.position = VRPlayer.instance.transform.position;
            _uiPanel.transform.localPosition = UI_PANEL_OFFSET;
            // The quad is UI_PANEL_SCALER high and that value times the aspect wide, so the GUI
            // texture is not stretched.
            _uiPanel.transform.localScale = new Vector3(UI_PANEL_SCALER * aspectRatio, UI_PANEL_SCALER, 1f);
            _uiPanel.GetComponent<Renderer>().material.mainTexture = guiTexture;

            LogUtils.LogInfo("7D Version: " + Constants.cVersionInformation.LongString);
            LogUtils.LogInfo("Screen resolution: " + Screen.width.ToString() + "x" + Screen.height.ToString());
            LogUtils.LogInfo("Headset resolution: " + XRSettings.eyeTextureWidth.ToString() + "x" + XRSettings.eyeTextureHeight.ToString());

            return _uiPanel != null;
        }

        /// <summary>
        /// Subscribes each hand's laser once. A field stays null, and the lookup is retried next
        /// frame, until VRPlayer exposes a pointer.
        /// </summary>
        void maybeInitializePointers()
        {
            if (VRPlayer.instance == null) return;

            if (_leftPointer == null)
            {
                _leftPointer = VRPlayer.leftPointer.steamLaserPointer;
                if (_leftPointer != null)
                {
                    _leftPointer.PointerClick += OnPointerClick;
                    _leftPointer.PointerTracking += OnPointerTracking;
                }
            }

            if (_rightPointer == null)
            {
                _rightPointer = VRPlayer.rightPointer.steamLaserPointer;
                if (_rightPointer != null)
                {
                    _rightPointer.PointerClick += OnPointerClick;
                    _rightPointer.PointerTracking += OnPointerTracking;
                }
            }
        }

        /// <summary>
        /// The camera copies the VR camera's settings and is parented to it, so it follows the
        /// head. It clears only depth and culls just the panel layer, so it draws the panel over
        /// the lower-depth cameras.
        /// </summary>
        void createUiPanelCamera()
        {
            var go = new GameObject(CameraUtils.VR_UI_CAMERA);
            go.name = UI_PANEL_CAMERA_NAME;

            _uiPanelCamera = go.AddComponent<Camera>();
            _uiPanelCamera.CopyFrom(CameraUtils.getCamera(CameraUtils.VR_CAMERA));
            _uiPanelCamera.depth = _uiPanelCameraDepth;
            _uiPanelCamera.clearFlags = CameraClearFlags.Depth;
            _uiPanelCamera.cullingMask = UI_PANEL_LAYER_MASK;
            _uiPanelCamera.transform.parent = CameraUtils.getCamera(CameraUtils.VR_CAMERA).gameObject.transform;

            NGUITools.AddMissingComponent<CamRenderFunctionality>(go);
        }

        /// <summary>
        /// Turns off all three UI cameras, which must all exist. toggleUiCameras decides which way
        /// to go from the panel camera's state alone.
        /// </summary>
        public static void disableUiCameras()
        {
            _uiRootCamera.enabled = false;
            _guiCamera.enabled = false;
            _uiPanelCamera.enabled = false;
            LogUtils.LogInfo("UI Cameras disabled");
        }

        /// <summary>
        /// The root camera stays off: updateUiPanel keeps it off while the GUI camera draws.
        /// </summary>
        public static void enableUiCameras()
        {
            _guiCamera.enabled = true;
            _uiPanelCamera.enabled = true;
            _uiPanelCamera.cullingMask = NGUI_LAYER_MASK;
            LogUtils.LogInfo("UI Cameras enabled");
        }

        public static void toggleUiCameras()
        {
            if (_uiPanelCamera.enabled)
            {
                disableUiCameras();
            }
            else
            {
                enableUiCameras();
            }
        }

        /// <summary>
        /// These flags record which layout was last set up, so the camera and visibility switches
        /// in updateOtherUIs run once per change instead of every frame.
        /// </summary>
        static bool superShardsInitializedLastFrame = false;
        static bool classicUIInitializedLastFrame = false;

        /// <summary>
        /// Before the game is fully loaded, it renders the classic panel through the GUI camera and
        /// clears both flags, so entering a world sets the layout up again. Once loaded, it
        /// switches cameras and destroys the other layout's objects when the super-shard setting
        /// changes.
        /// </summary>
        void updateOtherUIs()
        {
            if (MiscUtils.isGameFullyLoaded())
            {
                if (_7DVRConfig.UseSuperShards())
                {
                    if (SuperShard.EnsureSuperShards())
                    {
                        // Re-runs the super-shard setup whenever something has made _uiPanel
                        // active again, not only on the first frame after switching.
                        if (!superShardsInitializedLastFrame || _uiPanel.activeInHierarchy)
                        {
                            // In super-shard mode the panel camera culls the NGUI layer directly,
                            // and the GUI camera, root camera and classic panel all stay off.
                            _uiPanelCamera.cullingMask = NGUI_LAYER_MASK;
                            _uiPanel.SetActive(false);
                            _uiRootCamera.enabled = false;
                            _uiPanelCamera.enabled = true;
                            _guiCamera.enabled = false;
                            DestroyAllShards();

                            classicUIInitializedLastFrame = false;
                            superShardsInitializedLastFrame = true;
                        }
                    }
                }

                if (!_7DVRConfig.UseSuperShards())
                {
                    // Classic shards are ensured every frame, but the camera setup runs only on
                    // the first classic frame after a switch.
                    EnsureClassicShards();
                    if (!classicUIInitializedLastFrame)
                    {
                        _uiPanelCamera.cullingMask = UI_PANEL_LAYER_MASK;
                        _uiPanel.SetActive(true);
                        _uiRootCamera.enabled = false;
                        _uiPanelCamera.enabled = true;
                        _guiCamera.enabled = true;
                        SuperShard.DestroyAllSuperShards();

                        classicUIInitializedLastFrame = true;
                        superShardsInitializedLastFrame = false;
                    }
                }
            }
            else
            {
                _uiPanelCamera.cullingMask = UI_PANEL_LAYER_MASK;
                _uiRootCamera.enabled = false;
                _uiPanelCamera.enabled = true;
                _guiCamera.enabled = true;

                classicUIInitializedLastFrame = false;
                superShardsInitializedLastFrame = false;
            }
        }

        /// <summary>
        /// Builds the six classic shards and the left-arm panel from the preset matching the UI
        /// mode, reusing any that still exist. It marks them ready so later calls return at once,
        /// until one is destroyed.
        /// </summary>
        public static void EnsureClassicShards()
        {
            // Unity reports destroyed objects as null, so any shard destroyed from outside forces
            // a full rebuild.
            foreach (var go in allShardGOs)
            {
                if (go == null)
                {
                    _allShardsReady = false;
                }
            }
            if (!_allShardsReady)
            {
                // Mirroring twice undoes it, so kept shards of a left-handed layout are put back
                // first; the whole set is mirrored together below.
                if (VRPlayer.preferredHand == VRPlayer.LEFT_HAND)
                    MirrorAllShards();
                allShardGOs.Clear();

                Vector3 statsShardPosition = new();
                Vector3 statsShardRotation = new();
                Vector3 mpShardPosition = new();
                Vector3 mpShardRotation = new();
                Vector3 toolbeltShardPosition = new();
                Vector3 toolbeltShardRotation = new();
                Vector3 questShardPosition = new();
                Vector3 questShardRotation = new();
                Vector3 lootShardPosition = new();
                Vector3 lootShardRotation = new();
                Vector4 statsShardScreenRect = new();
                Vector4 mpShardScreenRect = new();
                Vector4 toolbeltShardScreenRect = new();
                Vector4 questShardScreenRect = new();
                Vector4 lootShardScreenRect = new();
                Vector4 mainShardScreenRect = new();

                // A preset is chosen by its explicit Mixed mode name, or by plain Mixed together
                // with the recognised overhaul. Every other mode, including Float, Wrist, Both and
                // None, falls through to the vanilla values.
                if (_7DVRConfig.UIMode() == "Mixed (District Zero)" || (_7DVRConfig.UIMode() == "Mixed" && _7DVRConfig.GetRecognizedOverhaul() == "DistrictZero"))
                {
                    LogUtils.LogDebug("Using DZ shards");
                    statsShardPosition = _statsShardDefaultPosition_DistrictZero;
                    statsShardRotation = _statsShardDefaultRotation_DistrictZero;
                    mpShardPosition = _mpShardDefaultPosition_DistrictZero;
                    mpShardRotation = _mpShardDefaultRotation_DistrictZero;
                    toolbeltShardPosition = _toolbeltShardDefaultPosition_DistrictZero;
                    toolbeltShardRotation = _toolbeltShardDefaultRotation_DistrictZero;
                    questShardPosition = _questShardDefaultPosition_DistrictZero;
                    questShardRotation = _questShardDefaultRotation_DistrictZero;
                    lootShardPosition = _lootShardDefaultPosition_DistrictZero;
                    lootShardRotation = _lootShardDefaultRotation_DistrictZero;
                    statsShardScreenRect = _statsShardDefaultScreenRect_DistrictZero;
                    mpShardScreenRect = _mpShardDefaultScreenRect_DistrictZero;
                    toolbeltShardScreenRect = _toolbeltShardDefaultScreenRect_DistrictZero;
                    questShardScreenRect = _questShardDefaultScreenRect_DistrictZero;
                    lootShardScreenRect = _lootShardDefaultScreenRect_DistrictZero;
                    mainShardScreenRect = _mainShardDefaultScreenRect_DistrictZero;

                }
                else if (_7DVRConfig.UIMode() == "Mixed (Darkness Falls)" || (_7DVRConfig.UIMode() == "Mixed" && _7DVRConfig.GetRecognizedOverhaul() == "DarknessFalls"))
                {
                    LogUtils.LogDebug("Using DF shards");
                    statsShardPosition = _statsShardDefaultPosition_DarknessFalls;
                    statsShardRotation = _statsShardDefaultRotation_DarknessFalls;
                    mpShardPosition = _mpShardDefaultPosition_DarknessFalls;
                    mpShardRotation = _mpShardDefaultRotation_DarknessFalls;
                    toolbeltShardPosition = _toolbeltShardDefaultPosition_DarknessFalls;
                    toolbeltShardRotation = _toolbeltShardDefaultRotation_DarknessFalls;
                    questShardPosition = _questShardDefaultPosition_DarknessFalls;
                    questShardRotation = _questShardDefaultRotation_DarknessFalls;
                    lootShardPosition = _lootShardDefaultPosition_DarknessFalls;
                    lootShardRotation = _lootShardDefaultRotation_DarknessFalls;
                    statsShardScreenRect = _statsShardDefaultScreenRect_DarknessFalls;
                    mpShardScreenRect = _mpShardDefaultScreenRect_DarknessFalls;
                    toolbeltShardScreenRect = _toolbeltShardDefaultScreenRect_DarknessFalls;
                    questShardScreenRect = _questShardDefaultScreenRect_DarknessFalls;
                    lootShardScreenRect = _lootShardDefaultScreenRect_DarknessFalls;
                    mainShardScreenRect = _mainShardDefaultScreenRect_DarknessFalls;

                }
                else if (_7DVRConfig.UIMode() == "Mixed (War3zuk)" || (_7DVRConfig.UIMode() == "Mixed" && _7DVRConfig.GetRecognizedOverhaul() == "War3zuk"))
                {
                    LogUtils.LogDebug("Using War3zuk shards");
                    statsShardPosition = _statsShardDefaultPosition_War3zuk;
                    statsShardRotation = _statsShardDefaultRotation_War3zuk;
                    mpShardPosition = _mpShardDefaultPosition_War3zuk;
                    mpShardRotation = _mpShardDefaultRotation_War3zuk;
                    toolbeltShardPosition = _toolbeltShardDefaultPosition_War3zuk;
                    toolbeltShardRotation = _toolbeltShardDefaultRotation_War3zuk;
                    questShardPosition = _questShardDefaultPosition_War3zuk;
                    questShardRotation = _questShardDefaultRotation_War3zuk;
                    lootShardPosition = _lootShardDefaultPosition_War3zuk;
                    lootShardRotation = _lootShardDefaultRotation_War3zuk;
                    statsShardScreenRect = _statsShardDefaultScreenRect_War3zuk;
                    mpShardScreenRect = _mpShardDefaultScreenRect_War3zuk;
                    toolbeltShardScreenRect = _toolbeltShardDefaultScreenRect_War3zuk_Normal;
                    questShardScreenRect = _questShardDefaultScreenRect_War3zuk;
                    lootShardScreenRect = _lootShardDefaultScreenRect_War3zuk;
                    mainShardScreenRect = _mainShardDefaultScreenRect_War3zuk;
                }
                else if (_7DVRConfig.UIMode() == "Mixed (Asia Mod)" || (_7DVRConfig.UIMode() == "Mixed" && _7DVRConfig.GetRecognizedOverhaul() == "AsiaMod"))
                {
                    LogUtils.LogDebug("Using Aisa shards");
                    statsShardPosition = _statsShardDefaultPosition_AsiaMod;
                    statsShardRotation = _statsShardDefaultRotation_AsiaMod;
                    mpShardPosition = _mpShardDefaultPosition_AsiaMod;
                    mpShardRotation = _mpShardDefaultRotation_AsiaMod;
                    toolbeltShardPosition = _toolbeltShardDefaultPosition_AsiaMod;
                    toolbeltShardRotation = _toolbeltShardDefaultRotation_AsiaMod;
                    questShardPosition = _questShardDefaultPosition_AsiaMod;
                    questShardRotation = _questShardDefaultRotation_AsiaMod;
                    lootShardPosition = _lootShardDefaultPosition_AsiaMod;
                    lootShardRotation = _lootShardDefaultRotation_AsiaMod;
                    statsShardScreenRect = _statsShardDefaultScreenRect_AsiaMod;
                    mpShardScreenRect = _mpShardDefaultScreenRect_AsiaMod;
                    toolbeltShardScreenRect = _toolbeltShardDefaultScreenRect_AsiaMod;
                    questShardScreenRect = _questShardDefaultScreenRect_AsiaMod;
                    lootShardScreenRect = _lootShardDefaultScreenRect_AsiaMod;
                    mainShardScreenRect = _mainShardDefaultScreenRect_AsiaMod;

                }
                else if (_7DVRConfig.UIMode() == "Mixed (Afterlife)" || (_7DVRConfig.UIMode() == "Mixed" && _7DVRConfig.GetRecognizedOverhaul() == "Afterlife"))
                {
                    LogUtils.LogDebug("Using Afterlife shards");

                    statsShardPosition = _statsShardDefaultPosition_Afterlife;
                    statsShardRotation = _statsShardDefaultRotation_Afterlife;
                    mpShardPosition = _mpShardDefaultPosition_Afterlife;
                    mpShardRotation = _mpShardDefaultRotation_Afterlife;
                    toolbeltShardPosition = _toolbeltShardDefaultPosition_Afterlife;
                    toolbeltShardRotation = _toolbeltShardDefaultRotation_Afterlife;
                    questShardPosition = _questShardDefaultPosition_Afterlife;
                    questShardRotation = _questShardDefaultRotation_Afterlife;
                    lootShardPosition = _lootShardDefaultPosition_Afterlife;
                    lootShardRotation = _lootShardDefaultRotation_Afterlife;
                    statsShardScreenRect = _statsShardDefaultScreenRect_Afterlife;
                    mpShardScreenRect = _mpShardDefaultScreenRect_Afterlife;
                    toolbeltShardScreenRect = _toolbeltShardDefaultScreenRect_Afterlife;
                    questShardScreenRect = _questShardDefaultScreenRect_Afterlife;
                    lootShardScreenRect = _lootShardDefaultScreenRect_Afterlife;
                    mainShardScreenRect = _mainShardDefaultScreenRect_Afterlife;

                }
                else
                {
                    LogUtils.LogDebug("Using Vanilla shards");
                    statsShardPosition = _statsShardDefaultPosition;
                    statsShardRotation = _statsShardDefaultRotation;
                    mpShardPosition = _mpShardDefaultPosition;
                    mpShardRotation = _mpShardDefaultRotation;
                    toolbeltShardPosition = _toolbeltShardDefaultPosition;
                    toolbeltShardRotation = _toolbeltShardDefaultRotation;
                    questShardPosition = _questShardDefaultPosition;
                    questShardRotation = _questShardDefaultRotation;
                    lootShardPosition = _lootShardDefaultPosition;
                    lootShardRotation = _lootShardDefaultRotation;
                    statsShardScreenRect = _statsShardDefaultScreenRect;
                    mpShardScreenRect = _mpShardDefaultScreenRect;
                    toolbeltShardScreenRect = _toolbeltShardDefaultScreenRect;
                    questShardScreenRect = _questShardDefaultScreenRect;
                    lootShardScreenRect = _lootShardDefaultScreenRect;
                    mainShardScreenRect = _mainShardDefaultScreenRect;
                }

                // The arm panel is a full copy of the floating panel, scaled by
                // VR_UI_TESTING_SCALE and left hidden until ToggleUIs shows it.
                if (leftArmUIPanel == null)
                {
                    if (_uiPanel != null)
                    {
                        leftArmUIPanel = Instantiate(_uiPanel);
                        leftArmUIPanel.name = LEFTARMUIPANEL_NAME;
                        leftArmUIPanel.transform.parent = VRPlayer._leftHand.transform;
                        leftArmUIPanel.transform.localPosition = _leftArmUIDefaultPosition;
                        leftArmUIPanel.transform.localEulerAngles = _leftArmUIDefaultRotation;
                        leftArmUIPanel.transform.localScale *= VRPlayer.VR_UI_TESTING_SCALE;
                        leftArmUIPanel.SetActive(false);
                    }


                }
                // Each shard is created only if missing. A shard that survives keeps its current
                // pose and rect, so a new preset reaches only the shards that are rebuilt.
                if (statsShardGO == null)
                {
                    statsShardGO = new GameObject("statsShard");
                    statsShard = statsShardGO.AddComponent<VRGUIShard>();
                    statsShard.Init(_uiPanel, statsShardScreenRect);
                    statsShard.transform.parent = VRPlayer._leftHand.transform;
                    statsShard.transform.localPosition = statsShardPosition;
                    statsShard.transform.localEulerAngles = statsShardRotation;
                    statsShard.transform.localScale *= VRPlayer.VR_UI_TESTING_SCALE;
                    statsShard.SetClickable(true);
                    statsShardGO.SetActive(false);
                }
                // Existing and new shards are added alike, so the list is rebuilt in the same
                // order every time.
                allShardGOs.Add(statsShardGO);

                if (mpShardGO == null)
                {
                    mpShardGO = new GameObject("mpShard");
                    mpShard = mpShardGO.AddComponent<VRGUIShard>();
                    mpShard.Init(_uiPanel, mpShardScreenRect);
                    mpShard.transform.parent = VRPlayer._leftHand.transform;
                    mpShard.transform.localPosition = mpShardPosition;
                    mpShard.transform.localEulerAngles = mpShardRotation;
                    mpShard.transform.localScale *= VRPlayer.VR_UI_TESTING_SCALE;
                    mpShard.SetClickable(true);
                    mpShardGO.SetActive(false);
                }
                allShardGOs.Add(mpShardGO);

                if (toolbeltShardGO == null)
                {
                    toolbeltShardGO = new GameObject("toolbeltShard");
                    toolbeltShard = toolbeltShardGO.AddComponent<VRGUIShard>();
                    toolbeltShard.Init(_uiPanel, toolbeltShardScreenRect);
                    toolbeltShard.transform.parent = VRPlayer._leftHand.transform;
                    toolbeltShard.transform.localPosition = toolbeltShardPosition;
                    toolbeltShard.transform.localEulerAngles = toolbeltShardRotation;
                    toolbeltShard.transform.localScale *= VRPlayer.VR_UI_TESTING_SCALE;
                    // The toolbelt, quest and loot shards are display-only. Stats, mp and main are
                    // clickable, which lets laser hits on them move the cursor.
                    toolbeltShard.SetClickable(false);
                    toolbeltShardGO.SetActive(false);
                }
                allShardGOs.Add(toolbeltShardGO);

                if (questShardGO == null)
                {
                    questShardGO = new GameObject("questShard");
                    questShard = questShardGO.AddComponent<VRGUIShard>();
                    questShard.Init(_uiPanel, questShardScreenRect);
                    questShard.transform.parent = VRPlayer._rightHand.transform;
                    questShard.transform.localPosition = questShardPosition;
                    questShard.transform.localEulerAngles = questShardRotation;
                    questShard.transform.localScale *= VRPlayer.VR_UI_TESTING_SCALE;
                    questShard.SetClickable(false);
                    questShardGO.SetActive(false);
                }
                allShardGOs.Add(questShardGO);

                if (lootShardGO == null)
                {
                    lootShardGO = new GameObject("lootShard");
                    lootShard = lootShardGO.AddComponent<VRGUIShard>();
                    lootShard.Init(_uiPanel, lootShardScreenRect);
                    lootShard.transform.parent = VRPlayer._rightHand.transform;
                    lootShard.transform.localPosition = lootShardPosition;
                    lootShard.transform.localEulerAngles = lootShardRotation;
                    lootShard.transform.localScale *= VRPlayer.VR_UI_TESTING_SCALE;
                    lootShard.SetClickable(false);
                    lootShardGO.SetActive(false);
                }
                allShardGOs.Add(lootShardGO);

                // The main shard is a floating panel parented to the player at UI_PANEL_OFFSET,
                // not to a hand, so MirrorShard only flips its x offset and rotation.
                if (mainShardGO == null)
                {
                    mainShardGO = new GameObject("mainShard");
                    mainShard = mainShardGO.AddComponent<VRGUIShard>();
                    mainShard.Init(_uiPanel, mainShardScreenRect);
                    mainShard.transform.parent = VRPlayer.instance.transform;
                    mainShard.transform.localEulerAngles = Vector3.zero;
                    mainShard.transform.localPosition = VRGUI.UI_PANEL_OFFSET;
                    mainShard.SetClickable(true);
                    mainShardGO.SetActive(false);
                }
                allShardGOs.Add(mainShardGO);

                // Shards are built for a right-handed layout and mirrored once for left-handed
                // players.
                if (VRPlayer.preferredHand == VRPlayer.LEFT_HAND)
                {
                    MirrorAllShards();

                }
                _allShardsReady = true;
            }
        }
        /// <summary>
        /// Destroys the shards and the arm panel but leaves the static fields pointing at them.
        /// Unity's null check then reports them as null, so EnsureClassicShards builds fresh ones.
        /// </summary>
        public static void DestroyAllShards()
        {
            foreach (var go in allShardGOs)
            {
                if (go != null)
                {
                    DestroyImmediate(go);
                }
            }
            allShardGOs.Clear();
            DestroyImmediate(leftArmUIPanel);
            _allShardsReady = false;
        }

        /// <summary>
        /// Mirrors every listed shard and the arm panel. Mirroring the same set twice returns it to
        /// its original layout.
        /// </summary>
        public static void MirrorAllShards()
        {
            foreach (var shardGO in allShardGOs)
            {
                MirrorShard(shardGO);
            }
            if (leftArmUIPanel != null)
            {
                MirrorShard(leftArmUIPanel);
            }
        }

        /// <summary>
        /// Moves a hand-attached object to the other hand, keeping its local values. It then
        /// reflects the local rotation across the plane whose normal is x and negates local x. The
        /// stats shard's (-0.2528, -0.1043, 0.0167) becomes (0.2528, -0.1043, 0.0167) on the right
        /// hand.
        /// </summary>
        public static void MirrorShard(GameObject shardGO)
        {
            if (shardGO != null)
            {
                if (shardGO.transform.parent == VRPlayer._leftHand.transform)
                {
                    shardGO.transform.SetParent(VRPlayer._rightHand.transform, false);
                }
                else if (shardGO.transform.parent == VRPlayer._rightHand.transform)
                {
                    shardGO.transform.SetParent(VRPlayer._leftHand.transform, false);
                }

                shardGO.transform.localRotation = MiscUtils.mirrorQuaternion(shardGO.transform.localRotation, Vector3.right);
                shardGO.transform.localPosition = new Vector3(shardGO.transform.localPosition.x * -1, shardGO.transform.localPosition.y, shardGO.transform.localPosition.z);
            }
        }

        /// <summary>
        /// In classic mode after load, everything is hidden each frame and then only the parts the
        /// UI mode asks for are shown. An unrecognised mode leaves all of them hidden. Super-shard
        /// mode leaves visibility alone.
        /// </summary>
        public void ToggleUIs()
        {
            if (MiscUtils.isGameFullyLoaded())
            {
                if (_7DVRConfig.UseSuperShards()) { }
                else
                {
                    _uiPanel.SetActive(false);
                    leftArmUIPanel.SetActive(false);

                    statsShardGO.SetActive(false);
                    mpShardGO.SetActive(false);
                    toolbeltShardGO.SetActive(false);
                    questShardGO.SetActive(false);
                    lootShardGO.SetActive(false);
                    mainShardGO.SetActive(false);

                    switch (_7DVRConfig.UIMode())
                    {
                        case "Float":
                            _uiPanel.SetActive(true);
                            break;

                        case "Wrist":
                            leftArmUIPanel.SetActive(true);
                            break;

                        case "Both":
                            _uiPanel.SetActive(true);
                            leftArmUIPanel.SetActive(true);
                            break;

                        case "None":
                            if (Cursor.visible) _uiPanel.SetActive(true);
                            break;

                        // In every Mixed variant, stats, toolbelt and loot always show. While a
                        // cursor is visible, the full panel replaces main, mp and quest.
                        case "Mixed":
                        case "Mixed (District Zero)":
                        case "Mixed (Darkness Falls)":
                        case "Mixed (War3zuk)":
                        case "Mixed (Asia Mod)":
                        case "Mixed (Afterlife)":
                            statsShardGO.SetActive(true);
                            toolbeltShardGO.SetActive(true);
                            lootShardGO.SetActive(true);
                            if (Cursor.visible)
                            {
                                _uiPanel.SetActive(true);
                            }
                            else
                            {
                                mainShardGO.SetActive(true);
                                mpShardGO.SetActive(true);
                                questShardGO.SetActive(true);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A click on any UI panel or clickable shard goes through the input module. SimulateClick
        /// acts only before the game is fully loaded.
        /// </summary>
        public void OnPointerClick(object sender, PointerEventArgs e)
        {
            if (isUiPanel(e.target))
            {
                _inputModule.SimulateClick();
            }
        }

        /// <summary>
        /// Converts the laser hit into the target's local space and sets the simulated mouse
        /// position from it. A clickable super shard is checked second, so if a name matches both,
        /// the super-shard mapping wins.
        /// </summary>
        public void OnPointerTracking(object sender, PointerEventArgs e)
        {
            if (isUiPanel(e.target))
            {
                SoftwareCursor.simulatedMousePosition = convertLocalUiPanelCoordinatesToCursorCoordinates(e.target.InverseTransformPoint(e.position), e.target.gameObject);
            }
            if (isClickableSuperShard(e.target))
            {
                SoftwareCursor.simulatedMousePosition = convertLocalSuperShardCoordinatesToCursorCoordinates(e.target.InverseTransformPoint(e.position), e.target.gameObject);
            }
        }

        /// <summary>
        /// A Unity quad spans -0.5 to 0.5 locally, so adding 0.5 gives 0..1 across the hit object.
        /// For a clickable shard, this is remapped into the parent shard's left-right and
        /// bottom-top range. With left 0.2, right 0.6, bottom 0, top 0.5 and a hit at the centre,
        /// uv becomes (0.4, 0.25), which is (768, 270) on 1920x1080.
        /// </summary>
        Vector2 convertLocalUiPanelCoordinatesToCursorCoordinates(Vector3 localCoordinates, GameObject target)
        {
            float uvX = localCoordinates.x + 0.5f;
            float uvY = localCoordinates.y + 0.5f;

            if (target.name.Contains(VRGUISHARD_CLICKABLE_NAME))
            {
                var vrguiShard = target.transform.parent.gameObject.GetComponent<VRGUIShard>();
                if (vrguiShard != null)
                {
                    float width = vrguiShard.right - vrguiShard.left;
                    float height = vrguiShard.top - vrguiShard.bottom;
                    uvX *= width;
                    uvY *= height;
                    uvX += vrguiShard.left;
                    uvY += vrguiShard.bottom;
                }
            }

            return new Vector2(Screen.width * uvX, Screen.height * uvY);
        }

        /// <summary>
        /// The main super shard covers the whole screen. Any other super shard maps into its window
        /// bounds, which are already in pixels. With min (100, 200), size (400, 300) and a centre
        /// hit, the result is (300, 350). If there is no SuperShard component, the result stays (0,
        /// 0).
        /// </summary>
        Vector2 convertLocalSuperShardCoordinatesToCursorCoordinates(Vector3 localCoordinates, GameObject target)
        {
            float uvX = localCoordinates.x + 0.5f;
            float uvY = localCoordinates.y + 0.5f;

            Vector2 cursorCoordinates = Vector2.zero;

            if (target.name.Contains(MAINSUPERSHARD_NAME))
            {
                cursorCoordinates = new Vector2(Screen.width * uvX, Screen.height * uvY);
            }
            else
            {
                var shardGO = target.transform.parent?.gameObject;
                SuperShard superShard = shardGO.GetComponent<SuperShard>();
                if (superShard != null)
                {
                    cursorCoordinates = new Vector2((superShard.windowScreenCoordinateBounds.size.x * uvX) + superShard.windowScreenCoordinateBounds.min.x, (superShard.windowScreenCoordinateBounds.size.y * uvY) + superShard.windowScreenCoordinateBounds.min.y);
                }
            }

            return cursorCoordinates;
        }

        /// <summary>
        /// Matches the floating, main-menu and left-arm panels by exact name, and clickable classic
        /// shards by the marker inside their name.
        /// </summary>
        bool isUiPanel(Transform t)
        {
            return t != null && t.gameObject != null &&
                    (
                        (t.gameObject.name == UI_PANEL_NAME ||
                            t.gameObject.name == MAIN_MENU_UI_PANEL_NAME ||
                            t.gameObject.name == LEFTARMUIPANEL_NAME) ||
                        t.gameObject.name.Contains(VRGUISHARD_CLICKABLE_NAME)
                    );
        }

        bool isClickableSuperShard(Transform t)
        {
            return t != null && t.gameObject != null &&
                    t.gameObject.name.Contains(SUPERSHARD_CLICKABLE_NAME);
        }

        /// <summary>
        /// The RenderTexture is made before the overlay is requested. If OpenVR refuses the
        /// overlay, the whole component is disabled, which stops Update.
        /// </summary>
        private void createOverlay()
        {
            var overlay = OpenVR.Overlay;
            if (overlay != null)
            {
                _overlayTexture = new RenderTexture(new RenderTextureDescriptor(Screen.width, Screen.height));

                var error = overlay.CreateOverlay(OVERLAY_KEY, OVERLAY_NAME, ref _overlay);

                if (error != EVROverlayError.None)
                {
                    LogUtils.LogError("Problem creating VR GUI Overlay. GUI is disabled.");
                    enabled = false;
                    return;
                }
            }
            else
            {
                LogUtils.LogError("OpenVR.Overlay is null.");
            }
        }

        private void destroyOverlay()
        {
            if (_overlay != 0)
            {
                var overlay = OpenVR.Overlay;
                if (overlay != null)
                {
                    overlay.DestroyOverlay(_overlay);
                }

                _overlay = 0;
            }
        }

        /// <summary>
        /// Once UIRoot is found, it makes a Canvas child under it and moves the software cursor
        /// onto it, then returns true on later calls. If UIRoot is destroyed, Unity's null check
        /// makes it search again and build another canvas.
        /// </summary>
        private bool ensureGuiCanvas()
        {
            if (_uiRoot == null)
            {
                _uiRoot = GameObject.Find("UIRoot");
                if (_uiRoot != null)
                {
                    _unusedCanvasObject = new GameObject("Unused Canvas");
                    _guiCanvas = _unusedCanvasObject.AddComponent<Canvas>();
                    _unusedCanvasObject.transform.SetParent(_uiRoot.transform);

                    onGuiCanvasFound();
                    return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This needs _guiCamera from OnEnable, because the world-space canvas uses it as its event
        /// and render camera.
        /// </summary>
        private void onGuiCanvasFound()
        {
            SoftwareCursor.instance.GetComponent<RectTransform>().SetParent(_guiCanvas.transform, false);
            SoftwareCursor.instance.GetComponent<SoftwareCursor>().parent = _guiCanvas.GetComponent<RectTransform>();
            _guiCanvas.worldCamera = _guiCamera;
            _guiCanvas.renderMode = RenderMode.WorldSpace;
        }

        /// <summary>
        /// Runs from OnEnable before UIRoot may exist. It only logs in that case, because
        /// updateUiPanel later copies the UIRoot camera and reparents this one.
        /// </summary>
        private void createGuiCamera()
        {
            LogUtils.LogDebug("Creating GUI Camera");

            var uiRoot = GameObject.Find("UIRoot");

            if (uiRoot == null)
            {
                LogUtils.LogDebug("UIRoot doesn't exist yet.  Can't create GUI Camera until UIRoot is running.");
            }

            // The texture matches the screen and has a 32-bit depth buffer, so panel UVs map one
            // to one onto screen pixels.
            guiTexture = new RenderTexture(Screen.width, Screen.height, 32);

            var cameraObject = new GameObject(CameraUtils.VRGUI_SCREENSPACE_CAM);
            DontDestroyOnLoad(cameraObject);

            _guiCamera = cameraObject.AddComponent<Camera>();
            cameraObject.transform.position = new Vector3(0f, 0f, -5f);
            _guiCamera.targetTexture = guiTexture;

            _guiCamera.depth = 1;

            _guiCamera.useOcclusionCulling = false;
            _guiCamera.clearFlags = CameraClearFlags.SolidColor;

            // It starts off; updateOtherUIs or enableUiCameras turn it on.
            _guiCamera.enabled = false;
        }

        /// <summary>
        /// Runs only when VR debug is on. U toggles the floating panel, Slash logs the stack-panel
        /// position and both UI cameras, and left-mouse events are logged.
        /// </summary>
        private void doDebugStuff()
        {
            if (VRPlayer.debugGUICtrlShiftSPressed)
            {
                VRPlayer.debugGUICtrlShiftSPressed = false;
            }
            if (Input.GetKeyDown(KeyCode.U))
            {
                _uiPanel.SetActive(!_uiPanel.activeSelf);
            }

            if (Input.GetKeyDown(KeyCode.Slash))
            {
                GameObject stackPanels = _uiRoot.transform.Find("GUI(Player1)/NGUI Camera/XUi/StackPanels").gameObject;
                if (stackPanels != null)
                {
                    GameObject stackPanelsCenter = stackPanels.transform.Find("Center").gameObject;
                    LogUtils.LogDebug("stackPanelsCenter.position: " + stackPanelsCenter.transform.position.ToString() + "  Local Position: " + stackPanelsCenter.transform.localPosition.ToString());
                }

                CameraUtils.PrintCamera(_uiRootCamera);
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");
                LogUtils.LogDebug("Separator");

                CameraUtils.PrintCamera(_guiCamera);
            }

            if (Input.GetMouseButton(0))
            {
                LogUtils.LogDebug("Unity says mouseHold at: " + Input.mousePosition.x.ToString() + " " + Input.mousePosition.y.ToString());
            }
            if (Input.GetMouseButtonDown(0))
            {
                LogUtils.LogDebug("Unity says mouseDown at: " + Input.mousePosition.x.ToString() + " " + Input.mousePosition.y.ToString());
            }
            if (Input.GetMouseButtonUp(0))
            {
                LogUtils.LogDebug("Unity says mouseUp at:   " + Input.mousePosition.x.ToString() + " " + Input.mousePosition.y.ToString());
            }
        }

        /// <summary>
        /// Classic mode only. Moves the floating and arm panels to the Ignore Raycast layer, and
        /// each classic shard switches its own layer. This also changes the UI mask that
        /// maybeUpdateLaserRaycastLayer derives from _uiPanel's layer.
        /// </summary>
        public static void SetIgnoreRaycastLayerAllShards()
        {
            if (!_7DVRConfig.UseSuperShards())
            {
                _uiPanel.layer = LayerMask.NameToLayer("Ignore Raycast");
                leftArmUIPanel.layer = LayerMask.NameToLayer("Ignore Raycast");
                foreach (var go in allShardGOs)
                {
                    if (go != null)
                    {
                        VRGUIShard vrguiShard = go.GetComponent<VRGUIShard>();
                        if (vrguiShard != null)
                        {
                            vrguiShard.SetIgnoreRaycastLayer();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Classic mode only. Puts the panels back on layer 5 and lets each shard restore its own
        /// normal layer.
        /// </summary>
        public static void SetNormalLayerAllShards()
        {
            if (!_7DVRConfig.UseSuperShards())
            {
                _uiPanel.layer = UI_PANEL_LAYER;
                leftArmUIPanel.layer = UI_PANEL_LAYER;
                foreach (var go in allShardGOs)
                {
                    if (go != null)
                    {
                        VRGUIShard vrguiShard = go.GetComponent<VRGUIShard>();
                        if (vrguiShard != null)
                        {
                            vrguiShard.SetNormalLayer();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the super shards; classic shards and panels are left as they are.
        /// </summary>
        public static void CleanupDisconnect()
        {
            LogUtils.LogDebug("Cleaning up VRGui");
            SuperShard.DestroyAllSuperShards();
        }

        /// <summary>
        /// Added to the current EventSystem in Awake. Subclassing StandaloneInputModule gives it
        /// access to the protected touch-processing methods used in ClickAt.
        /// </summary>
        private class VRGUI_InputModule : StandaloneInputModule
        {
            /// <summary>
            /// Before the game is fully loaded, it reads the cursor position, asks VRPlayer to
            /// check game focus, and sends a left down and up together through MouseOperations.
            /// Once the game is loaded, it does nothing.
            /// </summary>
            public void SimulateClick()
            {
                if (!MiscUtils.isGameFullyLoaded())
                {
                    MouseOperations.GetCursorPosition();
                    VRPlayer.CheckAndSetGameFocus();
                    MouseOperations.MouseEvent(MouseOperations.MouseEventFlags.LeftDown | MouseOperations.MouseEventFlags.LeftUp);
                }
            }

            /// <summary>
            /// Builds a touch event at the given pixel position and processes it as pressed and
            /// released in the same call, giving one complete click through the EventSystem.
            /// </summary>
            public void ClickAt(float x, float y)
            {
                Input.simulateMouseWithTouches = true;
                PointerEventData pointerData = GetTouchPointerEventData(new UnityEngine.Touch() { position = new Vector2(x, y) }, out bool pressed, out bool released);
                ProcessTouchPress(pointerData, true, true);
            }
        }
    }
}
