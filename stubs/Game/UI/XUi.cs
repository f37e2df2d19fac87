// Stand-in for the game's XUi window system: controller trees with ids, window groups opened and closed by the player UI's window manager.
using System.Collections.Generic;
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

    // The game's own windows (not the mod's XML) that the plug-in opens.
    void Awake()
    {
        RadialWindow = (XUiC_Radial)AddWindowGroup(new XUiWindowGroup("radial", new XUiC_Radial())).Controller;
        AddWindowGroup(new XUiWindowGroup(XUiC_MessageBoxWindowGroup.ID, new XUiC_MessageBoxWindowGroup()));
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
