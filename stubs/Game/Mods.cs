// Stand-in for the game's mod loading and XML patching: ModManager, Mod, XmlPatcher, DataLoader.
using System.Collections.Generic;
using System.Xml.Linq;

public class Mod
{
}

public class ModManager
{
}

public class XmlFile
{
}

public static class XmlPatcher
{
}

public static class XmlPatchMethods
{
}

public static class DataLoader
{
    public class DataPathIdentifier { }
}
