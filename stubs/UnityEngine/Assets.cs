// Stand-in for UnityEngine's asset access: Resources and AssetBundle (blank placeholders named as asked).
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

        public static AssetBundle LoadFromFile(string path) =>
            File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;

        // Prefabs and other engine assets are not written here: each asset asked for is a blank one of that name.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (loaded.TryGetValue(name, out var o) && o is T t && t) return t;
            if (typeof(T) == typeof(GameObject))
            {
                var go = new GameObject(name) { inScene = false };
                GameObject.registry.Remove(go);
                t = (T)(Object)go;
            }
            else
            {
                t = (T)(typeof(T).GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(typeof(T), true) : FormatterServices.GetUninitializedObject(typeof(T)));
                t.name = name;
            }
            loaded[name] = t;
            Resources.assets.Add(t);
            return t;
        }
    }
}
