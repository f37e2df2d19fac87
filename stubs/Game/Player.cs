// Stand-in for the game's local player control: vp_ first-person controller and camera, the move controller driving the player each frame, movement input, and the player's bound actions with the game's default bindings.
using System;
using InControl;
using UnityEngine;

public class MovementInput
{
    public float moveForward;
    public float moveStrafe;
    public bool running;
    public bool lastInputController;
}

public class vp_Spring
{
    public Vector3 State;
    public Vector3 RestState;

    public void AddForce(Vector3 _force) { State += _force; }
    /// <summary>
    /// Halves the offset from RestState on each call and keeps no velocity, so a push of 1 decays
    /// to 0.5, then 0.25, and so on. The game's vp_Spring carries a velocity that is driven by
    /// stiffness and damping.
    /// </summary>
    public void FixedUpdate() { State = RestState + (State - RestState) * 0.5f; }
}

public class vp_FPController : MonoBehaviour
{
    public Vector3 SmoothPosition;

    void Awake() { SmoothPosition = transform.position; }

    public void SetPosition(Vector3 _position)
    {
        SmoothPosition = _position;
        transform.position = _position;
    }
}

public class vp_FPCamera : MonoBehaviour
{
    public vp_Spring m_PositionSpring = new vp_Spring();
    public vp_Spring m_PositionSpring2 = new vp_Spring();
    public vp_Spring m_RotationSpring = new vp_Spring();
    public float BobRate = 0.9f;
    public float BobAmplitude = 0.05f;
    public float bobTime;

    public void LateUpdate()
    {
        Vector3 before = m_PositionSpring.State + m_PositionSpring2.State;
        UpdateBob();
        m_PositionSpring.FixedUpdate();
        m_PositionSpring2.FixedUpdate();
        transform.localPosition += m_PositionSpring.State + m_PositionSpring2.State - before;
    }

    public void UpdateBob()
    {
        bobTime += Time.deltaTime * BobRate;
        m_PositionSpring.AddForce(new Vector3(0f, Mathf.Sin(bobTime * Mathf.PI * 2f) * BobAmplitude, 0f));
    }
}

public class LocalPlayerCamera : MonoBehaviour
{
    public event Action<LocalPlayerCamera> PreRender;

    public void OnPreRender() { PreRender?.Invoke(this); }
}

public class PlayerActionsGUI : PlayerActionSet
{
    public PlayerAction DPad_Up, DPad_Down, DPad_Left, DPad_Right;

    public PlayerActionsGUI()
    {
        DPad_Up = PlayerActionsLocal.Bind("DPad_Up", this, new KeyBindingSource(Key.W));
        DPad_Down = PlayerActionsLocal.Bind("DPad_Down", this, new KeyBindingSource(Key.S));
        DPad_Left = PlayerActionsLocal.Bind("DPad_Left", this, new KeyBindingSource(Key.A));
        DPad_Right = PlayerActionsLocal.Bind("DPad_Right", this, new KeyBindingSource(Key.D));
    }
}

public class PlayerActionsPermanent : PlayerActionSet
{
    public PlayerAction Activate, Inventory, Map, PushToTalk, Reload, ToggleFlashlight;

    public PlayerActionsPermanent()
    {
        Activate = PlayerActionsLocal.Bind("Activate", this, new KeyBindingSource(Key.E));
        Inventory = PlayerActionsLocal.Bind("Inventory", this, new KeyBindingSource(Key.Tab));
        Map = PlayerActionsLocal.Bind("Map", this, new KeyBindingSource(Key.M));
        PushToTalk = PlayerActionsLocal.Bind("PushToTalk", this, new KeyBindingSource(Key.V));
        Reload = PlayerActionsLocal.Bind("Reload", this, new KeyBindingSource(Key.R));
        ToggleFlashlight = PlayerActionsLocal.Bind("ToggleFlashlight", this, new KeyBindingSource(Key.F));
    }
}

public class PlayerActionsVehicle : PlayerActionSet
{
    public PlayerAction Activate, HonkHorn, Hop, ToggleFlashlight;

    public PlayerActionsVehicle()
    {
        Activate = PlayerActionsLocal.Bind("Activate", this, new KeyBindingSource(Key.E));
        HonkHorn = PlayerActionsLocal.Bind("HonkHorn", this, new KeyBindingSource(Key.X));
        Hop = PlayerActionsLocal.Bind("Hop", this, new KeyBindingSource(Key.Space));
        ToggleFlashlight = PlayerActionsLocal.Bind("ToggleFlashlight", this, new KeyBindingSource(Key.F));
    }
}

public class PlayerActionsLocal : PlayerActionSet
{
    public PlayerAction MoveForward, MoveBack, MoveLeft, MoveRight, Jump, Crouch, ToggleCrouch, Run;
    public PlayerAction Primary, Secondary, Reload, Activate, Menu, ScrollUp, ScrollDown;
    public PlayerTwoAxisAction Look = new PlayerTwoAxisAction();
    public PlayerActionsGUI GUIActions = new PlayerActionsGUI();
    public PlayerActionsPermanent PermanentActions = new PlayerActionsPermanent();
    public PlayerActionsVehicle VehicleActions = new PlayerActionsVehicle();

    public static PlayerAction Bind(string _name, PlayerActionSet _owner, BindingSource _keyboardBinding, BindingSource _controllerBinding = null)
    {
        var action = new PlayerAction(_name, _owner);
        action.AddDefaultBinding(_keyboardBinding);
        if (_controllerBinding != null) action.AddDefaultBinding(_controllerBinding);
        return action;
    }

    public PlayerActionsLocal()
    {
        MoveForward = Bind("Forward", this, new KeyBindingSource(Key.W));
        MoveBack = Bind("Back", this, new KeyBindingSource(Key.S));
        MoveLeft = Bind("Left", this, new KeyBindingSource(Key.A));
        MoveRight = Bind("Right", this, new KeyBindingSource(Key.D));
        Jump = Bind("Jump", this, new KeyBindingSource(Key.Space));
        Crouch = Bind("Crouch", this, new KeyBindingSource(Key.LeftControl));
        ToggleCrouch = Bind("ToggleCrouch", this, new KeyBindingSource(Key.C));
        Run = Bind("Run", this, new KeyBindingSource(Key.LeftShift));
        Primary = Bind("Primary", this, new MouseBindingSource(InControl.Mouse.LeftButton));
        Secondary = Bind("Secondary", this, new MouseBindingSource(InControl.Mouse.RightButton));
        Reload = Bind("Reload", this, new KeyBindingSource(Key.R), new DeviceBindingSource(InputControlType.Action3));
        Activate = Bind("Activate", this, new KeyBindingSource(Key.E), new DeviceBindingSource(InputControlType.Action3));
        Menu = Bind("Menu", this, new KeyBindingSource(Key.Escape));
        ScrollUp = Bind("ScrollUp", this, new MouseBindingSource(InControl.Mouse.PositiveScrollWheel));
        ScrollDown = Bind("ScrollDown", this, new MouseBindingSource(InControl.Mouse.NegativeScrollWheel));
    }
}

public class PlayerMoveController : MonoBehaviour
{
    public PlayerActionsLocal playerInput;
    public EntityPlayerLocal entityPlayerLocal;

    void Awake()
    {
        playerInput = Platform.PlatformManager.NativePlatform.Input.PrimaryPlayer;
        entityPlayerLocal = GetComponent<EntityPlayerLocal>();
    }

    public void Update()
    {
        if (entityPlayerLocal == null || GameManager.Instance == null || GameManager.Instance.gamePaused) return;
        entityPlayerLocal.MoveByInput();
    }
}

namespace Platform
{
    public class PlayerInputManager
    {
        public PlayerActionsLocal PrimaryPlayer = new PlayerActionsLocal();
    }

    public class PlatformInstance
    {
        public PlayerInputManager Input = new PlayerInputManager();
    }

    public static class PlatformManager
    {
        public static readonly PlatformInstance NativePlatform = new PlatformInstance();
    }
}
