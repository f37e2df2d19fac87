// Stand-in for the game's XUi window system: windows built from the game's and the mods' XUi XML (controllers by class name), controller trees with ids, window groups opened and closed by the player UI's window manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;

public delegate void XUiEvent_OnPressEventHandler(XUiController _sender, int _mouseButton);
public delegate void XUiEvent_GenericValueChangedEventHandler(XUiController _sender);

public class XUi : MonoBehaviour
{
    public List<XUiWindowGroup> WindowGroups = new List<XUiWindowGroup>();
    public List<XUiV_Window> windows = new List<XUiV_Window>();
    public XUiC_Radial RadialWindow;
    public AudioClip uiClickSound, uiScrollSound;
    public float uiClickVolume = 1f, uiScrollVolume = 1f;
    LocalPlayerUI mPlayerUI;

    public LocalPlayerUI playerUI
    {
        get
        {
            for (Transform t = transform; mPlayerUI == null && t != null; t = t.parent)
                mPlayerUI = t.GetComponent<LocalPlayerUI>();
            return mPlayerUI;
        }
        set => mPlayerUI = value;
    }

    // The game's XML for its windows the mods patch (here only the options menu); the rest it builds in code.
    const string GameWindowsXml = "<windows><window name='optionsMenu' controller='OptionsMenu'><grid><mainmenubutton name='btnProfiles' controller='SimpleButton'/></grid></window></windows>";
    const string GameXuiXml = "<xui><ruleset name='default'><window_group name='optionsMenu'><window name='optionsMenu'/></window_group></ruleset></xui>";
    static readonly Dictionary<string, Type> controllerTypes = new Dictionary<string, Type>();

    void Awake()
    {
        RadialWindow = (XUiC_Radial)AddWindowGroup(new XUiWindowGroup("radial", new XUiC_Radial())).Controller;
        AddWindowGroup(new XUiWindowGroup(XUiC_MessageBoxWindowGroup.ID, new XUiC_MessageBoxWindowGroup()));
    }

    // On its first frame (the mods are loaded by then), each loaded mod's Config/XUi files patch the game's XML
    // (in load order); then every window group is built and initialised.
    void Start()
    {
        XDocument windowsXml = Patched("windows.xml", GameWindowsXml), xuiXml = Patched("xui.xml", GameXuiXml);
        foreach (XElement group in xuiXml.Root.Descendants("window_group"))
        {
            XUiController root = NewController(group);
            foreach (XElement w in group.Elements("window"))
                root.AddChild(Build(windowsXml.Root.Elements("window").First(e => (string)e.Attribute("name") == (string)w.Attribute("name"))));
            AddWindowGroup(new XUiWindowGroup((string)group.Attribute("name"), root));
        }
    }

    static XDocument Patched(string _name, string _gameXml)
    {
        XmlFile file = new XmlFile(XDocument.Parse(_gameXml), _name);
        foreach (Mod mod in ModManager.loadedMods.list)
        {
            string patchPath = Path.Combine(mod.Path, "Config", "XUi", _name);
            if (File.Exists(patchPath)) XmlPatcher.PatchXml(file, new XmlFile(XDocument.Load(patchPath), patchPath), mod);
        }
        return file.XmlDoc;
    }

    // An element becomes a controller (its class, or a plain one) whose view carries the element's name as id; a button shows its caption.
    static XUiController Build(XElement _e)
    {
        XUiController c = NewController(_e);
        string id = (string)_e.Attribute("name");
        c.ViewComponent = _e.Name == "window" ? new XUiV_Window(id) : new XUiView(id);
        if (c is XUiC_ComboBoxList<string> list && _e.Attribute("values") != null) list.Elements.AddRange(((string)_e.Attribute("values")).Split(','));
        if (c is XUiC_SimpleButton button) button.Label = (string)_e.Attribute("caption") ?? "";
        foreach (XElement child in _e.Elements()) c.AddChild(Build(child));
        return c;
    }

    // The controller class named in the XML, with or without its "XUiC_" prefix, from any loaded assembly; a generic list box holds strings.
    static XUiController NewController(XElement _e)
    {
        string name = (string)_e.Attribute("controller");
        if (name == null) return new XUiController();
        if (!controllerTypes.TryGetValue(name, out Type type))
        {
            type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(LoadableTypes)
                .FirstOrDefault(t => typeof(XUiController).IsAssignableFrom(t) && !t.IsAbstract && (t.Name.Split('`')[0] == name || t.Name.Split('`')[0] == "XUiC_" + name))
                ?? throw new InvalidOperationException("XUi controller class not found: " + name);
            controllerTypes[name] = type = type.IsGenericTypeDefinition ? type.MakeGenericType(typeof(string)) : type;
        }
        return (XUiController)Activator.CreateInstance(type);
    }

    static IEnumerable<Type> LoadableTypes(Assembly _a)
    {
        try { return _a.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
    }

    void Update()
    {
        foreach (XUiWindowGroup wg in WindowGroups.ToArray())
            if (wg.Controller.IsOpen) wg.Controller.Update(Time.deltaTime);
    }

    // Binds a built controller tree to this XUi, collects its windows and runs Init once.
    public XUiWindowGroup AddWindowGroup(XUiWindowGroup _wg)
    {
        WindowGroups.Add(_wg);
        _wg.Controller.Attach(this, _wg);
        _wg.Controller.Init();
        return _wg;
    }

    public XUiV_Window GetWindow(string _name) => windows.Find(w => w.ID == _name);

    public void PlayMenuScrollSound() => Audio.Manager.PlayXUiSound(uiScrollSound, uiScrollVolume);

    // Window layout lives under "StackPanels"; recentering puts it back on the screen centre.
    public void RecenterWindowGroup(XUiWindowGroup _wg, bool _forceImmediate)
    {
        Transform stackPanels = transform.Find("StackPanels");
        if (stackPanels != null) stackPanels.localPosition = Vector3.zero;
    }

    // Screen rectangle (pixels, origin bottom left) covered by the widgets under _t; NGUI's
    // UIRoot space is pixels around the screen centre.
    public Bounds GetXUIWindowScreenBounds(Transform _t, bool _includeInactive)
    {
        Transform root = transform.root;
        Vector3 centre = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in _t.GetComponentsInChildren<UIWidget>(_includeInactive))
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 p = root.InverseTransformPoint(corner) + centre;
                p.z = 0f;
                min = any ? Vector3.Min(min, p) : p;
                max = any ? Vector3.Max(max, p) : p;
                any = true;
            }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}

public class LocalPlayerUI : MonoBehaviour
{
    public static List<LocalPlayerUI> playerUIs = new List<LocalPlayerUI>();
    public bool isPrimaryUI;
    public EntityPlayerLocal entityPlayer;
    public PlayerActionsLocal playerInput => Platform.PlatformManager.NativePlatform.Input.PrimaryPlayer;
    XUi mXUi;
    GUIWindowManager mWindowManager;

    public XUi xui => mXUi != null ? mXUi : (mXUi = GetComponentInChildren<XUi>());

    public GUIWindowManager windowManager
    {
        get
        {
            if (mWindowManager == null) mWindowManager = GetComponent<GUIWindowManager>();
            if (mWindowManager == null) mWindowManager = gameObject.AddComponent<GUIWindowManager>();
            return mWindowManager;
        }
    }

    void Awake() => playerUIs.Add(this);
    void OnDestroy() => playerUIs.Remove(this);

    public static LocalPlayerUI GetUIForPrimaryPlayer() => playerUIs.Find(ui => ui.isPrimaryUI);
    public static LocalPlayerUI GetUIForPlayer(EntityPlayerLocal _player) => playerUIs.Find(ui => ui.entityPlayer == _player);
}

// Opens and closes the XUi window groups of the LocalPlayerUI on the same object, by id.
public class GUIWindowManager : MonoBehaviour
{
    public bool inputActive;

    XUiWindowGroup Find(string _windowName)
    {
        XUi xui = GetComponent<LocalPlayerUI>()?.xui;
        return xui == null ? null : xui.WindowGroups.Find(wg => wg.ID == _windowName);
    }

    public void Open(string _windowName, bool _bModal, bool _bIsNotEscClosable, bool _bCloseAllOpenWindows)
    {
        XUiWindowGroup wg = Find(_windowName);
        if (wg == null || wg.Controller.IsOpen) return;
        if (_bCloseAllOpenWindows)
            foreach (XUiWindowGroup other in wg.Controller.xui.WindowGroups.ToArray())
                if (other.Controller.IsOpen) Close(other.ID);
        wg.Controller.OnOpen();
    }

    public void Close(string _windowName)
    {
        XUiWindowGroup wg = Find(_windowName);
        if (wg != null && wg.Controller.IsOpen) wg.Controller.OnClose();
    }

    public bool IsWindowOpen(string _windowName) => Find(_windowName)?.Controller.IsOpen == true;

    // True while a text input has the keyboard focus.
    public bool IsInputActive() => inputActive;
}

public class XUiWindowGroup
{
    public string ID;
    public XUiController Controller;
    public string openWindowOnEsc = "";

    public XUiWindowGroup(string _id, XUiController _controller)
    {
        ID = _id;
        Controller = _controller;
    }
}

public class XUiController
{
    public XUi xui;
    public XUiWindowGroup windowGroup;
    public XUiController Parent;
    public List<XUiController> Children = new List<XUiController>();
    public bool IsOpen;
    XUiView viewComponent;

    public XUiWindowGroup WindowGroup => windowGroup;

    public XUiView ViewComponent
    {
        get => viewComponent;
        set
        {
            viewComponent = value;
            if (value != null) value.Controller = this;
        }
    }

    public T AddChild<T>(T _child) where T : XUiController
    {
        _child.Parent = this;
        Children.Add(_child);
        if (xui != null) _child.Attach(xui, windowGroup);
        return _child;
    }

    internal void Attach(XUi _xui, XUiWindowGroup _wg)
    {
        xui = _xui;
        windowGroup = _wg;
        if (viewComponent is XUiV_Window window && !_xui.windows.Contains(window)) _xui.windows.Add(window);
        foreach (XUiController child in Children) child.Attach(_xui, _wg);
    }

    // Searches this controller and its subtree, depth first.
    public XUiController GetChildById(string _id)
    {
        if (viewComponent != null && viewComponent.ID == _id) return this;
        foreach (XUiController child in Children)
        {
            XUiController found = child.GetChildById(_id);
            if (found != null) return found;
        }
        return null;
    }

    public T GetChildByType<T>() where T : XUiController
    {
        if (this is T self) return self;
        foreach (XUiController child in Children)
        {
            T found = child.GetChildByType<T>();
            if (found != null) return found;
        }
        return null;
    }

    public virtual void Init()
    {
        foreach (XUiController child in Children) child.Init();
    }

    public virtual void OnOpen()
    {
        IsOpen = true;
        foreach (XUiController child in Children) child.OnOpen();
    }

    public virtual void OnClose()
    {
        IsOpen = false;
        foreach (XUiController child in Children) child.OnClose();
    }

    public virtual void Update(float _dt)
    {
        foreach (XUiController child in Children) child.Update(_dt);
    }
}

public class XUiView
{
    public string ID;
    public XUiController Controller;
    public Vector2 Size;
    public bool IsVisible = true;

    public XUiView(string _id) { ID = _id; }
}

public class XUiV_Window : XUiView
{
    public UIPanel Panel;

    public XUiV_Window(string _id) : base(_id) { }
}

public class XUiV_Texture : XUiView
{
    public XUiV_Texture(string _id) : base(_id) { }
}
