// The host's part: what BepInEx, the engine and the game do to load the plug-in and run it.
using System;
using System.IO;
using BepInEx;
using UnityEngine;

namespace fenneTo.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The game folder: BepInEx keeps its settings under BepInEx/config.
            string gameRoot = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
            Paths.GameRootPath = gameRoot;
            Paths.ConfigPath = Path.Combine(gameRoot, "BepInEx", "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            Console.WriteLine("Game folder: " + gameRoot);
            // The engine's data folder beside the game's Mods folder.
            Application.dataPath = Path.Combine(gameRoot, "7DaysToDie_Data");
            // The mod folder is installed in the game's Mods folder.
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mods"), Path.Combine(gameRoot, "Mods"));

            // The game's first scene: its NGUI root (panel, camera, soft cursor), event system and game manager are up before the loader runs.
            GameObject uiRoot = new GameObject("UIRoot");
            uiRoot.transform.localScale = Vector3.one * (2f / Screen.height);
            uiRoot.AddComponent<UIPanel>();
            uiRoot.AddComponent<Camera>();
            new GameObject("SoftCursor").transform.SetParent(uiRoot.transform, false);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();

            // BepInEx's chainloader: one persistent manager object holding the plug-ins.
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.AddComponent<_fenneTo.fenneTo>();

            // The game loads its mods from its install folder's Mods (after BepInEx loaded the plug-in).
            ModManager.LoadMods();

            Console.WriteLine("-- main menu");
            RunFrames(30);

            // The player opens the video options.
            XUiC_OptionsVideo video = new XUiC_OptionsVideo();
            video.OnOpen();
            Console.WriteLine("Video options editable: v-sync " + video.comboVSync.enabled + ", anti-aliasing " + video.comboAntiAliasing.enabled + ", reflections " + video.comboReflectionQuality.enabled
                + ", motion blur " + video.comboMotionBlur.enabled + ", object quality " + video.comboObjectQuality.enabled + ", upscaler " + video.comboUpscalerMode.enabled);

            // The game starts a world with one local player.
            Console.WriteLine("-- game");
            World world = new World();
            EntityPlayerLocal player = new GameObject("Player").AddComponent<EntityPlayerLocal>();
            player.entityId = 171;
            player.entityName = "Player";
            player.cameraTransform = new GameObject("Camera").transform;
            player.cameraTransform.SetParent(player.transform, false);
            player.cameraTransform.gameObject.AddComponent<Camera>();
            // As the game builds its local player: model, controllers, screen effects on the eye camera.
            player.emodel = player.gameObject.AddComponent<EModelSDCS>();
            player.gameObject.AddComponent<vp_FPController>();
            player.gameObject.AddComponent<PlayerMoveController>();
            player.ScreenEffectManager = player.cameraTransform.gameObject.AddComponent<ScreenEffects>();
            world.AddPlayer(player);
            gameManager.StartGame(world);
            RunFrames(60);

            // In play (cursor hidden) the player presses and releases the controller's jump button.
            Cursor.visible = false;
            WindowsInput.InputSimulator.Sent.Clear();
            Valve.VR.SteamVR_Actions.main_jumpAction.SetState(Valve.VR.SteamVR_Input_Sources.RightHand, true);
            RunFrames(1);
            Valve.VR.SteamVR_Actions.main_jumpAction.SetState(Valve.VR.SteamVR_Input_Sources.RightHand, false);
            RunFrames(1);
            Console.WriteLine("Simulated input for jump: [" + string.Join(", ", WindowsInput.InputSimulator.Sent) + "]");

            // The player opens Options in the game's menu UI, presses the VR button, changes a setting and applies it.
            Console.WriteLine("-- options");
            GameObject gui = new GameObject("GUI(Menu)");
            gui.transform.SetParent(GameObject.Find("UIRoot").transform, false);
            LocalPlayerUI menu = gui.AddComponent<LocalPlayerUI>();
            new GameObject("XUi").AddComponent<XUi>().transform.SetParent(gui.transform, false);
            RunFrames(1);
            menu.windowManager.Open(XUiC_OptionsMenu.ID, true, false, true);
            ((XUiC_SimpleButton)menu.xui.GetWindow("optionsMenu").Controller.GetChildById("btnVROptions")).Press(0);
            XUiController vrOptions = menu.xui.GetWindow("7DVROptions").Controller;
            Console.WriteLine("VR options open: " + menu.windowManager.IsWindowOpen("7DVROptions") + ", turn mode " + vrOptions.GetChildById("TurnMode").GetChildByType<XUiC_ComboBoxList<string>>().Value);
            vrOptions.GetChildById("TurnMode").GetChildByType<XUiC_ComboBoxList<string>>().ChangeValue("Smooth");
            ((XUiC_SimpleButton)vrOptions.GetChildById("btnApply")).Press(0);
            Console.WriteLine("Saved: " + Array.Find(File.ReadAllLines(Path.Combine(Paths.ConfigPath, "org.bepinex.plugins.fenneTo.cfg")), l => l.StartsWith("TurnMode")));

            Console.WriteLine("-- exit");
            return 0;
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        private static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }
    }
}
