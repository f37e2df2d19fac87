// Stand-in for the game's XUi window controllers the plug-in opens or patches: options menu, map, toolbelt, radial, message box, container controls.
using System;
using UnityEngine;

public class XUiC_OptionsMenu : XUiController
{
    public static string ID = "";

    public override void Init()
    {
        base.Init();
        ID = WindowGroup.ID;
    }
}

public class XUiC_MapArea : XUiController
{
    public Vector2 mapMiddlePos = new Vector2(0.5f, 0.5f);
    public Vector2 mapPos;
    public Vector2 mapBGPos;
    public float mapScale = 1f;
    public XUiV_Texture xuiTexture;
    Vector3 lastMousePosition;

    public override void Init()
    {
        base.Init();
        xuiTexture = GetChildById("mapViewTexture")?.ViewComponent as XUiV_Texture;
    }

    public override void OnOpen()
    {
        base.OnOpen();
        lastMousePosition = Input.mousePosition;
        positionMap();
    }

    public override void OnClose()
    {
        base.OnClose();
    }

    // While the map is open and the left mouse button held, the mouse's movement drags the map.
    public override void Update(float _dt)
    {
        base.Update(_dt);
        Vector3 mouse = Input.mousePosition;
        if (Input.GetMouseButton(0)) onMapDragged(new Vector2(mouse.x - lastMousePosition.x, mouse.y - lastMousePosition.y));
        lastMousePosition = mouse;
    }

    // Lower-left corner of the shown part of the map (map units 0..1) around its middle at the current scale.
    public void positionMap()
    {
        mapPos = new Vector2(mapMiddlePos.x - mapScale * 0.5f, mapMiddlePos.y - mapScale * 0.5f);
        mapBGPos = mapPos;
    }

    // The player drags the map with the mouse (pixels): the map follows, a texture's width being the shown width.
    public void onMapDragged(Vector2 _mousePositionDelta)
    {
        mapMiddlePos = new Vector2(mapMiddlePos.x - _mousePositionDelta.x / xuiTexture.Size.x * mapScale, mapMiddlePos.y - _mousePositionDelta.y / xuiTexture.Size.y * mapScale);
        positionMap();
    }

    public void OnPreRender(LocalPlayerCamera _localPlayerCamera)
    {
        Shader.SetGlobalVector("_MainMapPosAndScale", new Vector4(mapPos.x, mapPos.y, mapScale, mapScale));
        Shader.SetGlobalVector("_MainMapBGPosAndScale", new Vector4(mapBGPos.x, mapBGPos.y, mapScale, mapScale));
    }
}

public class XUiC_ToolbeltWindow : XUiController
{
    // The toolbelt is hidden while the player sits on something (a vehicle seat).
    public override void Update(float _dt)
    {
        base.Update(_dt);
        EntityPlayerLocal player = xui?.playerUI?.entityPlayer;
        if (player != null && ViewComponent != null) ViewComponent.IsVisible = player.AttachedToEntity == null;
    }
}

public class XUiC_Radial : XUiController
{
    public EntityPlayerLocal activatableItemsOwner;

    public void Open() => xui.playerUI.windowManager.Open(windowGroup.ID, true, false, true);

    // The radial lists the activatable items (lights and the like) of this player.
    public void SetActivatableItemData(EntityPlayerLocal _epl) => activatableItemsOwner = _epl;
}

public class XUiC_MessageBoxWindowGroup : XUiController
{
    public static string ID = "messageBox";
    public string Title = "";
    public string Text = "";
    Action onOk;

    public static void ShowUrlConfirmationDialog(XUi _xui, string _url, bool _modal, Func<string, bool> _customOpenUrlFunction, string _title, string _text, string _displayUrl)
    {
        XUiC_MessageBoxWindowGroup box = _xui.WindowGroups.Find(wg => wg.ID == ID).Controller as XUiC_MessageBoxWindowGroup;
        box.Title = _title ?? "";
        box.Text = _text ?? _displayUrl ?? _url;
        box.onOk = () =>
        {
            if (_customOpenUrlFunction != null) _customOpenUrlFunction(_url);
            else Application.OpenURL(_url);
        };
        _xui.playerUI.windowManager.Open(ID, _modal, false, false);
    }

    // The player's "Yes": closes the box, then runs its action.
    public void Confirm()
    {
        xui.playerUI.windowManager.Close(ID);
        onOk?.Invoke();
    }
}

public class XUiC_ContainerStandardControls : XUiController
{
    public Action<XUiC_ContainerStandardControls> UpdateLockedSlotStates;

    // Moving the items themselves is the game's inventory work; the controls first let the
    // window (and mods such as slot locking) refresh the locked slots.
    public void MoveFillAndSmart()
    {
        UpdateLockedSlotStates?.Invoke(this);
    }
}
