/*
 * Helpers for finding, copying and inspecting Unity cameras, plus a MonoBehaviour hooked into
 * camera render callbacks. Cameras are identified by GameObject name through the constants below.
 * getCamera resolves a name to a live Camera. For the UI root camera, which does not exist until
 * the first loading screen, it falls back to backupCamera, so createBackupCamera must run first.
 * copyCamera transfers a subset of render settings, and PrintCamera dumps a camera's properties to
 * the debug log. CamRenderFunctionality computes the overlay effects panel offsets per eye from
 * the VR camera's pre-cull until they are stored, and records the last frame number seen in each
 * callback.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Valve.VR;
using _fenneTo.VRCore;
using _fenneTo.VRCore.UI;

namespace _fenneTo.Utilities
{
    internal static class CameraUtils
    {
        /// <summary>
        /// These strings are compared against GameObject names in getCamera and in
        /// CamRenderFunctionality, so renaming a camera object breaks its lookup.
        /// </summary>
        public static readonly string UIROOT_CAMERA = "UIROOT Camera";
        public static readonly string MAIN_CAMERA = "Main Camera";
        public static readonly string VR_CAMERA = "VRCamera";
        public static readonly string VR_UI_CAMERA = "VRUICamera";
        public static readonly string HANDS_CAMERA = "VRHandsCamera";
        public static readonly string SKYBOX_CAMERA = "SkyboxCamera";
        public static readonly string VRSKYBOX_CAMERA = "VRSkyboxCamera";
        public static readonly string VRGUI_SCREENSPACE_CAM = "VRGuiScreenSpace";

        /// <summary>
        /// Null until createBackupCamera runs; getCamera's UIRoot fallback calls GetComponent on
        /// it.
        /// </summary>
        public static GameObject backupCamera = null;

        public static void createBackupCamera()
        {
            // The new object is named "Main Camera", so a later getCamera(MAIN_CAMERA) can return
            // this camera if it is the first match found.
            backupCamera = new GameObject();
            backupCamera.AddComponent<Camera>();
            backupCamera.name = MAIN_CAMERA;
            LogUtils.LogDebug("Created Main Camera.");
        }

        /// <summary>
        /// Logs an error and copies nothing if either camera is null. Only the listed fields are
        /// copied, so near clip, field of view, depth, target texture and stereo settings keep the
        /// values already on "to". allowHDR is forced to false rather than copied.
        /// </summary>
        public static void copyCamera(Camera from, Camera to)
        {
            if (from == null)
            {
                LogUtils.LogError("\"from\" camera is null!");
            }
            else if (to == null)
            {
                LogUtils.LogError("\"to\" camera is null!");
            }
            else
            {
                //copy the properties of the from camera to the VRCamera
                to.farClipPlane = from.farClipPlane;
                to.clearFlags = from.clearFlags;
                to.renderingPath = from.renderingPath;
                to.clearStencilAfterLightingPass = from.clearStencilAfterLightingPass;
                to.depthTextureMode = from.depthTextureMode;
                to.layerCullDistances = from.layerCullDistances;
                to.layerCullSpherical = from.layerCullSpherical;
                to.cullingMask = from.cullingMask;
                to.useOcclusionCulling = from.useOcclusionCulling;
                to.allowHDR = false; //need to do this to make the wall visible..  Found at https://forum.unity.com/threads/problems-rendering-an-image-to-a-render-texture-with-a-second-camera.978929/
                to.backgroundColor = from.backgroundColor;
            }
        }

        /// <summary>
        /// For UIROOT_CAMERA it returns the Camera component on the GameObject named "UIRoot", or
        /// backupCamera's camera while that object is absent. Any other name scans every loaded
        /// camera that FindObjectsOfType returns and gives back the first name match, or null if
        /// none matches. Each call repeats the full scan.
        /// </summary>
        public static Camera getCamera(string name)
        {
            if (name == CameraUtils.UIROOT_CAMERA)
            {
                //the UIRoot#_camera is instantiated on the first UI loading screen so we can't satisfy these calls early on at start
                GameObject uiroot = GameObject.Find("UIRoot");
                if (uiroot != null)
                {
                    return uiroot.GetComponent<Camera>();
                }
                else
                {
                    LogUtils.LogDebug("UIRoot doesn't exist yet.  Sending Backup Camera instead of Main Camera.");
                    // Requires createBackupCamera to have run earlier; otherwise backupCamera is
                    // null at this point.
                    return CameraUtils.backupCamera.GetComponent<Camera>();
                }
            }
            else
            {
                foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                {
                    if (cam.name == name)
                    {
                        return cam;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Logs a warning and returns on null. Otherwise it writes one debug line per camera
        /// property, plus the Skybox and its material when the camera object has one.
        /// </summary>
        public static void PrintCamera(Camera c)
        {
            if (c == null)
            {
                LogUtils.LogWarning("Null camera, cannot print properties!");
                return;
            }

            LogUtils.LogDebug("Camera: " + c.name);
            LogUtils.LogDebug("  GameObject Path: " + GetGameObjectPath(c.gameObject));
            LogUtils.LogDebug("  GameOBject Location: " + c.gameObject.transform.position.ToString() + "  Local: " + c.gameObject.transform.localPosition.ToString());
            LogUtils.LogDebug("  activeTexture: " + c.activeTexture);
            LogUtils.LogDebug("  actualRenderingPath: " + c.actualRenderingPath);
            LogUtils.LogDebug("  allowDynamicResolution: " + c.allowDynamicResolution);
            LogUtils.LogDebug("  allowHDR: " + c.allowHDR);
            LogUtils.LogDebug("  allowMSAA: " + c.allowMSAA);
            LogUtils.LogDebug("  areVRStereoViewMatricesWithinSingleCullTolerance: " + c.areVRStereoViewMatricesWithinSingleCullTolerance);
            LogUtils.LogDebug("  aspect: " + c.aspect);
            LogUtils.LogDebug("  backgroundColor: " + c.backgroundColor);
            LogUtils.LogDebug("  cameraToWorldMatrix: " + c.cameraToWorldMatrix);
            LogUtils.LogDebug("  cameraType: " + c.cameraType);
            LogUtils.LogDebug("  clearFlags: " + c.clearFlags);
            LogUtils.LogDebug("  clearStencilAfterLightingPass: " + c.clearStencilAfterLightingPass);
            LogUtils.LogDebug("  commandBufferCount: " + c.commandBufferCount);
            LogUtils.LogDebug("  cullingMask: " + c.cullingMask);
            LogUtils.LogDebug("  cullingMatrix: " + c.cullingMatrix);
            LogUtils.LogDebug("  depth: " + c.depth);
            LogUtils.LogDebug("  depthTextureMode: " + c.depthTextureMode);
            LogUtils.LogDebug("  eventMask: " + c.eventMask);
            LogUtils.LogDebug("  farClipPlane: " + c.farClipPlane);
            LogUtils.LogDebug("  fieldOfView: " + c.fieldOfView);
            LogUtils.LogDebug("  focalLength: " + c.focalLength);
            LogUtils.LogDebug("  forceIntoRenderTexture: " + c.forceIntoRenderTexture);
            LogUtils.LogDebug("  getFit: " + c.gateFit);
            LogUtils.LogDebug("  layerCullDistances: " + c.layerCullDistances);
            LogUtils.LogDebug("  layerCullSpherical: " + c.layerCullSpherical);
            LogUtils.LogDebug("  lensShift: " + c.lensShift);
            LogUtils.LogDebug("  nearClipPlane: " + c.nearClipPlane);
            LogUtils.LogDebug("  nonJitteredProjectionMatrix: " + c.nonJitteredProjectionMatrix);
            LogUtils.LogDebug("  opaqueSortMode: " + c.opaqueSortMode);
            LogUtils.LogDebug("  orthographic: " + c.orthographic);
            LogUtils.LogDebug("  orthographicSize: " + c.orthographicSize);
            LogUtils.LogDebug("  orverrideSceneCullingMask: " + c.overrideSceneCullingMask);
            LogUtils.LogDebug("  pixelHeight: " + c.pixelHeight);
            LogUtils.LogDebug("  pixelRect: " + c.pixelRect);
            LogUtils.LogDebug("  pixelWidth: " + c.pixelWidth);
            LogUtils.LogDebug("  previousViewProjectionMatrix: " + c.previousViewProjectionMatrix);
            LogUtils.LogDebug("  projectionMatrix: " + c.projectionMatrix);
            LogUtils.LogDebug("  rect: " + c.rect);
            LogUtils.LogDebug("  renderingPath: " + c.renderingPath);
            LogUtils.LogDebug("  scaledPixelHeight: " + c.scaledPixelHeight);
            LogUtils.LogDebug("  scaledPixelWidth: " + c.scaledPixelWidth);
            LogUtils.LogDebug("  scene: " + c.scene);
            LogUtils.LogDebug("  sensorSize: " + c.sensorSize);
            LogUtils.LogDebug("  stereoActiveEye: " + c.stereoActiveEye);
            LogUtils.LogDebug("  stereoConvergence: " + c.stereoConvergence);
            LogUtils.LogDebug("  stereoEnabled: " + c.stereoEnabled);
            LogUtils.LogDebug("  stereoSeparation: " + c.stereoSeparation);
            LogUtils.LogDebug("  stereoTargetEye: " + c.stereoTargetEye);
            LogUtils.LogDebug("  targetDisplay: " + c.targetDisplay);
            LogUtils.LogDebug("  targetTexture: " + c.targetTexture);
            LogUtils.LogDebug("  transparencySortAxis: " + c.transparencySortAxis);
            LogUtils.LogDebug("  transparencySortMode: " + c.transparencySortMode);
            LogUtils.LogDebug("  useJitteredProjectionMatrixForTransparentRendering: " + c.useJitteredProjectionMatrixForTransparentRendering);
            LogUtils.LogDebug("  useOcclusionCulling: " + c.useOcclusionCulling);
            LogUtils.LogDebug("  usePhysicalProperties: " + c.usePhysicalProperties);
            LogUtils.LogDebug("  velocity: " + c.velocity);
            LogUtils.LogDebug("  worldToCameraMatrix: " + c.worldToCameraMatrix);

            var skybox = c.GetComponent<Skybox>();
            if (skybox != null)
            {
                LogUtils.LogDebug("Skybox : " + skybox.name + "  Material: " + skybox.material);
            }
        }

        /// <summary>
        /// Extension method that walks up the parent chain, prepending each name. Example: VRCamera
        /// under Head under Player yields "/Player/Head/VRCamera"; a root object yields "/" plus
        /// its own name.
        /// </summary>
        public static string GetGameObjectPath(this GameObject obj)
        {
            string path = "/" + obj.name;
            while (obj.transform.parent != null)
            {
                obj = obj.transform.parent.gameObject;
                path = "/" + obj.name + path;
            }
            return path;
        }
    }

    /// <summary>
    /// Unity calls OnPreCull and OnPostRender on components attached to a camera's GameObject, so
    /// each camera given this component gets its own instance and its own frame counters.
    /// </summary>
    internal class CamRenderFunctionality : MonoBehaviour //the functionality to be added to the cameras to make them work
    {
        /// <summary>
        /// Snapshot of VRPlayer.HANDS_CAM_NAME taken when this type is first initialized.
        /// </summary>
        private static readonly string handsCamName = VRPlayer.HANDS_CAM_NAME;

        /// <summary>
        /// Last Time.frameCount recorded by each callback. Both counters start at 0 and are updated
        /// only once the game is fully loaded.
        /// </summary>
        private int postRenderCurrentFrame = 0;
        private int preCullCurrentFrame = 0;

        private void OnPreCull()
        {
            // Until VRGUI reports the offsets as stored, only the instance whose name equals the
            // VR camera's name computes them. It passes false while rendering the left eye and
            // true for the right, and does nothing for a mono pass. Because the match is by name,
            // any camera sharing that name would qualify too.
            if (!VRGUI.overlayEffectsPanelOffsetsStored)
            {
                if (this.name == VRPlayer._vrCam.name)
                {
                    if (VRPlayer._vrCam.stereoActiveEye == Camera.MonoOrStereoscopicEye.Left)
                    {
                        VRGUI.CalculateOverlayEffectsPanelOffsets(false);
                    }
                    else if (VRPlayer._vrCam.stereoActiveEye == Camera.MonoOrStereoscopicEye.Right)
                    {
                        VRGUI.CalculateOverlayEffectsPanelOffsets(true);
                    }
                }
            }

            //only do this on the first and only the first pre-cull call of the frame
            if (MiscUtils.isGameFullyLoaded())
            {//once game started
                // True only on this instance's first pre-cull of a frame. Example: with 120 stored
                // and frameCount 121 this is true; 121 is then stored, so a second call in frame
                // 121 sees false.
                if (preCullCurrentFrame != Time.frameCount)
                {//pre-cull is called twice, once for hands, once for vrCam or maincam/uicam
                    if (this.name == VRPlayer.HANDS_CAM_NAME || this.name == VRPlayer.PLAYER_EYE_CAMERA_NAME || this.name == CameraUtils.VR_CAMERA)
                    {

                    }

                }
                preCullCurrentFrame = Time.frameCount;
            }
        }

        private void OnPostRender()
        {

            if (MiscUtils.isGameFullyLoaded())
            {//once game started
                // The test is the reverse of OnPreCull: it is true only when this instance already
                // recorded the current frame. Example: the first post-render in frame 50 sees 49
                // stored, which is false, and stores 50; a second post-render in frame 50 sees
                // true.
                if (postRenderCurrentFrame == Time.frameCount)
                {//post render is called twice, once for hands, once for vrCam or maincam/uicam
                    if (this.name == VRPlayer.HANDS_CAM_NAME || this.name == VRPlayer.PLAYER_EYE_CAMERA_NAME || this.name == CameraUtils.VR_CAMERA)
                    {

                    }
                }
                postRenderCurrentFrame = Time.frameCount;
            }
        }
     }
}
