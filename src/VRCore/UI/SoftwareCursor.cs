/*
 * Its state is static and shared: the laser pointers write simulatedMousePosition, the
 * Input.mousePosition patch hands it to the game, and Update maps it into the parent rect each
 * frame. The cursor object and its texture are made on first access and cached.
 */
using UnityEngine;

namespace _fenneTo.VRCore.UI
{
    /// <summary>
    /// The cursor drawn on the VR GUI canvas at the simulated mouse position (screen pixels,
    /// origin bottom left), which the laser pointers set.
    /// </summary>
    public class SoftwareCursor : MonoBehaviour
    {
        /// <summary>
        /// In screen pixels, so dividing by Screen.width and Screen.height in Update gives a 0 to 1
        /// fraction.
        /// </summary>
        public static Vector2 simulatedMousePosition;
        private static Texture2D _cursorTexture;
        private static GameObject _instance;

        public RectTransform parent;

        public static Texture2D cursorTexture
        {
            get
            {
                if (_cursorTexture == null)
                {
                    _cursorTexture = VRAssetManager.GetAsset<Texture2D>("SoftwareCursor");
                }
                return _cursorTexture;
            }
        }

        public static GameObject instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("SoftwareCursor");
                    _instance.AddComponent<RectTransform>();
                    _instance.AddComponent<SoftwareCursor>();
                    // Kept across scene loads, so the getter builds it once unless it is
                    // destroyed.
                    DontDestroyOnLoad(_instance);
                }
                return _instance;
            }
        }

        void Update()
        {
            // Waits until a parent is set, and keeps Update from dividing by a zero screen size.
            if (parent == null || Screen.width == 0 || Screen.height == 0)
            {
                return;
            }
            Rect area = parent.rect;
            // On a 1920x1080 screen, mouse (960, 270) in a rect with xMin -500, width 1000, yMin
            // -250, height 500 gives x = -500 + 0.5 × 1000 = 0 and y = -250 + 0.25 × 500 = -125.
            GetComponent<RectTransform>().localPosition = new Vector3(
                area.xMin + simulatedMousePosition.x / Screen.width * area.width,
                area.yMin + simulatedMousePosition.y / Screen.height * area.height,
                0f);
        }
    }
}
