// Stand-in for UnityEngine.SceneManagement: one active scene; loading one destroys what is not kept by DontDestroyOnLoad.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects() =>
            GameObject.registry.Where(g => g.inScene && !g.keepOnLoad && g.transform.parent == null).ToArray();
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "" };
        public static Scene GetActiveScene() => active;

        /// <summary>
        /// Unity completes this load next frame; this stub destroys and switches immediately.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var go in active.GetRootGameObjects()) Object.DestroyNow(go);
            active = new Scene { name = sceneName };
        }
    }
}
