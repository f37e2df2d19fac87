// Stand-in for the game's entities (players, vehicles, their models): plain objects with the state the plug-in reads and drives; riders sit under their vehicle, a ragdoll lasts its stun.
using System.Collections.Generic;
using UnityEngine;

public enum EnumEntityStunType { None, Kneel }
public enum EnumBodyPartHit { None = 0, Torso = 1, Head = 2 }

public class DataItem<T>
{
    public T Value;
    public DataItem(T _value = default) { Value = _value; }
}

public class Entity : MonoBehaviour
{
    public int entityId;
    public bool isEntityRemote;
    public Vector3 position;
    public Vector3 rotation;
    public bool onGround = true;
    public Transform PhysicsTransform;
    public EModelBase emodel;
    public Entity AttachedToEntity { get; set; }
    public Entity[] attachedEntities = new Entity[4];
    public Transform parentBeforeAttach;
    public int modelLayer;
    public Vector3 lastFramePosition;

    public virtual bool IsDead() { return false; }

    public virtual void SetRotation(Vector3 _rot)
    {
        rotation = _rot;
        if (transform != null) transform.eulerAngles = _rot;
    }

    public Vector3 GetVelocityPerSecond()
    {
        return Time.deltaTime > 0f ? (position - lastFramePosition) / Time.deltaTime : Vector3.zero;
    }

    void LateUpdate() { lastFramePosition = position; }

    public int FindAttachSlot(Entity _entity)
    {
        return System.Array.IndexOf(attachedEntities, _entity);
    }

    public int GetModelLayer() { return modelLayer; }
    public void SetModelLayer(int _layerId)
    {
        modelLayer = _layerId;
        if (emodel == null) return;
        foreach (Transform t in emodel.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = _layerId;
    }

    public virtual void Detach()
    {
        Entity other = AttachedToEntity;
        if (other == null) return;
        int slot = other.FindAttachSlot(this);
        if (slot >= 0) other.attachedEntities[slot] = null;
        if (other is EntityVehicle)
        {
            transform.SetParent(parentBeforeAttach, true);
            position = transform.position + Origin.position;
        }
        AttachedToEntity = null;
    }

    public void SendDetach() { Detach(); }
}

public class EntityStats
{
    public Stat Health = new Stat(100f, 100f);
    public Stat Stamina = new Stat(100f, 100f);
}

public class Stat
{
    public float Value;
    public float Max;
    public Stat(float _value, float _max) { Value = _value; Max = _max; }
}

public class EntityAlive : Entity
{
    public string entityName = "";
    public Inventory inventory;
    public Inventory saveInventory;
    public EntityStats Stats = new EntityStats();
    public bool Crouching;
    public bool aimingGun;
    public DamageResponse lastDamageResponse;

    public int Health { get { return (int)Stats.Health.Value; } set { Stats.Health.Value = value; } }
    public float Stamina { get { return Stats.Stamina.Value; } set { Stats.Stamina.Value = value; } }
    public bool AimingGun { get { return aimingGun; } set { aimingGun = value; } }

    void Awake() { if (inventory == null) inventory = new Inventory(this); }

    public override bool IsDead() { return Health <= 0; }

    public virtual int AttachToEntity(Entity _other, int slot = -1)
    {
        if (_other is EntityVehicle vehicle)
        {
            slot = vehicle.AttachEntityToSelf(this, slot);
            if (slot < 0) return -1;
            AttachedToEntitySlotInfo info = vehicle.GetAttachedToInfo(slot);
            if (info != null && info.bReplaceLocalInventory && saveInventory == null)
            {
                saveInventory = inventory;
                inventory = new Inventory(this);
            }
            // The rider sits in the vehicle: its transform goes under the vehicle's until it detaches.
            parentBeforeAttach = transform.parent;
            transform.SetParent(vehicle.transform, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
        AttachedToEntity = _other;
        return slot;
    }

    public override void Detach()
    {
        if (saveInventory != null)
        {
            inventory = saveInventory;
            saveInventory = null;
        }
        base.Detach();
    }

    public virtual void ProcessDamageResponseLocal(DamageResponse _dmResponse)
    {
        lastDamageResponse = _dmResponse;
        Stats.Health.Value = System.Math.Max(0f, Stats.Health.Value - _dmResponse.Strength);
        if (emodel != null && (_dmResponse.Stun != EnumEntityStunType.None || IsDead())) emodel.DoRagdoll(_dmResponse, _dmResponse.StunDuration);
    }
}

public class EntityPlayer : EntityAlive
{
    public DataItem<bool> IsFlyMode = new DataItem<bool>(false);
}

public class EntityPlayerLocal : EntityPlayer
{
    public MovementInput movementInput = new MovementInput();
    public Transform cameraTransform;
    public ScreenEffects ScreenEffectManager;
    public bool isLadderAttached;
    public bool isSwimming;
    public bool bFirstPersonView = true;
    public bool crosshairDrawn;

    public void MoveByInput()
    {
        if (AttachedToEntity is EntityVehicle vehicle)
        {
            vehicle.MoveByAttachedEntity(this);
            return;
        }
        Vector3 move = transform.forward * movementInput.moveForward + transform.right * movementInput.moveStrafe;
        MoveEntityHeaded(move, false);
    }

    public void MoveEntityHeaded(Vector3 _direction, bool _isDirAbsolute)
    {
        position = position + _direction * Time.deltaTime;
        transform.position = position - Origin.position;
    }

    public void MakeAttached(bool _bAttached)
    {
        isLadderAttached = _bAttached;
    }

    public Ray GetLookRay()
    {
        Transform cam = cameraTransform != null ? cameraTransform : transform;
        return new Ray(cam.position, cam.forward);
    }

    public Vector3 GetLookVector()
    {
        return (cameraTransform != null ? cameraTransform : transform).forward;
    }

    public void guiDrawCrosshair(bool _bCrosshairOn)
    {
        crosshairDrawn = _bCrosshairOn;
    }

    public void SwitchFirstPersonView(bool _bLerpPosition)
    {
        SetFirstPersonView(!bFirstPersonView, _bLerpPosition);
    }

    public void SetFirstPersonView(bool _bFirstPersonView, bool _bLerpPosition)
    {
        bFirstPersonView = _bFirstPersonView;
        if (emodel != null) emodel.IsFPV = _bFirstPersonView;
    }
}

public class AttachedToEntitySlotInfo
{
    public bool bReplaceLocalInventory = true;
}

public class Vehicle
{
    public string name;
    public Dictionary<string, DynamicProperties> propertiesForClass = new Dictionary<string, DynamicProperties>();
    public bool headlightOn;
    public bool hasHeadlight = true;
    public int hornUses;

    public Vehicle(string _name) { name = _name; }
    public string GetName() { return name; }

    public DynamicProperties GetPropertiesForClass(string _className)
    {
        if (!propertiesForClass.TryGetValue(_className, out DynamicProperties props)) propertiesForClass[_className] = props = new DynamicProperties();
        return props;
    }
}

public class EntityVehicle : EntityAlive
{
    public Vehicle vehicle = new Vehicle("vehicle");
    public MovementInput movementInput = new MovementInput();
    public bool isTurnTowardsLook = true;
    public AttachedToEntitySlotInfo[] slotInfos = { new AttachedToEntitySlotInfo(), new AttachedToEntitySlotInfo() };

    public Vehicle GetVehicle() { return vehicle; }

    public AttachedToEntitySlotInfo GetAttachedToInfo(int _slotIdx)
    {
        return _slotIdx >= 0 && _slotIdx < slotInfos.Length ? slotInfos[_slotIdx] : null;
    }

    public int AttachEntityToSelf(Entity _entity, int _slot)
    {
        if (_slot < 0) _slot = System.Array.IndexOf(attachedEntities, null);
        if (_slot < 0 || _slot >= attachedEntities.Length) return -1;
        attachedEntities[_slot] = _entity;
        return _slot;
    }

    public void MoveByAttachedEntity(EntityPlayerLocal _player)
    {
        movementInput.moveForward = _player.movementInput.moveForward;
        movementInput.moveStrafe = _player.movementInput.moveStrafe;
        movementInput.running = _player.movementInput.running;
    }

    public bool HasHeadlight() { return vehicle.hasHeadlight; }
    public void ToggleHeadlight() { vehicle.headlightOn = !vehicle.headlightOn; }
    public void UseHorn() { vehicle.hornUses++; }
}

public class EntityVGyroCopter : EntityVehicle
{
}

public class AvatarController : MonoBehaviour
{
}

public class AvatarMultiBodyController : AvatarController
{
    public float timeHarestingAnimationPlaying;
}

public class EModelBase : MonoBehaviour
{
    public Entity entity;
    public AvatarController avatarController;
    public bool IsFPV = true;
    public bool IsRagdollActive;
    public float ragdollStrength;
    public float ragdollEndTime;

    public void DoRagdoll(DamageResponse dr, float stunTime = 999999f)
    {
        IsRagdollActive = true;
        ragdollStrength = dr.Strength;
        ragdollEndTime = Time.time + stunTime;
    }

    public void DoRagdoll(float stunTime, EnumBodyPartHit bodyPart, Vector3 forceVec, Vector3 forceWorldPos, bool isRemote)
    {
        IsRagdollActive = true;
        ragdollEndTime = Time.time + stunTime;
    }

    // The body gets up when the stun is over; a dead one stays down until it lives again (respawn).
    void Update()
    {
        if (IsRagdollActive && Time.time >= ragdollEndTime && (entity == null || !entity.IsDead())) IsRagdollActive = false;
    }
}

public class EModelSDCS : EModelBase
{
    public readonly List<GameObject> parts = new List<GameObject>();
    readonly List<GameObject> stitched = new List<GameObject>();

    public void GenerateMeshes()
    {
        Transform model = transform.Find("Graphics/Model");
        if (model == null) return;
        foreach (GameObject old in stitched) DestroyImmediate(old);
        stitched.Clear();
        Transform parent = model;
        if (!IsFPV) foreach (Transform child in model) if (child.name.Contains("Ragdoll")) parent = child;
        foreach (GameObject part in parts) stitched.Add(SDCSUtils.Stitch(part, parent.gameObject, this));
    }
}

public struct DamageResponse
{
    public int Strength;
    public EnumEntityStunType Stun;
    public float StunDuration;
    public bool Critical;
}
