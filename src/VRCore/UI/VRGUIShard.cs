/*
 * Shows one rectangular piece of a full UI panel. Init clones the panel under this object, sets
 * the clone's texture offset and scale to the given rectangle, and scales this transform to match.
 * SetClickable then picks the clone's layer and name, and the two layer methods switch between
 * Ignore Raycast and that choice. Init must create the clone before SetClickable is called.
 */
using UnityEngine;

namespace _fenneTo.VRCore.UI
{
    class VRGUIShard : MonoBehaviour
    {
        /// <summary>
        /// Kept so SetNormalLayer can restore the layer that SetClickable chose.
        /// </summary>
        private bool _clickable = false;
        private GameObject _fullUIPanel;
        private GameObject _shardPanel;

        public float left { get; private set; }
        public float bottom { get; private set; }
        public float right { get; private set; }
        public float top { get; private set; }

        /// <summary>
        /// screenRect packs left, bottom, right and top into x, y, z and w. For example, (0.25, 0,
        /// 0.75, 0.5) gives offset (0.25, 0) and scale (0.5, 0.5).
        /// </summary>
        public void Init( GameObject inFullUIPanel, Vector4 screenRect)
        {
            _fullUIPanel = inFullUIPanel;

            left = screenRect.x;
            bottom = screenRect.y;
            right = screenRect.z;
            top = screenRect.w;
              
            // With no panel, only the bounds are stored and no clone exists.
            if (_fullUIPanel != null)
            {
                _shardPanel = GameObject.Instantiate(_fullUIPanel);
                _shardPanel.SetActive(true);
                _shardPanel.name = name;
                _shardPanel.transform.parent = transform;
                _shardPanel.transform.localPosition = Vector3.zero;
                _shardPanel.transform.localEulerAngles = Vector3.zero;
                _shardPanel.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(left, bottom);
                float newTextureWidth = right - left;
                float newTextureHeight = top - bottom;
                _shardPanel.GetComponent<Renderer>().material.mainTextureScale = new Vector2(newTextureWidth, newTextureHeight);
                transform.localScale = new Vector3(newTextureWidth, newTextureHeight, 1);
            }
        }

        public void SetClickable( bool inClickable )
        {
            _clickable = inClickable;

            if( _clickable )
            {
                // The suffix marks clickable clones by name.
                _shardPanel.name = name + "_VRGUISHARDCLICKABLE";
                _shardPanel.layer = VRGUI.UI_PANEL_LAYER;
            }
            else
            {
                _shardPanel.name = name;
                _shardPanel.layer = LayerMask.NameToLayer("Ignore Raycast");
            }
        }

        public void SetIgnoreRaycastLayer()
        {
            if( _shardPanel != null )
            {
                _shardPanel.layer = LayerMask.NameToLayer("Ignore Raycast");
            }
        }

        public void SetNormalLayer()
        {
            if( _shardPanel != null )
            {
                _shardPanel.layer = _clickable ? VRGUI.UI_PANEL_LAYER : LayerMask.NameToLayer("Ignore Raycast");
            }
        }
    }
}
