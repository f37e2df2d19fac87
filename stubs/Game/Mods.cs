// Stand-in for the game's mod loading: ModManager reading <game>/Mods/*/ModInfo.xml (and a user mods folder, none here), Mod loading its assemblies, DataLoader asset ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

public class Mod
{
    public string Name;
    public string Author;
    public string Version;
    public string Path;
    public readonly List<Assembly> Assemblies = new List<Assembly>();

    public static Mod LoadFromFolder(string _folder)
    {
        string infoFile = System.IO.Path.Combine(_folder, "ModInfo.xml");
        if (!File.Exists(infoFile)) return null;
        XElement root = XDocument.Load(infoFile).Root;
        XElement info = root.Element("ModInfo") ?? root;
        string Value(string name) => info.Element(name)?.Attribute("value")?.Value;
        return new Mod { Name = Value("Name") ?? System.IO.Path.GetFileName(_folder), Author = Value("Author") ?? "", Version = Value("Version") ?? "", Path = _folder };
    }

    public bool LoadAssemblies()
    {
        foreach (string dll in Directory.GetFiles(Path, "*.dll"))
        {
            string name = AssemblyName.GetAssemblyName(dll).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            Assemblies.Add(loaded ?? Assembly.LoadFrom(dll));
        }
        return true;
    }
}

public static class ModManager
{
    public static string ModsBasePath;
    public static string ModsBasePathLegacy => System.IO.Path.GetFullPath(UnityEngine.Application.dataPath + "/../Mods");
    public static readonly DictionaryList<string, Mod> loadedMods = new DictionaryList<string, Mod>();

    public static void LoadMods()
    {
        loadModsFromFolder(ModsBasePathLegacy);
        loadModsFromFolder(ModsBasePath);
    }

    public static void loadModsFromFolder(string _folder)
    {
        if (_folder == null || !Directory.Exists(_folder)) return;
        foreach (string dir in Directory.GetDirectories(_folder).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
        {
            Mod mod = Mod.LoadFromFolder(dir);
            if (mod != null && !loadedMods.dict.ContainsKey(mod.Name) && mod.LoadAssemblies()) loadedMods.Add(mod.Name, mod);
        }
    }

    public static bool ModLoaded(string _modName)
    {
        return loadedMods.dict.ContainsKey(_modName);
    }
}


public static class DataLoader
{
    public class DataPathIdentifier
    {
        public string AssetName;
        public string BundlePath;
        public bool FromMod;

        public DataPathIdentifier(string _assetName, string _bundlePath = null, bool _fromMod = false)
        {
            AssetName = _assetName;
            BundlePath = _bundlePath;
            FromMod = _fromMod;
        }
    }
}
