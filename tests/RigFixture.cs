using System.IO;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

namespace fenneTo.Tests
{
    /// <summary>
    /// What the engine and the game would bring for a VR game, for tests that need more than the
    /// placeholder bundle: the mod's rig prefab and vignette (only the parts the code looks up by
    /// name), and a game started with one local player built as the game builds it. Call
    /// SupplyRig before TestHost.Start (the plug-in loads its prefabs on start), StartGame after.
    /// </summary>
    public static class RigFixture
    {
        public const string RigPrefab = "ValheimVRPlayer";

        /// <summary>
        /// The mod's bundle, installed in the game folder, holds a SteamVR Player: SteamVRObjects
        /// with the headset camera and both hands, each moved by the device's pose for it.
        /// </summary>
        public static void SupplyRig(string gameRoot)
        {
            string bundle = Path.Combine(gameRoot, "Mods", "7DVR", "Resources", "7dvr.assets");
            Directory.CreateDirectory(Path.GetDirectoryName(bundle));
            File.WriteAllBytes(bundle, new byte[0]);

            GameObject rig = new GameObject(RigPrefab);
            rig.SetActive(false);
            Transform head = Node(rig.transform, "SteamVRObjects/VRCamera");
            head.gameObject.AddComponent<Camera>();
            Tracked(head, SteamVR_Input_Sources.Head);
            foreach (SteamVR_Input_Sources source in new[] { SteamVR_Input_Sources.LeftHand, SteamVR_Input_Sources.RightHand })
                Tracked(Node(rig.transform, "SteamVRObjects/" + source), source).gameObject.AddComponent<Hand>().handType = source;
            rig.AddComponent<Player>().hmdTransforms = new[] { head };
            AssetBundle.Supply(RigPrefab, rig);

            GameObject vignette = new GameObject("VRVignette");
            vignette.AddComponent<MeshRenderer>();
            AssetBundle.Supply("VRVignette", vignette);
        }

        /// <summary>
        /// The game starts a world with its local player: the entity with its model, controllers
        /// and eye camera (first-person arms under it), the full body under Graphics/Model, and
        /// the player's UI; then the game manager starts the game.
        /// </summary>
        public static EntityPlayerLocal StartGame()
        {
            GameObject players = GameObject.Find("/Players") ?? new GameObject("Players");
            GameObject go = Node(players.transform, "Player_171").gameObject;
            EntityPlayerLocal player = go.AddComponent<EntityPlayerLocal>();
            player.entityId = 171;
            player.entityName = "Player";
            player.emodel = go.AddComponent<EModelSDCS>();
            player.emodel.entity = player;
            player.PhysicsTransform = Node(players.transform, "Physics");
            go.AddComponent<vp_FPController>();
            go.AddComponent<PlayerMoveController>();
            player.cameraTransform = Node(go.transform, "Camera");
            player.cameraTransform.gameObject.AddComponent<Camera>();
            player.ScreenEffectManager = player.cameraTransform.gameObject.AddComponent<ScreenEffects>();

            const string arms = "Camera/baseRigFP/baseRigFP/";
            Node(go.transform, arms + "RightHand/RightWeapon");
            Node(go.transform, arms + "LeftHand/LeftWeapon");
            Node(go.transform, arms + "arms").gameObject.AddComponent<SkinnedMeshRenderer>();
            Node(go.transform, arms).gameObject.AddComponent<Animator>();

            const string body = "Graphics/Model/playerRagdoll/";
            const string spine = body + "Origin/Hips/Spine/Spine3/";
            Node(go.transform, body).gameObject.AddComponent<Animator>();
            Node(go.transform, body + "body").gameObject.AddComponent<SkinnedMeshRenderer>();
            Node(go.transform, body + "hands").gameObject.AddComponent<SkinnedMeshRenderer>();
            Node(go.transform, body + "Origin/Hips").localPosition = new Vector3(0f, 1f, 0f);
            Node(go.transform, spine).localPosition = new Vector3(0f, 0.3f, 0f);
            Node(go.transform, spine + "Neck/Head").localPosition = new Vector3(0f, 0.15f, 0f);
            Node(go.transform, spine + "Neck").localPosition = new Vector3(0f, 0.15f, 0f);
            foreach (string side in new[] { "Left", "Right" })
            {
                Node(go.transform, spine + side + "Shoulder/" + side + "Arm/" + side + "ForeArm/" + side + "Hand/" + side + "Weapon");
                Node(go.transform, body + "Origin/Hips/" + side + "UpLeg/" + side + "Leg/" + side + "Foot/" + side + "ToeBase");
            }

            Transform gui = Node(GameObject.Find("/UIRoot").transform, "GUI(Player1)");
            LocalPlayerUI ui = gui.gameObject.AddComponent<LocalPlayerUI>();
            ui.isPrimaryUI = true;
            ui.entityPlayer = player;
            gui.gameObject.AddComponent<GUIWindowManager>();
            Node(gui, "NGUI Camera/XUi/StackPanels/Center/mapArea");

            World world = new World();
            world.AddPlayer(player);
            GameManager.Instance.StartGame(world);
            return player;
        }

        /// <summary>The device: the headset's or a controller's pose in the play space.</summary>
        public static void Pose(SteamVR_Input_Sources source, Vector3 position, float yaw = 0f) =>
            SteamVR_Actions.default_Pose.SetPose(source, position, Quaternion.Euler(0f, yaw, 0f), Vector3.zero);

        /// <summary>The transform at path under parent, created with its missing parents.</summary>
        public static Transform Node(Transform parent, string path)
        {
            foreach (string name in path.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries))
                parent = parent.Find(name) ?? Child(parent, name);
            return parent;
        }

        static Transform Child(Transform parent, string name)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            return child;
        }

        static Transform Tracked(Transform t, SteamVR_Input_Sources source)
        {
            t.gameObject.AddComponent<SteamVR_Behaviour_Pose>().inputSource = source;
            return t;
        }
    }
}
