// Stand-in for the game's entities (players, vehicles, their models): plain objects with the state the plug-in reads and drives.
using System.Collections.Generic;
using UnityEngine;

public class Entity : MonoBehaviour
{
}

public class EntityAlive : Entity
{
}

public class EntityPlayer : EntityAlive
{
}

public class EntityPlayerLocal : EntityPlayer
{
}

public class EntityVehicle : EntityAlive
{
}

public class Vehicle
{
}

public class EModelBase : MonoBehaviour
{
}

public class EModelSDCS : EModelBase
{
}

public class AvatarController : MonoBehaviour
{
}

public struct DamageResponse
{
}

public enum EnumBodyPartHit { None = 0 }

public class AttachedToEntitySlotInfo
{
}
