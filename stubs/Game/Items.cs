// Stand-in for the game's items: item classes with their actions and effects, values, stacks, the inventory and its held item.
using System.Collections.Generic;
using UnityEngine;

public static class TagGroup
{
    public class Global { }
}

public struct FastTags<T>
{
    public HashSet<string> tags;

    public static FastTags<T> Parse(string _str)
    {
        var result = new FastTags<T> { tags = new HashSet<string>() };
        foreach (string tag in _str.Split(',')) if (tag.Trim().Length > 0) result.tags.Add(tag.Trim());
        return result;
    }

    public bool Test_AnySet(FastTags<T> _other)
    {
        if (tags == null || _other.tags == null) return false;
        return tags.Overlaps(_other.tags);
    }

    public static FastTags<T> operator |(FastTags<T> a, FastTags<T> b)
    {
        var result = new FastTags<T> { tags = new HashSet<string>() };
        if (a.tags != null) result.tags.UnionWith(a.tags);
        if (b.tags != null) result.tags.UnionWith(b.tags);
        return result;
    }
}

public enum PassiveEffects { None, AttacksPerMinute, EntityDamage, BlockDamage, StaminaLoss, MaxRange, BlockRange, FalloffRange }

public class PassiveEffect
{
    public enum ValueModifierTypes { base_set, base_add, perc_add }
    public PassiveEffects Type;
    public ValueModifierTypes Modifier;
    public float[] Values = new float[1];
    public FastTags<TagGroup.Global> Tags;

    public PassiveEffect(PassiveEffects _type, ValueModifierTypes _modifier, float _value)
    {
        Type = _type;
        Modifier = _modifier;
        Values[0] = _value;
    }
}

public class MinEffectGroup
{
    public List<PassiveEffect> PassiveEffects = new List<PassiveEffect>();
}

public class MinEffectController
{
    public List<MinEffectGroup> EffectGroups = new List<MinEffectGroup>();
}

public class Recipe
{
}

public static class EffectManager
{
    /// <summary>
    /// Reads only the effect groups of the item class behind _originalItemValue and ignores _entity
    /// and _recipe, so with a null item value the original value comes back unchanged; the game's
    /// version also applies the entity's own effects when one is given.
    /// </summary>
    public static float GetValue(PassiveEffects _passiveEffect, ItemValue _originalItemValue = null, float _originalValue = 0f, EntityAlive _entity = null, Recipe _recipe = null, FastTags<TagGroup.Global> tags = default)
    {
        ItemClass item = _originalItemValue?.ItemClass;
        if (item?.Effects == null) return _originalValue;
        float value = _originalValue, add = 0f, perc = 1f;
        foreach (MinEffectGroup group in item.Effects.EffectGroups)
        {
            foreach (PassiveEffect effect in group.PassiveEffects)
            {
                if (effect.Type != _passiveEffect) continue;
                if (effect.Tags.tags != null && effect.Tags.tags.Count > 0 && !effect.Tags.Test_AnySet(tags)) continue;
                switch (effect.Modifier)
                {
                    case PassiveEffect.ValueModifierTypes.base_set: value = effect.Values[0]; break;
                    case PassiveEffect.ValueModifierTypes.base_add: add += effect.Values[0]; break;
                    case PassiveEffect.ValueModifierTypes.perc_add: perc += effect.Values[0]; break;
                }
            }
        }
        return (value + add) * perc;
    }
}

public class ItemClass
{
    public static readonly List<ItemClass> list = new List<ItemClass>();

    public int Id;
    public string Name;
    public string DisplayType = "";
    public DataItem<int> HoldType = new DataItem<int>(0);
    public ItemAction[] Actions = new ItemAction[3];
    public MinEffectController Effects = new MinEffectController();
    public FastTags<TagGroup.Global> ItemTags;

    public ItemClass(string _name)
    {
        Name = _name;
        Id = list.Count;
        list.Add(this);
    }

    public static ItemClass GetForId(int _id)
    {
        return _id >= 0 && _id < list.Count ? list[_id] : null;
    }

    public static ItemClass GetItemClass(string _name)
    {
        return list.Find(item => item.Name == _name);
    }
}

public class ItemValue
{
    public int type;
    public float UseTimes;
    public int MaxUseTimes;

    public ItemValue(int _type, bool _bCreateDefaultParts = false) { type = _type; }

    public ItemClass ItemClass => ItemClass.GetForId(type);
    public float PercentUsesLeft => MaxUseTimes > 0 ? 1f - UseTimes / MaxUseTimes : 1f;
}

public class ItemStack
{
    public ItemValue itemValue;
    public int count;

    public ItemStack(ItemValue _itemValue, int _count)
    {
        itemValue = _itemValue;
        count = _count;
    }
}

public class ItemInventoryData
{
    public ItemClass item;
    public ItemValue itemValue;
    public EntityAlive holdingEntity;
    public List<ItemActionData> actionData = new List<ItemActionData>();

    public ItemInventoryData(ItemClass _item, ItemValue _itemValue, EntityAlive _holdingEntity)
    {
        item = _item;
        itemValue = _itemValue;
        holdingEntity = _holdingEntity;
        if (_item == null) return;
        for (int i = 0; i < _item.Actions.Length; i++)
            actionData.Add(_item.Actions[i]?.CreateModifierData(this, i));
    }
}

public class Inventory
{
    public const int SLOTS = 10;
    public readonly int DUMMY_SLOT_IDX = SLOTS;
    public EntityAlive entity;
    public ItemStack[] slots = new ItemStack[SLOTS + 1];
    public int holdingItemIdx;
    public ItemInventoryData holdingItemData;
    public Transform[] itemTransforms = new Transform[SLOTS + 1];
    public float holsterDelayEnd;
    public float unholsterDelayEnd;

    public ItemClass bareHandItem;

    public Inventory(EntityAlive _entity)
    {
        entity = _entity;
        bareHandItem = ItemClass.GetItemClass("meleeHandPlayer");
        if (bareHandItem == null)
        {
            bareHandItem = new ItemClass("meleeHandPlayer");
            bareHandItem.Actions[0] = new ItemActionDynamicMelee();
            bareHandItem.Actions[1] = new ItemActionDynamicMelee();
            // Its stats as the game's item data gives them: one effect group per action.
            foreach (string action in new[] { "primary", "secondary" })
            {
                var group = new MinEffectGroup();
                foreach (var (stat, value) in new[] { (PassiveEffects.EntityDamage, 5f), (PassiveEffects.AttacksPerMinute, 80f), (PassiveEffects.StaminaLoss, 5f) })
                    group.PassiveEffects.Add(new PassiveEffect(stat, PassiveEffect.ValueModifierTypes.base_set, value) { Tags = FastTags<TagGroup.Global>.Parse(action) });
                bareHandItem.Effects.EffectGroups.Add(group);
            }
        }
        UpdateHoldingData();
    }

    public ItemClass holdingItem => holdingItemData.item;
    public ItemValue holdingItemItemValue => holdingItemData.itemValue;

    public void SetItem(int _idx, ItemStack _stack)
    {
        slots[_idx] = _stack;
        if (_idx == holdingItemIdx) UpdateHoldingData();
    }

    public void SetHoldingItemIdxNoHolsterTime(int _inventoryIdx)
    {
        holdingItemIdx = _inventoryIdx;
        UpdateHoldingData();
    }

    public void SetHoldingItemIdx(int _inventoryIdx)
    {
        SetHoldingItemIdxNoHolsterTime(_inventoryIdx);
        holsterDelayEnd = Time.time + 0.3f;
        unholsterDelayEnd = Time.time + 0.6f;
    }

    void UpdateHoldingData()
    {
        ItemValue value = slots[holdingItemIdx]?.itemValue ?? new ItemValue(bareHandItem.Id);
        holdingItemData = new ItemInventoryData(value.ItemClass, value, entity);
    }

    public bool IsHolsterDelayActive() { return Time.time < holsterDelayEnd; }
    public bool IsUnholsterDelayActive() { return Time.time < unholsterDelayEnd; }

    public Transform GetHoldingItemTransform() { return itemTransforms[holdingItemIdx]; }

    public bool Execute(int _actionIdx, bool isHeldItemAction = false, PlayerActionsLocal playerAction = null)
    {
        ItemClass item = holdingItem;
        if (item == null || _actionIdx >= item.Actions.Length || item.Actions[_actionIdx] == null) return false;
        item.Actions[_actionIdx].ExecuteAction(holdingItemData.actionData[_actionIdx], isHeldItemAction);
        return true;
    }
}

public class ItemActionData
{
    public ItemInventoryData invData;
    public int indexInEntityOfAction;
    public float lastUseTime;
    public bool released = true;

    public ItemActionData(ItemInventoryData _invData, int _indexInEntityOfAction)
    {
        invData = _invData;
        indexInEntityOfAction = _indexInEntityOfAction;
    }
}

public class ItemAction
{
    public float Delay = 1f;
    public float SphereRadius = 0.1f;
    public int executions;

    public virtual ItemActionData CreateModifierData(ItemInventoryData _invData, int _indexInEntityOfAction)
    {
        return new ItemActionData(_invData, _indexInEntityOfAction);
    }

    public virtual void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
        _actionData.released = _bReleased;
        if (_bReleased) return;
        _actionData.lastUseTime = Time.time;
        executions++;
    }

    public virtual bool IsActionRunning(ItemActionData _actionData)
    {
        return !_actionData.released && Time.time - _actionData.lastUseTime < Delay;
    }

    public virtual void OnHoldingUpdate(ItemActionData _actionData)
    {
    }
}

public class ItemActionRanged : ItemAction
{
    public class ItemActionDataRanged : ItemActionData
    {
        public bool isReloading;
        public int shotsFired;
        public ItemActionDataRanged(ItemInventoryData _invData, int _indexInEntityOfAction) : base(_invData, _indexInEntityOfAction) { }
    }

    public override ItemActionData CreateModifierData(ItemInventoryData _invData, int _indexInEntityOfAction)
    {
        return new ItemActionDataRanged(_invData, _indexInEntityOfAction);
    }

    public override void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
        base.ExecuteAction(_actionData, _bReleased);
        if (!_bReleased) fireShot(0, (ItemActionDataRanged)_actionData);
    }

    public void fireShot(int _shotIdx, ItemActionDataRanged _actionData)
    {
        _actionData.shotsFired++;
    }
}

public class ItemActionDynamicMelee : ItemAction
{
    public class ItemActionDynamicMeleeData : ItemActionData
    {
        public bool attackFinished = true;
        public int raycasts;
        public ItemActionDynamicMeleeData(ItemInventoryData _invData, int _indexInEntityOfAction) : base(_invData, _indexInEntityOfAction) { }
    }

    public override ItemActionData CreateModifierData(ItemInventoryData _invData, int _indexInEntityOfAction)
    {
        return new ItemActionDynamicMeleeData(_invData, _indexInEntityOfAction);
    }

    public override void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
        base.ExecuteAction(_actionData, _bReleased);
        if (_bReleased) return;
        var data = (ItemActionDynamicMeleeData)_actionData;
        data.attackFinished = false;
        Raycast(data);
        SetAttackFinished(data);
    }

    public void Raycast(ItemActionDynamicMeleeData _actionData)
    {
        _actionData.raycasts++;
    }

    public void SetAttackFinished(ItemActionData _actionData)
    {
        ((ItemActionDynamicMeleeData)_actionData).attackFinished = true;
    }
}

public class ItemActionRepair : ItemAction
{
    public class InventoryDataRepair : ItemActionData
    {
        public InventoryDataRepair(ItemInventoryData _invData, int _indexInEntityOfAction) : base(_invData, _indexInEntityOfAction) { }
    }

    public bool bUpgradeCountChanged;
    public int upgradeCount;
    public int repairCount;

    public override ItemActionData CreateModifierData(ItemInventoryData _invData, int _indexInEntityOfAction)
    {
        return new InventoryDataRepair(_invData, _indexInEntityOfAction);
    }

    public override void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
        base.ExecuteAction(_actionData, _bReleased);
        bUpgradeCountChanged = false;
        if (_bReleased) return;
        repairCount++;
        if (upgradeCount > 0 && repairCount % upgradeCount == 0) bUpgradeCountChanged = true;
    }

    public override void OnHoldingUpdate(ItemActionData _actionData)
    {
        if (!_actionData.released && Time.time - _actionData.lastUseTime >= Delay) ExecuteAction(_actionData, false);
    }
}

public class ItemActionThrowAway : ItemAction
{
    public class MyInventoryData : ItemActionData
    {
        public float m_ThrowStrength = 5f;
        public MyInventoryData(ItemInventoryData _invData, int _indexInEntityOfAction) : base(_invData, _indexInEntityOfAction) { }
    }

    public override ItemActionData CreateModifierData(ItemInventoryData _invData, int _indexInEntityOfAction)
    {
        return new MyInventoryData(_invData, _indexInEntityOfAction);
    }

    public override void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
        base.ExecuteAction(_actionData, _bReleased);
        if (_bReleased) throwAway((MyInventoryData)_actionData);
    }

    public void throwAway(MyInventoryData _actionData)
    {
        EntityAlive holder = _actionData.invData.holdingEntity;
        Transform origin = holder is EntityPlayerLocal local && local.cameraTransform != null ? local.cameraTransform : holder.transform;
        GameManager.Instance.ItemDropServer(new ItemStack(_actionData.invData.itemValue, 1), origin.position, Vector3.zero, origin.forward * _actionData.m_ThrowStrength, holder.entityId, 60f, true, -1);
    }
}

public class ItemProjectileData
{
    public bool IsSticky = true;
}

public class ThrownWeaponMoveScript : MonoBehaviour
{
    public ItemProjectileData itemWeapon = new ItemProjectileData();
    public Vector3 flyDirection;

    public void Fire(Vector3 _idealStartPosition, Vector3 _flyDirection, Entity _firingEntity, int _hmOverride = 0, float _radius = 0f)
    {
        transform.position = _idealStartPosition;
        flyDirection = _flyDirection;
    }
}

public class ProjectileMoveScript : MonoBehaviour
{
    public ItemProjectileData itemProjectile = new ItemProjectileData();
}
