/*
 * Strips motion blur and ambient occlusion from a camera's post-processing volume and forces a
 * black classic vignette onto it when Right Control + H is pressed. Awake separately builds a
 * global volume object on a spare layer and a standalone vignette settings instance. The static
 * method must be called every frame with the camera, or the key check will miss the press.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using _fenneTo.Utilities;

namespace _fenneTo.VRCore
{
    class VRPostProcessingManager : MonoBehaviour
    {
        private readonly static int DEFAULT_GLOBAL_VOLUME_LAYER = 31; //Layer 31 is not used by 7days by default

        private GameObject globalVolumeGO = null;
        private PostProcessVolume globalVolume = null;

        private int globalVolumeLayer = 0;

        private PostProcessProfile vignetteProfile = null;
        private Vignette vignette = null;

        public void Awake()
        {
            globalVolumeGO = new GameObject("VRPostProcessingManager_globalVolumeGO");
            globalVolumeGO.layer = DEFAULT_GLOBAL_VOLUME_LAYER;
            globalVolume = globalVolumeGO.AddComponent<PostProcessVolume>();
            globalVolume.isGlobal = true;

            // Created with CreateInstance rather than added to a profile, so it sits apart from
            // any volume's settings.
            vignette = ScriptableObject.CreateInstance<Vignette>();
            vignette.name = "Vignette";
            vignette.intensity.Override(1f);
            vignette.smoothness.Override(0.4f);
            vignette.enabled.Override(true);
        }

        public static void AssignGlobalVolumeLayerFromCam(Camera cam)
        {
            if (cam == null)
                return;

            PostProcessLayer layer = cam.gameObject.GetComponent<PostProcessLayer>();

            if (layer == null)
                return;

            // GetKeyDown is true only on the frame H goes down, so the body runs once per press
            // while Right Control is held.
            if (Input.GetKeyDown(KeyCode.H) && Input.GetKey(KeyCode.RightControl))
            {

                MiscUtils.ListAllComponentsOfType<Camera>(true);

                Camera weaponCamera = null;

                // FindObjectsOfTypeAll also returns inactive cameras; if several are named
                // WeaponCamera, the last one found is kept.
                foreach (Camera camera in Resources.FindObjectsOfTypeAll<Camera>())
                {
                    if (camera.gameObject.name == "WeaponCamera") weaponCamera = camera;
                }

                // Only the first camera recorded is kept, so later presses do not replace it.
                if (VRPlayer._defaultWeaponCamera == null)
                    VRPlayer._defaultWeaponCamera = weaponCamera;


                if (weaponCamera != null)
                    weaponCamera.enabled = false;

                PostProcessVolume cameraVolume = cam.gameObject.GetComponent<PostProcessVolume>();

                if (cameraVolume != null)
                {
                    // The volume is disabled while its profile is edited and enabled again
                    // afterwards.
                    cameraVolume.enabled = false;

                    // A later press finds them already removed and the vignette already there.
                    if (cameraVolume.profile.HasSettings<MotionBlur>())
                        cameraVolume.profile.RemoveSettings<MotionBlur>();
                    if (cameraVolume.profile.HasSettings<AmbientOcclusion>())
                        cameraVolume.profile.RemoveSettings<AmbientOcclusion>();

                    #region VIGNETTE CHANGE
                    // Reuses an existing Vignette setting when the profile has one, so repeated
                    // presses do not add duplicates.
                    Vignette vig = cameraVolume.profile.HasSettings<Vignette>() ? cameraVolume.profile.GetSetting<Vignette>() : cameraVolume.profile.AddSettings<Vignette>();
                    vig.mode.Override(VignetteMode.Classic);
                    vig.color.Override(Color.black);
                    vig.center.Override(new Vector2(0.5f, 0.5f));
                    vig.intensity.Override(1f);
                    vig.smoothness.Override(0.4f);
                    vig.roundness.Override(1f);
                    vig.rounded.Override(true);
                    vig.enabled.Override(true);
                    #endregion
                    cameraVolume.enabled = true;
                }


            }
        }
    }
}
