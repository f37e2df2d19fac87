// Stand-in for the game's XML patcher: applies a mod's XPath patches to the game's XML files.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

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
        // Only insertBefore, insertAfter, append and remove are applied in this stub; the game
        // also handles other patch elements such as set, setattribute or removeattribute, which
        // here change nothing and make the result false.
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
