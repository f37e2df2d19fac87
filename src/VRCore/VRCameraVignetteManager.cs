/*
 * Fades a camera-mounted vignette mesh in and out by animating its material's "_ApertureSize".
 * Awake clones a shared prefab under the camera and keeps its material. Each frame, Update eases
 * the current aperture toward either the enabled size or fully open, then writes it back.
 * EnableVignette and DisableVignette only change which of those two targets Update moves toward.
 */
using _fenneTo.Utilities;
using UnityEngine;

namespace _fenneTo.VRCore
{
    public class VRCameraVignetteManager : MonoBehaviour
    {
        //Change shader values only to get any desired look

        //DEFAULT
        private static readonly string VRVIGNETTE_PREFAB_NAME = "VRVignette";
        private static readonly float APERTURE_SIZE_DEFAULT = 0.75f;
        private static readonly float APERTURE_SIZE_VIGNETTE_OFF = 1f;
        private static readonly float FEATHERING_EFFECT_DEFAULT = 0.325f;
        private static readonly float EASE_IN_OUT_TIME = 0.4f;

        /// <summary>
        /// Starts fully open, so the vignette fades in only after EnableVignette is called.
        /// </summary>
        private float currentApertureSize = APERTURE_SIZE_VIGNETTE_OFF;
        private float enabledApertureSize = APERTURE_SIZE_DEFAULT;

        bool vignetteEnabled = false;

        /// <summary>
        /// Static, so the prefab is fetched once and shared by every instance of this component.
        /// </summary>
        private static GameObject vrVignettePrefab;
        private GameObject vrVignetteGO;
        private Material vignetteMaterial;

        void Awake()
        {
            if (vrVignettePrefab == null)
            {
                vrVignettePrefab = VRAssetManager.GetAsset<GameObject>(VRVIGNETTE_PREFAB_NAME);
                vrVignettePrefab.SetActive(false);
            }

            // Without a Camera no clone is made and the material stays null, so every setter below
            // does nothing.
            if(gameObject.GetComponent<Camera>() == null)
            {
                LogUtils.LogError("VRCameraVignetteManager MUST be added to a GameObject with a Camera!");
                return;
            }

            vrVignetteGO = Instantiate(vrVignettePrefab);
            vrVignetteGO.SetActive(true);
            vrVignetteGO.transform.parent = gameObject.transform;
            vrVignetteGO.transform.localPosition = Vector3.zero;
            vrVignetteGO.transform.localEulerAngles = Vector3.zero;

            Renderer vignetteRenderer = vrVignetteGO.GetComponent<Renderer>();
            if (vignetteRenderer != null)
            {
                // Renderer.material returns a per-renderer copy, so changes made here leave the
                // prefab untouched.
                vignetteMaterial = vignetteRenderer.material;
            }

            if (vignetteMaterial != null)
            {
                vignetteMaterial.SetFloat("_ApertureSize", APERTURE_SIZE_DEFAULT);
                vignetteMaterial.SetFloat("_FeatheringEffect", FEATHERING_EFFECT_DEFAULT);
            }
        }

        void Update()
        {
            // A fade always lasts EASE_IN_OUT_TIME in unscaled time, so pausing via timeScale does
            // not freeze it. With the default 0.75 the step is (1 - 0.75) / 0.4 = 0.625 per
            // second, about 0.0104 per frame at 60 fps.
            float sizeChangePerFrame = (APERTURE_SIZE_VIGNETTE_OFF - enabledApertureSize) / EASE_IN_OUT_TIME * Time.unscaledDeltaTime;

            if(vignetteEnabled)
            {
                currentApertureSize -= sizeChangePerFrame;
                if (currentApertureSize < enabledApertureSize)
                    currentApertureSize = enabledApertureSize;
            }
            else
            {
                currentApertureSize += sizeChangePerFrame;
                if(currentApertureSize > APERTURE_SIZE_VIGNETTE_OFF)
                    currentApertureSize = APERTURE_SIZE_VIGNETTE_OFF;
            }

            // Written every frame, so a direct SetApertureSize call from elsewhere is replaced on
            // the next Update.
            SetApertureSize(currentApertureSize);
        }

        /// <summary>
        /// Less is More?, 0 is full vignette, 1 is no vignette
        /// </summary>
        public void SetApertureSize(float size)
        {
            if (vignetteMaterial != null)
            {
                vignetteMaterial.SetFloat("_ApertureSize", size);
            }
        }

        public void SetFeatheringEffect(float value)
        {
            if (vignetteMaterial != null)
            {
                vignetteMaterial.SetFloat("_FeatheringEffect", value);
            }
        }

        public void EnableVignette(float apertureSize, float featheringEffect)
        {
            // Feathering changes at once; only the aperture is eased by Update.
            SetFeatheringEffect(featheringEffect);

            enabledApertureSize = apertureSize;
            vignetteEnabled = true;
        }

        public void DisableVignette()
        {
            vignetteEnabled = false;
        }
    }
}
