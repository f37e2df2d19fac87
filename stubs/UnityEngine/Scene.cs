// Stand-in for UnityEngine.SceneManagement: one active scene, loading destroys what is not kept.
namespace UnityEngine.SceneManagement
{
    public struct Scene { }
    public enum LoadSceneMode { Single, Additive }
    public static class SceneManager { }
}
