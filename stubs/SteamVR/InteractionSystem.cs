// Stand-in for SteamVR's Interaction System (Player, Hand) and Extras (SteamVR_LaserPointer): plain behaviours over the device stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Player : MonoBehaviour
    {
        /// <summary>
        /// Set only when a Player wakes, so this is null before then; SteamVR's Player.instance
        /// searches the scene with FindObjectOfType on first read when nothing is stored yet.
        /// </summary>
        public static Player instance { get; private set; }
        public Transform[] hmdTransforms;

        // The first active head transform, as SteamVR's Player reports it.
        public Transform hmdTransform
        {
            get
            {
                if (hmdTransforms != null)
                    foreach (var t in hmdTransforms)
                        if (t != null && t.gameObject.activeInHierarchy) return t;
                return null;
            }
        }

        void Awake() => instance = this;
    }

    public class Hand : MonoBehaviour
    {
        public SteamVR_Input_Sources handType;
        public SteamVR_Behaviour_Pose trackedObject;
        readonly List<SteamVR_ActionSet> pausedSets = new List<SteamVR_ActionSet>();

        void Awake()
        {
            if (trackedObject == null) trackedObject = GetComponent<SteamVR_Behaviour_Pose>();
        }

        void OnEnable() => SteamVR_Events.InputFocus.Listen(OnInputFocus);
        void OnDisable() => SteamVR_Events.InputFocus.RemoveListener(OnInputFocus);

        // Losing the input focus to the dashboard deactivates the active action sets; getting it back reactivates them.
        void OnInputFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                foreach (var set in SteamVR_ActionSet.all)
                    if (set.active) { set.Deactivate(); pausedSets.Add(set); }
            }
            else
            {
                foreach (var set in pausedSets) set.Activate();
                pausedSets.Clear();
            }
        }

        public Vector3 GetTrackedObjectVelocity() => trackedObject != null ? trackedObject.GetVelocity() : Vector3.zero;
    }
}

namespace Valve.VR.Extras
{
    public struct PointerEventArgs
    {
        public Transform target;
        public Vector3 position;
    }

    public delegate void PointerEventHandler(object sender, PointerEventArgs e);

    // A laser from the controller: a thin cube as long as the distance to what it hits, the hit reported every
    // frame (PointerTracking), a click when the UI action is released over a target.
    public class SteamVR_LaserPointer : MonoBehaviour
    {
        public SteamVR_Behaviour_Pose pose;
        public SteamVR_Action_Boolean interactWithUI = SteamVR_Actions.default_InteractUI;
        public Color color;
        public Color clickColor = Color.green;
        public float thickness = 0.002f;
        public int raycastLayerMask = Physics.DefaultRaycastLayers;
        public GameObject holder;
        public GameObject pointer;

        public event PointerEventHandler PointerClick;
        public event PointerEventHandler PointerTracking;

        void Start()
        {
            if (pose == null) pose = GetComponent<SteamVR_Behaviour_Pose>();
            holder = new GameObject("holder");
            holder.transform.parent = transform;
            holder.transform.localPosition = Vector3.zero;
            holder.transform.localRotation = Quaternion.identity;

            pointer = GameObject.CreatePrimitive(PrimitiveType.Cube);
            pointer.transform.parent = holder.transform;
            pointer.transform.localScale = new Vector3(thickness, thickness, 100f);
            pointer.transform.localPosition = new Vector3(0f, 0f, 50f);
            pointer.transform.localRotation = Quaternion.identity;
            DestroyImmediate(pointer.GetComponent<Collider>());
            var material = new Material(Shader.Find("Unlit/Color"));
            material.SetColor("_Color", color);
            pointer.GetComponent<MeshRenderer>().material = material;
        }

        void Update()
        {
            var source = pose != null ? pose.inputSource : SteamVR_Input_Sources.Any;
            float dist = 100f;
            bool bHit = Physics.Raycast(new Ray(holder.transform.position, holder.transform.forward), out RaycastHit hit, dist, raycastLayerMask);
            if (bHit)
            {
                var args = new PointerEventArgs { target = hit.transform, position = hit.point };
                dist = hit.distance;
                PointerTracking?.Invoke(this, args);
                if (interactWithUI != null && interactWithUI.GetStateUp(source)) PointerClick?.Invoke(this, args);
            }

            bool pressed = interactWithUI != null && interactWithUI.GetState(source);
            float width = pressed ? thickness * 5f : thickness;
            pointer.transform.localScale = new Vector3(width, width, dist);
            pointer.transform.localPosition = new Vector3(0f, 0f, dist / 2f);
            pointer.GetComponent<MeshRenderer>().material.color = pressed ? clickColor : color;
        }
    }
}
