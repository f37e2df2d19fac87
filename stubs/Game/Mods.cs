// Stand-in for the game's mod loading and XML patching: ModManager reading Mods/*/ModInfo.xml, Mod loading its assemblies, XmlPatcher applying a mod's XPath patches, DataLoader asset ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;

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
    public static string ModsBasePathLegacy;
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

public class XmlFile
{
    public XDocument XmlDoc;
    public string Filename;

    public XmlFile(XDocument _doc, string _filename)
    {
        XmlDoc = _doc;
        Filename = _filename;
    }
}

public static class XmlPatchMethods
{
    public static int InsertBeforeByXPath(XmlFile _targetFile, string _xpath, XElement _patchSourceElement, XmlFile _patchFile, Mod _patchingMod)
    {
        List<XElement> targets = _targetFile.XmlDoc.XPathSelectElements(_xpath).ToList();
        foreach (XElement target in targets) target.AddBeforeSelf(_patchSourceElement.Elements().Select(e => new XElement(e)));
        return targets.Count;
    }

    public static int InsertAfterByXPath(XmlFile _targetFile, string _xpath, XElement _patchSourceElement, XmlFile _patchFile, Mod _patchingMod)
    {
        List<XElement> targets = _targetFile.XmlDoc.XPathSelectElements(_xpath).ToList();
        foreach (XElement target in targets) target.AddAfterSelf(_patchSourceElement.Elements().Select(e => new XElement(e)));
        return targets.Count;
    }

    public static int AppendByXPath(XmlFile _targetFile, string _xpath, XElement _patchSourceElement, XmlFile _patchFile, Mod _patchingMod)
    {
        List<XElement> targets = _targetFile.XmlDoc.XPathSelectElements(_xpath).ToList();
        foreach (XElement target in targets) target.Add(_patchSourceElement.Elements().Select(e => new XElement(e)));
        return targets.Count;
    }

    public static int RemoveByXPath(XmlFile _targetFile, string _xpath, XmlFile _patchFile, Mod _patchingMod)
    {
        List<XElement> targets = _targetFile.XmlDoc.XPathSelectElements(_xpath).ToList();
        foreach (XElement target in targets) target.Remove();
        return targets.Count;
    }
}

public static class XmlPatcher
{
    public static bool PatchXml(XmlFile _xmlFile, XmlFile _patchFile, Mod _patchingMod)
    {
        bool allApplied = true;
        foreach (XElement patch in _patchFile.XmlDoc.Root.Elements().ToList())
        {
            string xpath = patch.Attribute("xpath")?.Value;
            if (xpath == null) continue;
            int count;
            switch (patch.Name.LocalName)
            {
                case "insertBefore": count = XmlPatchMethods.InsertBeforeByXPath(_xmlFile, xpath, patch, _patchFile, _patchingMod); break;
                case "insertAfter": count = XmlPatchMethods.InsertAfterByXPath(_xmlFile, xpath, patch, _patchFile, _patchingMod); break;
                case "append": count = XmlPatchMethods.AppendByXPath(_xmlFile, xpath, patch, _patchFile, _patchingMod); break;
                case "remove": count = XmlPatchMethods.RemoveByXPath(_xmlFile, xpath, _patchFile, _patchingMod); break;
                default: count = 0; break;
            }
            allApplied &= count > 0;
        }
        return allApplied;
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
