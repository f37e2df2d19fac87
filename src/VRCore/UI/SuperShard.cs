/*
 * Moves or copies NGUI draw-call objects from the flat game UI onto transforms attached to the VR
 * hands, the headset or the player, so that chosen windows float as separate panels and the rest
 * of the UI stays on one main panel. Shard layouts come from a CSV file picked by priority under
 * the config folder. Each row creates a GameObject with a SuperShard, which Init parents and
 * places before the row's saved transform overrides it, and WriteSuperShardsToCSV saves the live
 * layout back to the custom file. UpdateSuperShards syncs each window shard's draw-call list with
 * its panels, builds the shared list of draw calls the main shard must leave alone, and refreshes
 * bounds, colliders and copies for shards that changed. MoveAllDrawCallGOsToSuperShards then
 * reparents or copies the objects, and MoveAllDrawCallGOsBackToOrigin unparents them again.
 */
using _fenneTo.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace _fenneTo.VRCore.UI
{
    /// <summary>
    /// One instance per CSV row, and all instances share the static lists below. The shard whose
    /// window name is "Main Window" becomes mainSuperShard and shows every active draw call that
    /// the window shards have not claimed.
    /// </summary>
    public class SuperShard : MonoBehaviour
    {
        /// <summary>
        /// When true, Init leaves the collider quad's renderer on, so the clickable area can be
        /// seen.
        /// </summary>
        private static readonly bool DEBUG_SUPERSHARD_VISIBLE_COLLIDER = false; 
        /// <summary>
        /// Marks a window with no usable screen rectangle. Its size is nonzero, so it never matches
        /// the zero-size check in SetWindowScreenBounds.
        /// </summary>
        public static readonly Bounds INVALID_SCREENSPACE_BOUNDS = new Bounds(new Vector3(-1000, -1000, -1000), new Vector3(-1000, -1000, -1000));
        /// <summary>
        /// The headset default reuses the VRGUI panel offset, and Init also applies it to Front
        /// shards.
        /// </summary>
        public static readonly Vector3 SUPERSHARD_HEADSET_DEFAULT_POSITION = VRGUI.UI_PANEL_OFFSET;
        public static readonly Vector3 SUPERSHARD_HEADSET_DEFAULT_ROTATION = new Vector3(0, 0, 0);
        /// <summary>
        /// Hand offsets and Euler angles are local to the hand transform the shard is parented to.
        /// </summary>
        public static readonly Vector3 SUPERSHARD_LEFTHAND_DEFAULT_POSITION = new Vector3(-0.3f, -0.0978f, -0.0494f);
        public static readonly Vector3 SUPERSHARD_LEFTHAND_DEFAULT_ROTATION = new Vector3(54.049f, 176.3847f, 242.0103f);
        public static readonly Vector3 SUPERSHARD_RIGHTHAND_DEFAULT_POSITION = new Vector3(0.2114f, -0.1512f, 0.0763f);
        public static readonly Vector3 SUPERSHARD_RIGHTHAND_DEFAULT_ROTATION = new Vector3(53.1509f, 159.3584f, 99.6547f);
        /// <summary>
        /// Window shards start at 0.15 scale and the main shard at 2, both with z at 1, which
        /// matches the Size columns that store only X and Y.
        /// </summary>
        private static readonly Vector3 SUPERSHARD_DEFAULT_SCALE = new Vector3(0.15f, 0.15f, 1f);
        private static readonly Vector3 SUPERSHARD_MAINSHARD_DEFAULT_SCALE = new Vector3(2f, 2f, 1f);
        /// <summary>
        /// Within this class, ClearAndReadSuperShardsFromCSV fills this list and
        /// DestroyAllSuperShards empties it. Rows whose Init failed stay in it with isEnabled
        /// false.
        /// </summary>
        public static List<SuperShard> superShards = new List<SuperShard>();
        public static SuperShard mainSuperShard = null;
        /// <summary>
        /// Stays -1 until a load produces shards, so the first EnsureSuperShards call always loads.
        /// </summary>
        public static int correctNumSuperShards = -1;
        /// <summary>
        /// World width and height of the UIRoot panel. Here only UpdateColliderGOSize writes them
        /// and Mirror reads them, so until a clickable shard has been sized they are 0 and Mirror's
        /// sideways correction is 0.
        /// </summary>
        public static float uiRootPanelWorldSizeX = 0f;
        public static float uiRootPanelWorldSizeY = 0f;
        /// <summary>
        /// Rebuilt on each UpdateSuperShards call. It lists draw calls owned by window shards that
        /// the main shard must not reparent.
        /// </summary>
        public static List<UIDrawCall> drawCallsToSkipForMainSuperShard = new List<UIDrawCall>();
        /// <summary>
        /// Any enabled window shard drops draw calls found here. UpdateSuperShards reads and clears
        /// this list, and nothing in this class adds to it.
        /// </summary>
        public static List<UIDrawCall> dirtyDrawCalls = new List<UIDrawCall>();

        /// <summary>
        /// Shared by WriteSuperShardsToCSV and ClearAndReadSuperShardsFromCSV, so the column names
        /// used with it must match between the two.
        /// </summary>
        private static CsvTool superShardCsvTool = new CsvTool();

        private static readonly string FRONT_STRING = "Front";

        /// <summary>
        /// Parts of the CSV file name, joined in GetSuperShardCSVFilePath as base, then the
        /// overhaul or Vanilla, then __CUSTOM or __DEFAULT, then .csv.
        /// </summary>
        private static readonly string SUPERSHARD_CONFIG_SUBFOLDER = "SuperShards";
        private static readonly string SUPERSHARD_CONFIG_FILENAME_BASE = "7DVR_3.0_SuperShards__";
        private static readonly string VANILLA_NAME = "Vanilla";
        private static readonly string CUSTOM = "__CUSTOM";
        private static readonly string DEFAULT = "__DEFAULT";
        private static readonly string CSV_EXTENSION = ".csv";

        /// <summary>
        /// Sets whether a window's draw calls also stay on the main shard. Never moves the
        /// originals to the window shard. Always puts copies on the window shard and leaves the
        /// originals on the main UI. WhenAnyMenuOpen acts like Always while the cursor is visible
        /// and like Never otherwise.
        /// </summary>
        public enum LeaveCopyOnMainUIChoice
        {
            Never,
            Always,
            WhenAnyMenuOpen
        }

        /// <summary>
        /// Local z of the shard's first draw call, so the collider quad sits in the same depth
        /// plane as the drawn UI.
        /// </summary>
        private float drawCallZLocalPosition = 0f;
        /// <summary>
        /// The window's rectangle on screen, in pixels. The main shard uses the whole screen, and a
        /// window without usable bounds gets INVALID_SCREENSPACE_BOUNDS.
        /// </summary>
        public Bounds windowScreenCoordinateBounds = new Bounds();
        private string windowName = "";
        public bool isEnabled = false;
        /// <summary>
        /// Stays null for the main shard, which is why isWindowEnabled checks mainSuperShard first.
        /// </summary>
        private UIPanel mainPanel = null;
        /// <summary>
        /// Holds the window's root panel and every panel below it, inactive ones included.
        /// UpdateSuperShards drops draw calls whose panel is not in this list.
        /// </summary>
        private List<UIPanel> panels = new List<UIPanel>();
        private bool clickable = false;
        private LeaveCopyOnMainUIChoice leaveCopyOnMainSuperShard = LeaveCopyOnMainUIChoice.Never;
        /// <summary>
        /// Mirror clears this once it succeeds, and the value is saved to the CSV, so a layout
        /// written after mirroring does not mirror again on load.
        /// </summary>
        private bool leftHandedMirrorScheduled = false;
        /// <summary>
        /// Holds "Left Hand", "Right Hand", "Headset" or Front. Mirror swaps the two hand values.
        /// </summary>
        private string parentString = "";
        private GameObject colliderGO = null;
        /// <summary>
        /// Captured after the CSV row is applied, for RestoreInitialTransform.
        /// </summary>
        private Vector3 initialLocalPosition = Vector3.zero;
        private Vector3 initialLocalEulerAngles = Vector3.zero;
        private Vector3 initialLocalScale = Vector3.one;

        /// <summary>
        /// Set when a window shard's draw-call list changes in UpdateSuperShards, and reset at the
        /// end of the same pass.
        /// </summary>
        private bool isDirty = false;

        /// <summary>
        /// Draw calls this window shard takes from the main UI, kept in sync with panels by
        /// UpdateSuperShards.
        /// </summary>
        public List<UIDrawCall> myDrawCalls = new List<UIDrawCall>();
        /// <summary>
        /// Instantiated copies used in the Always and WhenAnyMenuOpen modes. They are children of
        /// the shard and are destroyed and rebuilt when the shard turns dirty.
        /// </summary>
        public List<GameObject> myCopiedDrawCallGOs = new List<GameObject>();

        /// <summary>
        /// Scratch list, so myDrawCalls is not changed while it is being enumerated, which would
        /// throw. All shards share it, and it is cleared after each one.
        /// </summary>
        private static List<UIDrawCall> drawCallsToRemove = new List<UIDrawCall>();

        /// <summary>
        /// Names the object, registers the main shard or gathers the window's panels, then parents
        /// and positions it and builds the optional collider. A failed step makes isEnabled false
        /// but the rest still runs, and ClearAndReadSuperShardsFromCSV keeps the shard either way.
        /// </summary>
        public bool Init(string inWindowName, string inParentName, bool inClickable, LeaveCopyOnMainUIChoice inLeaveCopyOnMainSuperShard, bool inMirrorForLeftHanded)
        {
            bool isInitSuccessful = true;

            // Set the name
            gameObject.name = inWindowName + "_SuperShard" + (inClickable ? "_CLICKABLE" : "");

            // Set our initial Transform
            if (inWindowName == "Main Window")
            {
                // The literal "Main Window" marks the main shard. Its windowName stays empty and
                // it gathers no panels, so the panel checks below are skipped for it.
                mainSuperShard = this;
                gameObject.transform.localScale = SUPERSHARD_MAINSHARD_DEFAULT_SCALE;
            }
            else
            {
                windowName = inWindowName;
                // The null-conditional turns a window that GetWindow does not return into a null
                // panel rather than an exception.
                mainPanel = VRPlayer.playerXUi.GetWindow(windowName)?.Panel;
                if (mainPanel == null)
                {
                    LogUtils.LogInfo("SuperShard skipped: Unable to find main panel for window: " + windowName);
                    isInitSuccessful = false;
                }

                if (mainPanel != null)
                {
                    // The true argument includes inactive child panels, so sub-panels that are
                    // hidden at this moment are still tracked.
                    UIPanel[] childPanels = mainPanel.GetComponentsInChildren<UIPanel>(true);
                    if (childPanels != null)
                    {
                        foreach (UIPanel childPanel in childPanels)
                        {
                            if (childPanel != null)
                            {
                                panels.Add(childPanel);
                            }
                        }
                    }
                }

                if (panels.Count == 0)
                {
                    LogUtils.LogInfo("SuperShard skipped: Unable to find any panels for window: " + windowName);
                    isInitSuccessful = false;
                }

                gameObject.transform.localScale = SUPERSHARD_DEFAULT_SCALE;
            }


            // Set our initial Parent
            parentString = inParentName;
            // SetParent keeps world position by default, but local position and rotation are
            // overwritten right after, so the result depends only on the defaults.
            // ClearAndReadSuperShardsFromCSV then replaces them with the row's values.
            if (parentString == "Left Hand")
            {
                gameObject.transform.SetParent(VRPlayer._leftHand.transform);
                gameObject.transform.localPosition = SUPERSHARD_LEFTHAND_DEFAULT_POSITION;
                gameObject.transform.localEulerAngles = SUPERSHARD_LEFTHAND_DEFAULT_ROTATION;
            }
            else if (parentString == "Right Hand")
            {
                gameObject.transform.SetParent(VRPlayer._rightHand.transform);
                gameObject.transform.localPosition = SUPERSHARD_RIGHTHAND_DEFAULT_POSITION;
                gameObject.transform.localEulerAngles = SUPERSHARD_RIGHTHAND_DEFAULT_ROTATION;
            }
            else if (parentString == "Headset")
            {
                gameObject.transform.SetParent(VRPlayer._hmdTransform);
                gameObject.transform.localPosition = SUPERSHARD_HEADSET_DEFAULT_POSITION;
                gameObject.transform.localEulerAngles = SUPERSHARD_HEADSET_DEFAULT_ROTATION;
            }
            else if (parentString == FRONT_STRING)
            {
                // Front shares the headset offsets but is parented to the VRPlayer instance
                // instead of the HMD transform.
                gameObject.transform.SetParent(VRPlayer.instance.transform);
                gameObject.transform.localPosition = SUPERSHARD_HEADSET_DEFAULT_POSITION;
                gameObject.transform.localEulerAngles = SUPERSHARD_HEADSET_DEFAULT_ROTATION;
            }
            else
            {
                // An unknown parent leaves the transform's parent unchanged and disables the
                // shard.
                LogUtils.LogError("SuperShard: Unknown parent name: " + parentString);
                isInitSuccessful = false;
            }

            // Set our LeaveDrawCallOnMainUI setting
            leaveCopyOnMainSuperShard = inLeaveCopyOnMainSuperShard;
            leftHandedMirrorScheduled = inMirrorForLeftHanded;

            // If the SuperShard is clickable, set up the collider
            if (inClickable)
            {
                clickable = true;
                // Created after the object is named, so the collider takes the shard's name; a
                // window named Map gives Map_SuperShard_CLICKABLE_Collider.
                colliderGO = GameObject.CreatePrimitive(PrimitiveType.Quad);
                colliderGO.name = this.name + "_Collider";
                colliderGO.transform.parent = this.transform;
                colliderGO.transform.localPosition = Vector3.zero;
                colliderGO.transform.localEulerAngles = Vector3.zero;
                if (!DEBUG_SUPERSHARD_VISIBLE_COLLIDER)
                {
                    // The unit quad, scaled to the window in UpdateColliderGOSize, only serves as
                    // a ray target on the NGUI layer; its renderer is hidden unless the debug
                    // flag is set.
                    colliderGO.GetComponent<Renderer>().enabled = false;
                }
                colliderGO.layer = VRGUI.NGUI_LAYER;
                // The window bounds are not set yet at this point, because SetWindowScreenBounds
                // runs below. UpdateSuperShards sizes the collider again once new draw calls mark
                // the shard dirty.
                UpdateColliderGOSize();
            }

            isEnabled = isInitSuccessful;

            if (isInitSuccessful)
            {
                // Skipped when Init failed, because isWindowEnabled reads mainPanel, which is null
                // when the window was not found.
                SetWindowScreenBounds();
            }

            return isInitSuccessful;
        }

        /// <summary>
        /// Returns whether the bounds are usable. Mirror and UpdateColliderGOSize read
        /// windowScreenCoordinateBounds afterwards, so a false result leaves the sentinel for them.
        /// </summary>
        public bool SetWindowScreenBounds()
        {
            if (this != mainSuperShard)
            {
                if (isWindowEnabled() && mainPanel != null && VRPlayer.playerXUi != null)
                {
                    windowScreenCoordinateBounds = VRPlayer.playerXUi.GetXUIWindowScreenBounds(mainPanel.cachedTransform, false);
                    if (windowScreenCoordinateBounds.size == Vector3.zero)
                    {
                        windowScreenCoordinateBounds = INVALID_SCREENSPACE_BOUNDS;
                        return false;
                    }
                    return true;
                }
                else
                {
                    windowScreenCoordinateBounds = INVALID_SCREENSPACE_BOUNDS;
                    return false;
                }
            }
            else
            {
                // Setting min and then max gives a box from (0,0,0) to (Screen.width,
                // Screen.height, 0); for 1920x1080 its center is (960,540,0).
                windowScreenCoordinateBounds.min = Vector3.zero;
                windowScreenCoordinateBounds.max = new Vector3(Screen.width, Screen.height, 0f);
                return true;
            }
        }

        public bool isWindowEnabled()
        {
            // To improve performance, use what NGUI uses internally for UIPanel.visible, which is: cachedGameObject.activeInHierarchy
            // The main shard has no panel of its own: it shows the whole UI.
            return this == mainSuperShard || mainPanel.cachedGameObject.activeInHierarchy;
        }

        /// <summary>
        /// Called after the CSV values are applied, so it stores the saved layout rather than
        /// Init's defaults.
        /// </summary>
        public void StoreInitialTransform()
        {
            initialLocalPosition = transform.localPosition;
            initialLocalEulerAngles = transform.localEulerAngles;
            initialLocalScale = transform.localScale;
        }

        public void RestoreInitialTransform()
        {
            transform.localPosition = initialLocalPosition;
            transform.localEulerAngles = initialLocalEulerAngles;
            transform.localScale = initialLocalScale;
        }

        /// <summary>
        /// True for shards parented to the VRPlayer instance rather than to a hand or the headset.
        /// </summary>
        public bool IsFrontAttached()
        {
            return parentString == FRONT_STRING;
        }

        /// <summary>
        /// DestroyImmediate takes the shard's children with it, so draw-call objects are moved out
        /// first. Copies in myCopiedDrawCallGOs are children and are destroyed with their shard.
        /// </summary>
        public static void DestroyAllSuperShards()
        {
            if (superShards.Count > 0)
            {
                MoveAllDrawCallGOsBackToOrigin();
                foreach (SuperShard superShard in superShards)
                {
                    if (superShard != null)
                        UnityEngine.Object.DestroyImmediate(superShard.gameObject);
                }
                // The empty list never equals correctNumSuperShards, since this class only sets
                // that to -1 or a positive count, so the next EnsureSuperShards call reloads.
                superShards.Clear();
            }
        }

        // After we created SuperShards, and then the user switches between Left-Handed and Right-Handed mode in the settings menu,
        // we change the Left and Right hand for all mirroring setups accordingly, so that the copied UI is always displayed in the Left or Right hand depending on the recorded preference for that window.
        public void Mirror()
        {
            // Exit out if the target window is unable to provide tracking values
            if (!SetWindowScreenBounds())
                return;

            // First switch the parenting
            if (transform.parent == VRPlayer._leftHand.transform)
            {
                // worldPositionStays false keeps the local offsets, which are flipped below to
                // land on the mirror side of the other hand. A headset or Front shard keeps its
                // parent but still gets the rotation and position flip.
                transform.SetParent(VRPlayer._rightHand.transform, false);
            }
            else if (transform.parent == VRPlayer._rightHand.transform)
            {
                transform.SetParent(VRPlayer._leftHand.transform, false);
            }

            // Mirror the rotation of the UI in non-local space
            transform.localRotation = MiscUtils.mirrorQuaternion(transform.localRotation, Vector3.right);

            // Translate the UI in the opposite direction that we translated it before while rotated
            transform.localPosition = new Vector3((transform.localPosition.x * -1f), transform.localPosition.y, transform.localPosition.z);

            // Corrects for where the window sat sideways on the flat screen. For a center x of
            // 1440 on a 1920 screen the ratio is 0.75; minus 0.5 gives 0.25, and times -2 gives
            // -0.5. With a UIRoot width of 2 and an x scale of 0.15 the shift is -0.15, rotated by
            // the shard's local Euler angles before being added.
            float screenCenterXRatio = windowScreenCoordinateBounds.center.x / Screen.width;
            float screenCenterXRatioMinusHalf = screenCenterXRatio - 0.5f;
            float localXCorrection = screenCenterXRatioMinusHalf * -2f * uiRootPanelWorldSizeX * transform.localScale.x;
            Vector3 worldCorrection = new Vector3(localXCorrection, 0f, 0f);
            Vector3 localCorrection = MiscUtils.Rotate(worldCorrection, transform.localEulerAngles);
            transform.localPosition += localCorrection;

            // Retain the left/right handedness of the SuperShard as a mirrored SuperShard so that it doesn't mirror more than once.
            if (parentString == "Left Hand")
            {
                // Swapping the stored name keeps parentString matching the new parent for the next
                // CSV save. Headset and Front values stay as they are.
                parentString = "Right Hand";
            }
            else if (parentString == "Right Hand")
            {
                parentString = "Left Hand";
            }

            // Mirror update is done, so clear it
            leftHandedMirrorScheduled = false;
        }

        /// <summary>
        /// Always writes the overhaul's custom file, even when the layout was read from a default
        /// or Vanilla file, so this file ranks first on the next load.
        /// </summary>
        public static void WriteSuperShardsToCSV()
        {
            string csvFilePath = GetSuperShardCSVFilePath(true);

            // These header names are the keys ClearAndReadSuperShardsFromCSV looks up, so renaming
            // one needs the same change on both sides. Position and rotation are local to the
            // parent named in Connected To.
            superShardCsvTool.ClearAndSetHeaders(new string[] {
                    "Window Name", "Connected To", "Clickable", "Leave Copy on Main UI", "Mirror for Left-Handed", "Position X", "Position Y", "Position Z", "Rotation X", "Rotation Y", "Rotation Z", "Size X", "Size Y"
            });

            foreach (SuperShard superShard in superShards)
            {
                if (superShard != null)
                {
                    string strWindowName = "";
                    if (superShard == mainSuperShard)
                        strWindowName = "Main Window";
                    else
                        strWindowName = superShard.windowName;

                    // The read switch matches these strings, and any value it does not match reads
                    // back as Never.
                    string copyChoice = "Never";
                    switch (superShard.leaveCopyOnMainSuperShard)
                    {
                        case LeaveCopyOnMainUIChoice.Never:
                            copyChoice = "Never";
                            break;
                        case LeaveCopyOnMainUIChoice.Always:
                            copyChoice = "Always";
                            break;
                        case LeaveCopyOnMainUIChoice.WhenAnyMenuOpen:
                            copyChoice = "When Any Menu Open";
                            break;
                    }

                    superShardCsvTool.SetValue("Window Name", strWindowName);
                    superShardCsvTool.SetValue("Connected To", superShard.parentString);
                    // bool.ToString writes True or False.
                    superShardCsvTool.SetValue("Clickable", superShard.clickable.ToString());
                    superShardCsvTool.SetValue("Leave Copy on Main UI", copyChoice);
                    superShardCsvTool.SetValue("Mirror for Left-Handed", superShard.leftHandedMirrorScheduled.ToString());
                    // F6 keeps six decimals. Rotations are the transform's local Euler angles,
                    // which Unity reports in the 0 to 360 range.
                    superShardCsvTool.SetValue("Position X", superShard.gameObject.transform.localPosition.x.ToString("F6"));
                    superShardCsvTool.SetValue("Position Y", superShard.gameObject.transform.localPosition.y.ToString("F6"));
                    superShardCsvTool.SetValue("Position Z", superShard.gameObject.transform.localPosition.z.ToString("F6"));
                    superShardCsvTool.SetValue("Rotation X", superShard.gameObject.transform.localEulerAngles.x.ToString("F6"));
                    superShardCsvTool.SetValue("Rotation Y", superShard.gameObject.transform.localEulerAngles.y.ToString("F6"));
                    superShardCsvTool.SetValue("Rotation Z", superShard.gameObject.transform.localEulerAngles.z.ToString("F6"));
                    // Only X and Y scale are saved, and loading sets z to 1.
                    superShardCsvTool.SetValue("Size X", superShard.gameObject.transform.localScale.x.ToString("F6"));
                    superShardCsvTool.SetValue("Size Y", superShard.gameObject.transform.localScale.y.ToString("F6"));

                    superShardCsvTool.RecordRow();
                }
            }

            superShardCsvTool.SaveToDisk(csvFilePath);
        }

        /// <summary>
        /// Reloads only when the list size differs from the count of the last load that produced
        /// shards, so repeated calls cost little.
        /// </summary>
        public static bool EnsureSuperShards()
        {
            if (superShards.Count != correctNumSuperShards)
            {
                return ClearAndReadSuperShardsFromCSV();
            }
            return true;
        }

        /// <summary>
        /// Destroys the current shards first, so a missing or unreadable file leaves none and
        /// switches the config off SuperShards. Each row becomes a new shard, kept in the list even
        /// when its Init fails.
        /// </summary>
        public static bool ClearAndReadSuperShardsFromCSV()
        {
            DestroyAllSuperShards();
            string csvFilePath = GetSuperShardCSVFilePath(false);
            if (string.IsNullOrEmpty(csvFilePath))
            {
                LogUtils.LogWarning("Unable to find any SuperShard CSV file.  Switching to Classic UI Mode.");
                _7DVRConfig.SetUseSuperShards(false);
                return false;
            }

            if (!superShardCsvTool.LoadFromDisk(csvFilePath))
            {
                _7DVRConfig.SetUseSuperShards(false);
                return false;
            }

            while (superShardCsvTool.ReadRow())
            {
                GameObject superShardGO = new GameObject();
                var newSuperShard = superShardGO.AddComponent<SuperShard>();

                bool isClickable = false;
                superShardCsvTool.TryGetBoolValue("Clickable", out isClickable);
                var csvLeaveCopy = superShardCsvTool.GetStringValue("Leave Copy on Main UI");
                LeaveCopyOnMainUIChoice choice;
                switch (csvLeaveCopy)
                {
                    case "Always":
                        choice = LeaveCopyOnMainUIChoice.Always;
                        break;
                    case "When Any Menu Open":
                        choice = LeaveCopyOnMainUIChoice.WhenAnyMenuOpen;
                        break;
                    default:
                        choice = LeaveCopyOnMainUIChoice.Never;
                        break;
                }

                bool csvMirrorForLeftHanded = false;
                superShardCsvTool.TryGetBoolValue("Mirror for Left-Handed", out csvMirrorForLeftHanded);

                // Init runs before the saved transform is applied because it sets the parent, and
                // the saved values are local to that parent.
                newSuperShard.Init(
                    superShardCsvTool.GetStringValue("Window Name"),
                    superShardCsvTool.GetStringValue("Connected To"),
                    isClickable,
                    choice,
                    csvMirrorForLeftHanded
                );

                // Each group is applied only when all of its values parse; otherwise Init's
                // default for that part stays. The x, y and z locals are reused across the groups.
                if( superShardCsvTool.TryGetFloatValue("Position X", out float x) &&
                    superShardCsvTool.TryGetFloatValue("Position Y", out float y) &&
                    superShardCsvTool.TryGetFloatValue("Position Z", out float z) )
                {
                    superShardGO.transform.localPosition = new Vector3(x, y, z);
                }
                if (superShardCsvTool.TryGetFloatValue("Rotation X", out x) &&
                    superShardCsvTool.TryGetFloatValue("Rotation Y", out y) &&
                    superShardCsvTool.TryGetFloatValue("Rotation Z", out z))
                {
                    superShardGO.transform.localEulerAngles = new Vector3(x, y, z);
                }
                if (superShardCsvTool.TryGetFloatValue("Size X", out x) &&
                    superShardCsvTool.TryGetFloatValue("Size Y", out y))
                {
                    superShardGO.transform.localScale = new Vector3(x, y, 1f);
                }

                newSuperShard.StoreInitialTransform();

                superShards.Add(newSuperShard);
            }

            // A file with no rows keeps the previous count, for example -1 on the first load, so
            // EnsureSuperShards reads again on its next call. The method still returns true.
            if (superShards.Count > 0)
            {
                correctNumSuperShards = superShards.Count;
            }
            return true;
        }

        // Priority Order
        //       "7DVR_3.0_SuperShards__[recognized overhaul]__CUSTOM.csv",
        //       "7DVR_3.0_SuperShards__[recognized overhaul]__DEFAULT.csv",
        //       "7DVR_3.0_SuperShards__Vanilla__CUSTOM.csv",
        //       "7DVR_3.0_SuperShards__Vanilla__DEFAULT.csv",
        private static string GetSuperShardCSVFilePath(bool forWrite)
        {
            // For writing, it returns the overhaul's custom path whether or not that file exists.
            if (forWrite)
            {
                return Path.Combine(BepInEx.Paths.ConfigPath, SUPERSHARD_CONFIG_SUBFOLDER, SUPERSHARD_CONFIG_FILENAME_BASE + _7DVRConfig.GetRecognizedOverhaul() + CUSTOM + CSV_EXTENSION);
            }
            else
            {
                string csvFilePath = Path.Combine(BepInEx.Paths.ConfigPath, SUPERSHARD_CONFIG_SUBFOLDER, SUPERSHARD_CONFIG_FILENAME_BASE + _7DVRConfig.GetRecognizedOverhaul() + CUSTOM + CSV_EXTENSION);
                if (File.Exists(csvFilePath))
                    return csvFilePath;

                csvFilePath = Path.Combine(BepInEx.Paths.ConfigPath, SUPERSHARD_CONFIG_SUBFOLDER, SUPERSHARD_CONFIG_FILENAME_BASE + _7DVRConfig.GetRecognizedOverhaul() + DEFAULT + CSV_EXTENSION);
                if (File.Exists(csvFilePath))
                    return csvFilePath;

                csvFilePath = Path.Combine(BepInEx.Paths.ConfigPath, SUPERSHARD_CONFIG_SUBFOLDER, SUPERSHARD_CONFIG_FILENAME_BASE + VANILLA_NAME + CUSTOM + CSV_EXTENSION);
                if (File.Exists(csvFilePath))
                    return csvFilePath;

                csvFilePath = Path.Combine(BepInEx.Paths.ConfigPath, SUPERSHARD_CONFIG_SUBFOLDER, SUPERSHARD_CONFIG_FILENAME_BASE + VANILLA_NAME + DEFAULT + CSV_EXTENSION);
                if (File.Exists(csvFilePath))
                    return csvFilePath;

                // An empty result makes ClearAndReadSuperShardsFromCSV fall back to the classic
                // UI.
                return "";
            }
        }

        /// <summary>
        /// Deletes the file that reading would pick, but only if its name contains __CUSTOM. When a
        /// default file ranks above an existing custom file, such as the overhaul default above the
        /// Vanilla custom, nothing is deleted. An empty path also deletes nothing.
        /// </summary>
        public static void ClearCustomShardsCSV()
        {
            string path = GetSuperShardCSVFilePath(false);

            if (path.Contains(CUSTOM))
            {
                LogUtils.LogDebug("Custom Shardfile targeted for delete:");
                LogUtils.LogDebug(path);
                File.Delete(path);
            }
            else
                LogUtils.LogDebug("No Custom File to delete found");
        }

        /// <summary>
        /// Builds drawCallsToSkipForMainSuperShard, which MoveDrawCallGOsToSuperShard reads for the
        /// main shard, so calling this first keeps that list current.
        /// </summary>
        public static void UpdateSuperShards()
        {
            drawCallsToSkipForMainSuperShard.Clear();

            foreach (SuperShard superShard in superShards)
            {
                if (superShard != null && superShard.isEnabled)
                {
                    // The main shard keeps no draw-call list and is never marked dirty, so for it
                    // only the mirroring check below can take effect.
                    if (superShard != mainSuperShard)
                    {
                        foreach (UIDrawCall drawCall in superShard.myDrawCalls)
                        {
                            // A draw call is dropped when it was destroyed, is listed in
                            // dirtyDrawCalls, belongs to a panel outside this window, is flagged
                            // dirty by NGUI or is deactivated. Dropping one marks the shard dirty.
                            if (drawCall == null || dirtyDrawCalls.Contains(drawCall) || !superShard.panels.Contains(drawCall.panel) || drawCall.isDirty || !drawCall.gameObject.activeSelf)
                            {
                                superShard.isDirty = true;
                                drawCallsToRemove.Add(drawCall);
                            }
                        }

                        foreach (UIDrawCall drawCall in drawCallsToRemove)
                        {
                            superShard.myDrawCalls.Remove(drawCall);
                        }
                        drawCallsToRemove.Clear();


                        // A current draw call missing from the list is added and marks the shard
                        // dirty. One dropped above for being dirty but still on a panel comes
                        // straight back, so the pass acts as a refresh.
                        foreach (UIPanel panel in superShard.panels)
                        {
                            if (panel != null)
                            {
                                foreach (UIDrawCall drawCall in panel.drawCalls)
                                {
                                    if (!superShard.myDrawCalls.Contains(drawCall))
                                    {
                                        superShard.isDirty = true;
                                        superShard.myDrawCalls.Add(drawCall);
                                    }

                                    // Never always keeps the window's draw calls off the main
                                    // shard, and WhenAnyMenuOpen does so only while the cursor is
                                    // hidden. Always never does, so the main UI keeps the
                                    // originals while the window shard holds copies.
                                    if (superShard.leaveCopyOnMainSuperShard == LeaveCopyOnMainUIChoice.Never ||
                                        (superShard.leaveCopyOnMainSuperShard == LeaveCopyOnMainUIChoice.WhenAnyMenuOpen && !Cursor.visible)
                                    )
                                    {
                                        drawCallsToSkipForMainSuperShard.Add(drawCall);
                                    }
                                }
                            }
                        }
                    }

                    // Bounds are recomputed before the collider because the collider sizing reads
                    // them.
                    if (superShard.isDirty)
                    {
                        superShard.SetWindowScreenBounds();

                        if (superShard.clickable)
                        {
                            superShard.UpdateColliderGOSize();
                        }

                        if (superShard.leaveCopyOnMainSuperShard == LeaveCopyOnMainUIChoice.Always ||
                            superShard.leaveCopyOnMainSuperShard == LeaveCopyOnMainUIChoice.WhenAnyMenuOpen)
                        {
                            // Dropping the copies leaves myCopiedDrawCallGOs empty, so the count
                            // check in MoveDrawCallGOsToSuperShard copies the current draw calls
                            // again.
                            foreach (GameObject drawCallGO in superShard.myCopiedDrawCallGOs)
                            {
                                UnityEngine.Object.DestroyImmediate(drawCallGO);
                            }
                            superShard.myCopiedDrawCallGOs.Clear();
                        }
                    }
                    superShard.isDirty = false;
                }

                // Mirroring waits until the window is active, because Mirror needs valid screen
                // bounds to compute its sideways correction and returns early without clearing the
                // flag otherwise. isWindowEnabled dereferences mainPanel of a window shard, so it
                // is only reached after the isEnabled check.
                if (_7DVRConfig.LeftHandedMode() && superShard.isEnabled && superShard.leftHandedMirrorScheduled && superShard.isWindowEnabled())
                {
                    superShard.Mirror();
                }
            }

            // Cleared after every shard has checked it, so each entry affects each shard once.
            dirtyDrawCalls.Clear();
        }

        /// <summary>
        /// Maps the window's screen rectangle onto the UIRoot's world size in the shard's local
        /// space. Bounds of 480x270 centered at (1440, 540) on a 1920x1080 screen, with a UIRoot of
        /// 2 by 1.125, give a 0.5 by 0.28125 quad at x = (1440-960)/1920*2 = 0.5 and y = 0.
        /// </summary>
        private void UpdateColliderGOSize()
        {
            if (colliderGO != null)
            {
                UIPanel uiRootPanel = UIPanel.list.Find(x => x.name == "UIRoot");
                // NGUI's world corners [0] and [2] are bottom-left and top-right, so their
                // differences are the root's world width and height. They are also stored for
                // Mirror.
                uiRootPanelWorldSizeX = uiRootPanel.worldCorners[2].x - uiRootPanel.worldCorners[0].x;
                uiRootPanelWorldSizeY = uiRootPanel.worldCorners[2].y - uiRootPanel.worldCorners[0].y;

                updateDrawCallZLocalPosition();

                if (this == mainSuperShard)
                {
                    colliderGO.transform.localScale = new Vector3(uiRootPanelWorldSizeX, uiRootPanelWorldSizeY, 0.000001f);
                    colliderGO.transform.localPosition = new Vector3(0, 0, drawCallZLocalPosition);
                }
                else
                {
                    if (mainPanel != null && uiRootPanelWorldSizeX != 0 && uiRootPanelWorldSizeY != 0)
                    {
                        float worldSizeX = (windowScreenCoordinateBounds.size.x / Screen.width) * uiRootPanelWorldSizeX;
                        float worldSizeY = (windowScreenCoordinateBounds.size.y / Screen.height) * uiRootPanelWorldSizeY;

                        // Screen.width / 2 is integer division, so an odd width puts the center
                        // half a pixel lower.
                        Vector3 newPosition = new Vector3(((windowScreenCoordinateBounds.center.x - (Screen.width / 2)) / Screen.width) * uiRootPanelWorldSizeX, ((windowScreenCoordinateBounds.center.y - (Screen.height / 2)) / Screen.height) * uiRootPanelWorldSizeY, drawCallZLocalPosition);

                        colliderGO.transform.localScale = new Vector3(worldSizeX, worldSizeY, 0.000001f);
                        colliderGO.transform.localPosition = newPosition;
                    }
                    else
                    {
                        // Without a panel or a root size, the collider shrinks to almost nothing
                        // and offers no clickable area.
                        colliderGO.transform.localScale = new Vector3(0.000001f, 0.000001f, 0.000001f);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the z of the first draw call found: for the main shard the first in NGUI's active
        /// list, and for a window the first draw call of the first panel that has one. If none is
        /// found, the previous value stays.
        /// </summary>
        public void updateDrawCallZLocalPosition()
        {
            UIDrawCall drawCall = null;

            if (this == mainSuperShard)
            {
                if (UIDrawCall.activeList.size > 0)
                {
                    drawCall = UIDrawCall.activeList.ToArray()[0];
                    if (drawCall != null)
                    {
                        drawCallZLocalPosition = drawCall.transform.localPosition.z;
                    }
                }
            }
            else
            {
                foreach (UIPanel panel in panels)
                {
                    if (panel != null && panel.drawCalls.Count > 0)
                    {
                        drawCall = panel.drawCalls[0];
                        if (drawCall != null)
                        {
                            drawCallZLocalPosition = drawCall.transform.localPosition.z;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Window shards go first and the main shard last. The main shard moves every active draw
        /// call not in drawCallsToSkipForMainSuperShard, so originals of windows in copy mode end
        /// up on it.
        /// </summary>
        public static void MoveAllDrawCallGOsToSuperShards()
        {
            foreach (SuperShard superShard in superShards)
            {
                if (superShard != null && superShard != mainSuperShard && superShard.isEnabled)
                {
                    superShard.MoveDrawCallGOsToSuperShard();
                }
            }

            if (mainSuperShard != null && mainSuperShard.isEnabled)
            {
                mainSuperShard.MoveDrawCallGOsToSuperShard();
            }
        }

        /// <summary>
        /// Each shard's call walks the whole active list, so the first call already unparents every
        /// active draw call.
        /// </summary>
        public static void MoveAllDrawCallGOsBackToOrigin()
        {
            foreach (SuperShard superShard in superShards)
            {
                if (superShard != null)
                {
                    superShard.MoveDrawCallGOsBackToOrigin();
                }
            }
        }

        /// <summary>
        /// A window shard copies or moves its draw calls depending on the leave-copy choice and the
        /// cursor, while the main shard moves the rest.
        /// </summary>
        public void MoveDrawCallGOsToSuperShard()
        {
            if (this != mainSuperShard)
            {
                if (leaveCopyOnMainSuperShard == LeaveCopyOnMainUIChoice.Always || 
                    (leaveCopyOnMainSuperShard == LeaveCopyOnMainUIChoice.WhenAnyMenuOpen && Cursor.visible)
                )
                {
                    // Copies are rebuilt only when their count differs from myDrawCalls, which
                    // UpdateSuperShards forces by clearing them when the shard turns dirty.
                    if (myCopiedDrawCallGOs.Count != myDrawCalls.Count)
                    {
                        foreach (UIDrawCall drawCall in myDrawCalls)
                        {
                            CopySingleDrawCallGOToSuperShard(drawCall);
                        }
                    }
                }
                else
                {
                    // In move mode the original objects become children of this shard, so they
                    // leave the main UI.
                    foreach (UIDrawCall drawCall in myDrawCalls)
                    {
                        MoveSingleDrawCallGOToSuperShard(drawCall);
                    }
                }
            }
            else
            {
                foreach (UIDrawCall drawCall in UIDrawCall.activeList)
                {
                    if (!drawCallsToSkipForMainSuperShard.Contains(drawCall))
                    {
                        MoveSingleDrawCallGOToSuperShard(drawCall);
                    }
                }
            }
        }

        public void MoveSingleDrawCallGOToSuperShard(UIDrawCall drawCall)
        {
            if (drawCall != null)
            {
                GameObject drawCallGO = drawCall.gameObject;
                if (drawCallGO != null)
                {
                    // worldPositionStays false keeps the draw call's local position, rotation and
                    // scale, now relative to the shard.
                    drawCallGO.transform.SetParent(transform, false);
                }
            }
        }

        public void CopySingleDrawCallGOToSuperShard(UIDrawCall drawCall)
        {
            if (drawCall != null)
            {
                GameObject drawCallGO = UnityEngine.Object.Instantiate(drawCall.gameObject);
                myCopiedDrawCallGOs.Add(drawCallGO);
                if (drawCallGO != null)
                {
                    drawCallGO.transform.SetParent(transform, false);
                    // The copy carries no UIDrawCall of its own, and its other components stay as
                    // Instantiate copied them.
                    UnityEngine.Object.DestroyImmediate(drawCallGO.GetComponent<UIDrawCall>());
                }
            }
        }

        /// <summary>
        /// Walks all of NGUI's active draw calls, not just this shard's.
        /// </summary>
        public void MoveDrawCallGOsBackToOrigin()
        {
            foreach (UIDrawCall drawCall in UIDrawCall.activeList)
            {
                MoveSingleDrawCallGOBackToOrigin(drawCall);
            }
        }

        public void MoveSingleDrawCallGOBackToOrigin(UIDrawCall drawCall)
        {
            if (drawCall != null)
            {
                GameObject drawCallGO = drawCall.gameObject;
                if (drawCallGO != null)
                {
                    // The local position is copied into the world position before unparenting, and
                    // the parent setter keeps world position. Each draw call therefore ends at
                    // world coordinates equal to its old local offset.
                    drawCallGO.transform.position = drawCallGO.transform.localPosition;
                    drawCallGO.transform.parent = null;
                }
            }
        }
    }
}
