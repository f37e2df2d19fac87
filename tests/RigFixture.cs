using System;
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

        /// <summary>The mod as installed in the game folder: the repository's Mods/7DVR (placeholder bundle).</summary>
        public static void InstallMod(string gameRoot)
        {
            string mods = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(mods, "Mods", "7DVR"))) mods = Path.GetDirectoryName(mods.TrimEnd('/'));
            mods = Path.Combine(mods, "Mods");
            foreach (string file in Directory.GetFiles(mods, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(gameRoot, "Mods", file.Substring(mods.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        /// <summary>
        /// The mod installed, its bundle holding a SteamVR Player: SteamVRObjects with the headset
        /// camera and both hands, each moved by the device's pose for it; and the vignette's renderer.
        /// </summary>
        public static void SupplyRig(string gameRoot)
        {
            InstallMod(gameRoot);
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
        /// The game loads its mods (from its install folder) and starts a world with its local
        /// player: the entity with its model, controllers and eye camera (first-person arms under
        /// it), the full body under Graphics/Model, the game's UI (its root's camera and soft
        /// cursor, the player's window manager, XUi and map), and its connection manager (a local
        /// game hosts).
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

            Application.dataPath = Path.Combine(BepInEx.Paths.GameRootPath, "7DaysToDie_Data");
            ModManager.LoadMods();
            Transform uiRoot = GameObject.Find("/UIRoot").transform;
            if (uiRoot.GetComponent<Camera>() == null)
                uiRoot.gameObject.AddComponent<Camera>();
            Node(uiRoot, "SoftCursor");
            Transform gui = Node(uiRoot, "GUI(Player1)");
            LocalPlayerUI ui = gui.gameObject.AddComponent<LocalPlayerUI>();
            ui.isPrimaryUI = true;
            ui.entityPlayer = player;
            gui.gameObject.AddComponent<GUIWindowManager>();
            Node(gui, "NGUI Camera/XUi").gameObject.AddComponent<XUi>();
            Node(gui, "NGUI Camera/XUi/StackPanels/Center/mapArea");

            if (ConnectionManager.Instance == null)
                new GameObject("ConnectionManager").AddComponent<ConnectionManager>();
            World world = new World();
            world.AddPlayer(player);
            GameManager.Instance.StartGame(world);
            return player;
        }

        /// <summary>The device: the headset's or a controller's pose in the play space.</summary>
        public static void Pose(SteamVR_Input_Sources source, Vector3 position, float yaw = 0f) =>
            SteamVR_Actions.default_Pose.SetPose(source, position, Quaternion.Euler(0f, yaw, 0f), Vector3.zero);

        /// <summary>A controller button pressed for one frame, then released for one.</summary>
        public static void Press(SteamVR_Action_Boolean action)
        {
            action.SetState(SteamVR_Input_Sources.RightHand, true);
            EngineLoop.RunFrame();
            action.SetState(SteamVR_Input_Sources.RightHand, false);
            EngineLoop.RunFrame();
        }

        /// <summary>The transform at path under parent, created with its missing parents.</summary>
        public static Transform Node(Transform parent, string path)
        {
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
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
