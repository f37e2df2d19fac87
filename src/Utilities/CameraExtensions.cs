using UnityEngine;
using UnityEngine.Rendering;

namespace _fenneTo.Utilities
{
    public static class CameraExtensions
    {
        /// <summary>
        /// Stops the camera from rendering the named layer.
        /// </summary>
        public static void LayerCullingHide(this Camera cam, string layerName)
        {
            cam.cullingMask &= ~(1 << LayerMask.NameToLayer(layerName));
        }
    }

    public static class UnityObjectExtensions
    {
        public static void setColor(this GameObject go, Color color)
        {
            go.GetComponent<Renderer>().material.color = color;
        }

        /// <summary>
        /// Switches a Standard-shader material to its Fade rendering mode, so its colour's alpha applies.
        /// </summary>
        public static void ToFadeMode(this Material material)
        {
            material.SetFloat("_Mode", 2f);
            material.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            material.SetInt("_ZWrite", 0);
            material.EnableKeyword("_ALPHABLEND_ON");
            material.renderQueue = (int)RenderQueue.Transparent;
        }

        /// <summary>
        /// Depth-first search of all descendants for the first one with exactly this name, or null.
        /// </summary>
        public static Transform FindInChildren(this Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                if (child.name == name)
                {
                    return child;
                }
                Transform found = child.FindInChildren(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
