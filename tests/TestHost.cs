using System;
using System.IO;
using BepInEx;
using UnityEngine;

namespace fenneTo.Tests
{
    /// <summary>
    /// Plays the loader's and the game's part around the plug-in. Each start runs in its own
    /// AppDomain (see Isolated), so its statics and Harmony patches do not reach other tests.
    /// </summary>
    public class TestHost : MarshalByRefObject
    {
        public static string NewGameFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "fenneTo-game-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
            return root;
        }

        public static string PluginConfigPath(string gameRoot) => Path.Combine(gameRoot, "BepInEx", "config", "org.bepinex.plugins.fenneTo.cfg");

        /// <summary>
        /// Starts the plug-in in the game's first scene (the engine's data folder; NGUI's root with its panel, camera and soft cursor; event system; game manager), with
        /// the given global settings written to its .cfg first, as a player would have saved them.
        /// </summary>
        public void Start(string gameRoot, bool modEnabled, bool vrPlayer)
        {
            File.WriteAllText(PluginConfigPath(gameRoot), "[_Global]\nModEnabled = " + modEnabled.ToString().ToLower() + "\nVRPlayer = " + vrPlayer.ToString().ToLower() + "\n");
            Paths.GameRootPath = gameRoot;
            Paths.ConfigPath = Path.Combine(gameRoot, "BepInEx", "config");
            Application.dataPath = Path.Combine(gameRoot, "7DaysToDie_Data");
            GameObject uiRoot = new GameObject("UIRoot");
            uiRoot.transform.localScale = Vector3.one * (2f / Screen.height);
            uiRoot.AddComponent<UIPanel>();
            uiRoot.AddComponent<Camera>();
            new GameObject("SoftCursor").transform.SetParent(uiRoot.transform, false);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            new GameObject("GameManager").AddComponent<GameManager>();
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.AddComponent<_fenneTo.fenneTo>();
            RunFrames(3);
        }

        public void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        /// <summary>What the scene shows while the next frame renders.</summary>
        public string Rendered(Func<string> shown)
        {
            string rendered = null;
            Action capture = () => rendered = shown();
            EngineLoop.onRender += capture;
            RunFrames(1);
            EngineLoop.onRender -= capture;
            return rendered;
        }
    }

    /// <summary>
    /// An instance of T created in a new AppDomain, unloaded on Dispose.
    /// </summary>
    public sealed class Isolated<T> : IDisposable where T : MarshalByRefObject
    {
        private readonly AppDomain _domain = AppDomain.CreateDomain("Isolated " + typeof(T).Name, null, AppDomain.CurrentDomain.SetupInformation);

        public T Value { get; }

        public Isolated()
        {
            Value = (T)_domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public void Dispose() => AppDomain.Unload(_domain);
    }
}
