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
            // The mod folder is installed in the game's Mods folder.
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mods"), Path.Combine(gameRoot, "Mods"));

            // The game's first scene: its UI root, event system and game manager are up before the loader runs.
            new GameObject("UIRoot");
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();

            // BepInEx's chainloader: one persistent manager object holding the plug-ins.
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.AddComponent<_fenneTo.fenneTo>();

            // The game loads its mods from its install folder's Mods (after BepInEx loaded the plug-in).
            Application.dataPath = Path.Combine(gameRoot, "7DaysToDie_Data");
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
            world.AddPlayer(player);
            gameManager.StartGame(world);
            RunFrames(60);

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
