/*
 * Shows image panels in the VR world, cloned from the VRGUI._uiPanel template, and lets them open
 * a web link when hit by either controller's laser pointer. Init builds the panel and loads its
 * texture from disk, SetTransform copies a pose and matches world width, and SetURL hooks the
 * click handler, which opens the game's URL confirmation dialog. Every built panel is kept in a
 * static list so all can be hidden at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Valve.VR.Extras;
using _fenneTo.Utilities;
using Audio;

namespace _fenneTo.VRCore.UI
{
    public class InfoPanel
    {
        public enum InfoPanelClickAction
        {
            OpenLink
        }

        /// <summary>
        /// A panel is added once, on its first successful clone in Init, and nothing here removes
        /// it.
        /// </summary>
        public static List<InfoPanel> allInfoPanels = new List<InfoPanel>();

        public GameObject panelGO;
        public Transform transform;
        public InfoPanelClickAction clickActionType;
        string clickURL;

        private Renderer panelRenderer = null;
        private Material normalMaterial = null;

        /// <summary>
        /// Returns false when the template is missing or the image file does not exist; in the
        /// second case the panel is already cloned, active and listed. A later call only
        /// reactivates it and returns true without reloading the image.
        /// </summary>
        public bool Init(string name, string imageFilePath, bool force16by9)
        {
            if (VRGUI._uiPanel != null)
            {
                if (panelGO != null)
                {
                    panelGO.SetActive(true);
                    return true;
                }

                panelGO = UnityEngine.Object.Instantiate(VRGUI._uiPanel);
                panelGO.name = name;
                transform = panelGO.transform;
                panelGO.SetActive(true);
                panelGO.layer = 0;

                // Keeps the height and sets width to 16/9 of it; e.g. y 0.9 gives x 1.6, with z
                // set to 1.
                if (force16by9)
                {
                    float panelScaleY = panelGO.transform.localScale.y;
                    float newPanelScaleX = (panelScaleY / 9f) * 16f;
                    panelGO.transform.localScale = new Vector3(newPanelScaleX, panelScaleY, 1f);
                }

                InfoPanel.allInfoPanels.Add(this);

                if (File.Exists(imageFilePath))
                {
                    var rawData = File.ReadAllBytes(imageFilePath);
                    // The 1x1 size is a placeholder; LoadImage resizes the texture to the image's
                    // own dimensions.
                    var tex = new Texture2D(1, 1);
                    tex.LoadImage(rawData);

                    panelRenderer = panelGO.GetComponent<Renderer>();

                    // Renderer.material gives this renderer its own material instance, so the
                    // texture affects only this panel.
                    normalMaterial = panelRenderer.material;
                    normalMaterial.mainTexture = tex;
                    // A negative bias picks sharper mip levels.
                    normalMaterial.mainTexture.mipMapBias = -1f;

                    return true;
                }
            }

            return false;
        }

        public void SetTransform(Transform inputTransform)
        {
            if (inputTransform != null)
            {
                panelGO.transform.position = inputTransform.position;
                panelGO.transform.rotation = inputTransform.rotation;

                // Ratio of world x-scales; e.g. input 2 and panel 0.5 give factor 4, so the
                // panel's local scale is multiplied by 4 to match the input's world width. Needs a
                // successful Init, as panelGO is used directly.
                float scaleFactor = inputTransform.lossyScale.x / panelGO.transform.lossyScale.x;
                panelGO.transform.localScale = panelGO.transform.localScale * scaleFactor;
            }
        }

        /// <summary>
        /// The handler is taken off before it is added, so each laser pointer holds it once however
        /// often this is called (SetURL runs every frame until the menu scenery is set up).
        /// </summary>
        public void MakeClickable(InfoPanelClickAction inClickActionType)
        {
            clickActionType = inClickActionType;

            VRPlayer.leftPointer.steamLaserPointer.PointerClick -= OnPointerClick;
            VRPlayer.leftPointer.steamLaserPointer.PointerClick += OnPointerClick;
            VRPlayer.rightPointer.steamLaserPointer.PointerClick -= OnPointerClick;
            VRPlayer.rightPointer.steamLaserPointer.PointerClick += OnPointerClick;
        }

        public void SetURL(string inURL)
        {
            MakeClickable(InfoPanelClickAction.OpenLink);
            clickURL = inURL;
        }

        public void OnPointerClick(object sender, PointerEventArgs e)
        {
            // Every clickable panel is subscribed to both pointers, so this check makes only the
            // panel that was hit react.
            if (e.target == transform)
            {
                LogUtils.LogDebug("InfoPanel Clicked!!!  " + panelGO.name);
                if (clickActionType == InfoPanelClickAction.OpenLink)
                {
                    if(clickURL != "")
                    {
                        // The dialog needs the XUi component found by this scene path; if it is
                        // missing, the click does nothing.
                        GameObject xuiGO = GameObject.Find("/UIRoot/GUI(Menu)/NGUI Camera/XUi");
                        if(xuiGO != null)
                        {
                            XUi xui = xuiGO.GetComponent<XUi>();
                            if(xui != null)
                            {
                                XUiC_MessageBoxWindowGroup.ShowUrlConfirmationDialog(xui, clickURL, false, MiscUtils.OpenSystemBrowser, null, null, null);
                                Audio.Manager.PlayXUiSound(xui.uiClickSound, xui.uiClickVolume);
                            }
                        }
                    }                   
                }
            }
        }

        public void Deactivate()
        {
            panelGO.SetActive(false);
        }

        public static void DeactivateAllInfoPanels()
        {
            foreach(InfoPanel infoPanel in InfoPanel.allInfoPanels)
            {
                infoPanel.Deactivate();
            }
        }
    }
}
