// Stand-in for the game's items: item classes, values, stacks, the player's inventory and item actions.
using System.Collections.Generic;
using UnityEngine;

public class ItemClass
{
}

public class ItemValue
{
}

public class ItemStack
{
}

public class Inventory
{
}

public class ItemAction
{
}

public class ItemActionData
{
}

public class ItemActionRanged : ItemAction
{
    public class ItemActionDataRanged : ItemActionData { }
}

public class ItemActionDynamicMelee : ItemAction
{
    public class ItemActionDynamicMeleeData : ItemActionData { }
}

public class ItemActionRepair : ItemAction
{
}

public class ItemActionThrowAway : ItemAction
{
    public class MyInventoryData : ItemActionData { }
}

public class ThrownWeaponMoveScript : MonoBehaviour
{
}

public class ProjectileMoveScript : MonoBehaviour
{
}
