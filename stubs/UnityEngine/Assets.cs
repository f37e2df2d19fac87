// Stand-in for UnityEngine's asset access: Resources and AssetBundle (blank placeholders named as asked, or what the host supplied).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        // Loaded assets that are not in the scene (bundle placeholders); FindObjectsOfTypeAll sees them too.
        internal static readonly List<Object> assets = new List<Object>();

        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Object.SceneObjects(false).Concat(assets.Where(a => a)).Concat(assets.OfType<GameObject>().Where(g => g).SelectMany(g => g.components))
                .OfType<T>().Distinct().ToArray();

        public static AsyncOperation UnloadUnusedAssets()
        {
            assets.RemoveAll(a => !a);
            GC.Collect();
            return new AsyncOperation();
        }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> supplied = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        // The engine's asset build is not here: a host may supply an asset of its own under a name (a test's prefab,
        // built under an inactive root so nothing in it wakes), which every bundle then loads in place of a blank one.
        public static void Supply(string name, Object asset)
        {
            if (asset is GameObject prefab)
            {
                foreach (var t in prefab.GetComponentsInChildren<Transform>(true)) { t.gameObject.inScene = false; GameObject.registry.Remove(t.gameObject); }
                prefab.activeSelfField = true;
            }
            supplied[name] = asset;
        }

        public static AssetBundle LoadFromFile(string path) =>
            File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;

        // Prefabs and other engine assets are not written here: each asset asked for is a blank one of that name.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (loaded.TryGetValue(name, out var o) && o is T t && t) return t;
            if (supplied.TryGetValue(name, out o) && o is T s && s) t = s;
            else if (typeof(T) == typeof(GameObject))
            {
                var go = new GameObject(name) { inScene = false };
                GameObject.registry.Remove(go);
                t = (T)(Object)go;
            }
            else
            {
                // Made by its plainest constructor (defaults for its arguments, never a copy of another one).
                var ctor = typeof(T).GetConstructors().Where(c => c.GetParameters().All(p => p.ParameterType != typeof(T))).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
                t = ctor != null ? (T)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray())
                    : (T)FormatterServices.GetUninitializedObject(typeof(T));
                t.name = name;
            }
            loaded[name] = t;
            Resources.assets.Add(t);
            return t;
        }
    }
}
