/*
 * Drives a SteamVR laser pointer. Each frame Update first records the holder's parent once. After
 * the pointer object exists, it builds a four-prong crosshair under the holder a single time.
 * Later frames move the crosshair to the beam's end, rescale it when the configured scale changes
 * and pick beam colours from cursor visibility and the weapon-pointer setting. The colour fields
 * are static and shared by every instance; Awake refreshes them from config. Other methods show or
 * hide the crosshair and restore the holder's parent and pose.
 */
using System;
using UnityEngine;
using Valve.VR.Extras;
using _fenneTo.Utilities;

namespace _fenneTo.VRCore
{
    internal class VRUniversalPointer : MonoBehaviour
    {
        /// <summary>
        /// The beam object is put on this layer, and each prong copies the beam's layer.
        /// </summary>
        public static readonly int LASERPOINTER_LAYER = 10;
        public static readonly Vector3 LASERPOINTER_DEFAULT_POSITION = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// Applied once as a relative Rotate when the crosshair is built, but set as absolute local
        /// angles by SetDefaultLaserTransform.
        /// </summary>
        public static readonly Vector3 LASERPOINTER_DEFAULT_ROTATION = new Vector3(34.9f, 349f, 343.8f);
        /// <summary>
        /// Not readonly, because UpdateDefaultColors overwrites it and its click partner from
        /// config.
        /// </summary>
        public static Color LASERPOINTER_DEFAULT_COLOR = new Color(1f, 1f, 1f, .1f);
        public static Color LASERPOINTER_DEFAULT_CLICKCOLOR = new Color(1f, 0f, 0f, .3f);
        public static Color LASERPOINTER_MENU_COLOR = new Color(1f, 0f, 0f, .3f);
        public static Color LASERPOINTER_MENU_CLICKCOLOR = new Color(1f, 0f, 0f, .5f);
        /// <summary>
        /// Zero alpha leaves the beam in place but invisible.
        /// </summary>
        public static readonly Color LASERPOINTER_HIDDEN_COLOR = new Color(1f, 1f, 1f, .0f);
        public static readonly Color LASERPOINTER_HIDDEN_CLICKCOLOR = new Color(1f, 1f, 1f, .0f);

        public SteamVR_LaserPointer steamLaserPointer;
        /// <summary>
        /// Stays null until the first frame the holder exists, so SetOriginalHolderParent does
        /// nothing before then.
        /// </summary>
        public Transform originalHolderParent;
        public GameObject vrCursor;
        GameObject cursorProngNorth;
        GameObject cursorProngEast;
        GameObject cursorProngSouth;
        GameObject cursorProngWest;
        /// <summary>
        /// Starts at 1 when the crosshair is built, matching its unscaled size, so a configured
        /// scale of 1 never triggers a rescale.
        /// </summary>
        float prevCursorScale;
        /// <summary>
        /// Base scale captured once; rescaling multiplies this base, not the current scale, so
        /// repeated changes do not compound.
        /// </summary>
        float defaultCursorXScale;
        float defaultCursorYScale;
        float defaultCursorZScale;

        void Awake()
        {
            UpdateMenuColors();
            UpdateDefaultColors();
        }

        void Update()
        {
            if (originalHolderParent == null)
            {
                if (steamLaserPointer != null && steamLaserPointer.holder != null)
                {
                    originalHolderParent = steamLaserPointer.holder.transform.parent;
                }
            }

            // Until the laser pointer has created its beam object, nothing is built and this check
            // repeats every frame.
            if (vrCursor == null)
            {
                if (steamLaserPointer != null)
                {
                    if (steamLaserPointer.pointer != null)
                    {
                        // Rotate is relative to the holder's current rotation. It runs only once,
                        // because vrCursor is non-null afterwards.
                        steamLaserPointer.holder.transform.Rotate(LASERPOINTER_DEFAULT_ROTATION);
                        steamLaserPointer.pointer.layer = LASERPOINTER_LAYER;
                        vrCursor = new GameObject();
                        vrCursor.name = "vrCursor";
                        vrCursor.transform.parent = steamLaserPointer.holder.transform;
                        vrCursor.transform.localPosition = new Vector3(0f, 0f, 0f);

                        //Create a north cursors and parent it to vrCursor
                        //Then clone it for the east, south, and west, and parent those to the vrCursor as well
                        cursorProngNorth = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        cursorProngNorth.name = "cursorProngNorth";
                        cursorProngNorth.transform.parent = vrCursor.transform;

                        // The prong colour is copied from the beam colour at build time; later
                        // setColor calls change the beam but not this material.
                        Material cursorMat = new Material(Shader.Find("Transparent/Diffuse"));
                        cursorMat.SetColor("_Color", steamLaserPointer.color);
                        cursorProngNorth.GetComponent<MeshRenderer>().material = cursorMat;
                        cursorProngNorth.layer = steamLaserPointer.pointer.layer;

                        //We don't need clicking functionality with the crosshair 
                        //Destroy the collider on each prong
                        UnityEngine.Object.DestroyImmediate(cursorProngNorth.gameObject.GetComponent<Collider>());

                        //Make three clones of the north prong
                        cursorProngEast = UnityEngine.Object.Instantiate(cursorProngNorth);
                        // DestroyImmediate above removed the collider at once, so these clones
                        // copy the north prong's material and layer without a collider.
                        cursorProngSouth = UnityEngine.Object.Instantiate(cursorProngNorth);
                        cursorProngWest = UnityEngine.Object.Instantiate(cursorProngNorth);

                        //Parent the clones to vrCursor
                        cursorProngEast.transform.parent = vrCursor.transform;
                        cursorProngSouth.transform.parent = vrCursor.transform;
                        cursorProngWest.transform.parent = vrCursor.transform;

                        float cursorProngThickness = .01f;
                        float cursorProngLength = .07f;
                        // With length 0.07 the offset is 0.035 + 0.01 = 0.045. Each prong then
                        // spans 0.01 to 0.08 from the centre, leaving a 0.02 gap between opposite
                        // prongs.
                        float cursorProngOffset = (cursorProngLength / 2f) + .01f;

                        //Adjust the clones to their appropriate locations and sizes
                        prevCursorScale = 1f;
                        cursorProngNorth.transform.localScale = new Vector3(cursorProngThickness, cursorProngLength, cursorProngThickness);
                        cursorProngNorth.transform.localPosition = new Vector3(0f, cursorProngOffset, 0f);
                        cursorProngSouth.transform.localScale = new Vector3(cursorProngThickness, cursorProngLength, cursorProngThickness);
                        cursorProngSouth.transform.localPosition = new Vector3(0f, cursorProngOffset * -1, 0f);
                        // East and west swap the x and y sizes, so they lie horizontally while
                        // north and south stand vertically.
                        cursorProngEast.transform.localScale = new Vector3(cursorProngLength, cursorProngThickness, cursorProngThickness);
                        cursorProngEast.transform.localPosition = new Vector3(cursorProngOffset, 0f, 0f);
                        cursorProngWest.transform.localScale = new Vector3(cursorProngLength, cursorProngThickness, cursorProngThickness);
                        cursorProngWest.transform.localPosition = new Vector3(cursorProngOffset * -1, 0f, 0f);

                        // The parent setter keeps world scale, so this local scale offsets the
                        // holder's scale and becomes the base for config scaling.
                        defaultCursorXScale = vrCursor.transform.localScale.x;
                        defaultCursorYScale = vrCursor.transform.localScale.y;
                        defaultCursorZScale = vrCursor.transform.localScale.z;

                        // Zeroed so the prong axes line up with the holder's axes.
                        vrCursor.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                    }
                }
            }
            else
            {
                //Update the position of the cursor
                if (steamLaserPointer != null)
                {
                    if(steamLaserPointer.pointer != null)
                    {
                        // SteamVR_LaserPointer centres its beam object at half the hit distance,
                        // so doubling its local z reaches the beam's end. A beam at z 1.5 puts the
                        // cursor at 3.
                        vrCursor.transform.localPosition = new Vector3(0f, 0f, steamLaserPointer.pointer.transform.localPosition.z * 2f);

                        float newCursorScale = _7DVRConfig.CursorScale();
                        // Exact float comparison; the transform is only rewritten when the
                        // configured value actually changes.
                        if (prevCursorScale != newCursorScale)
                        {
                            vrCursor.transform.localScale = new Vector3(defaultCursorXScale * newCursorScale, defaultCursorYScale * newCursorScale, defaultCursorZScale * newCursorScale);
                            prevCursorScale = newCursorScale;
                        }

                        // A visible system cursor means menu colours. Otherwise the beam is
                        // hidden, or uses default colours when the weapon pointer is enabled.
                        if (UnityEngine.Cursor.visible == true)
                        {
                            // Comparing first avoids reassigning every frame. After the static
                            // colours are refreshed, a mismatch reapplies them on the next frame.
                            if (steamLaserPointer.color != LASERPOINTER_MENU_COLOR)
                            {
                                setColor(LASERPOINTER_MENU_COLOR, LASERPOINTER_MENU_CLICKCOLOR);
                            }
                        }
                        else
                        {
                            if (!_7DVRConfig.WeaponPointerEnabled())
                            {
                                if (steamLaserPointer.color != LASERPOINTER_HIDDEN_COLOR)
                                {
                                    setColor(LASERPOINTER_HIDDEN_COLOR, LASERPOINTER_HIDDEN_CLICKCOLOR);
                                }
                            }
                            else
                            {
                                if (steamLaserPointer.color != LASERPOINTER_DEFAULT_COLOR)
                                {
                                    setColor(LASERPOINTER_DEFAULT_COLOR, LASERPOINTER_DEFAULT_CLICKCOLOR);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only stores both colours on the laser pointer, which uses them for its normal and
        /// clicked states.
        /// </summary>
        public void setColor(Color newColor, Color newClickColor)
        {
            steamLaserPointer.color = newColor;
            steamLaserPointer.clickColor = newClickColor;
        }

        /// <summary>
        /// Reads each channel from config. The click colour matches the base except its alpha is
        /// 0.1 higher: config alpha 0.3 gives 0.3 and 0.4. Nothing here clamps the result.
        /// Instances only pick up the change when their per-frame colour comparison sees the
        /// difference.
        /// </summary>
        public  static void UpdateMenuColors()
        {
            LASERPOINTER_MENU_COLOR.r = _7DVRConfig.MenuPointerR();
            LASERPOINTER_MENU_CLICKCOLOR.r = _7DVRConfig.MenuPointerR();

            LASERPOINTER_MENU_COLOR.g = _7DVRConfig.MenuPointerG();
            LASERPOINTER_MENU_CLICKCOLOR.g = _7DVRConfig.MenuPointerG();

            LASERPOINTER_MENU_COLOR.b = _7DVRConfig.MenuPointerB();
            LASERPOINTER_MENU_CLICKCOLOR.b = _7DVRConfig.MenuPointerB();

            LASERPOINTER_MENU_COLOR.a = _7DVRConfig.MenuPointerA();
            LASERPOINTER_MENU_CLICKCOLOR.a = _7DVRConfig.MenuPointerA() + .1f;
        }

        /// <summary>
        /// Same scheme as UpdateMenuColors for the default pair, with the click alpha 0.1 above the
        /// base alpha.
        /// </summary>
        public static void UpdateDefaultColors()
        {
            LASERPOINTER_DEFAULT_COLOR.r = _7DVRConfig.DefaultPointerR();
            LASERPOINTER_DEFAULT_CLICKCOLOR.r = _7DVRConfig.DefaultPointerR();

            LASERPOINTER_DEFAULT_COLOR.g = _7DVRConfig.DefaultPointerG();
            LASERPOINTER_DEFAULT_CLICKCOLOR.g = _7DVRConfig.DefaultPointerG();

            LASERPOINTER_DEFAULT_COLOR.b = _7DVRConfig.DefaultPointerB();
            LASERPOINTER_DEFAULT_CLICKCOLOR.b = _7DVRConfig.DefaultPointerB();

            LASERPOINTER_DEFAULT_COLOR.a = _7DVRConfig.DefaultPointerA();
            LASERPOINTER_DEFAULT_CLICKCOLOR.a = _7DVRConfig.DefaultPointerA() + .1f;
        }

        /// <summary>
        /// Does nothing before the crosshair is built. Deactivating the parent hides all four
        /// prongs, and Update keeps repositioning it meanwhile.
        /// </summary>
        public void SetCursorVisibility (bool visible)
        {
            if(vrCursor != null)
            {
                vrCursor.SetActive(visible);
            }
        }

        /// <summary>
        /// Restores the parent captured in Update; a no-op until that capture has happened.
        /// </summary>
        public void SetOriginalHolderParent()
        {
            if (originalHolderParent != null && steamLaserPointer != null)
            {
                steamLaserPointer.holder.transform.parent = originalHolderParent;
            }
        }

        /// <summary>
        /// Absolute local position and angles, unlike the relative Rotate used at build time, so
        /// repeated calls give the same pose.
        /// </summary>
        public void SetDefaultLaserTransform()
        {
            if (steamLaserPointer != null && steamLaserPointer.holder != null)
            {
                steamLaserPointer.holder.transform.localPosition = LASERPOINTER_DEFAULT_POSITION;
                steamLaserPointer.holder.transform.localEulerAngles = LASERPOINTER_DEFAULT_ROTATION;
            }
        }
    }
}
