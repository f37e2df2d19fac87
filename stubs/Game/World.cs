// Stand-in for the game's session and world: GameManager, World with its players, Origin, voxel raycast.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Origin
{
    public static Vector3 position;
}

public class WorldRayHitInfo
{
    public class HitInfoDetails { public Vector3 pos; }
    public Collider hitCollider;
    public HitInfoDetails hit = new HitInfoDetails();
    public bool bHitValid;
}

public static class Voxel
{
    public static WorldRayHitInfo voxelRayHitInfo = new WorldRayHitInfo();

    public static bool Raycast(World _world, Ray ray, float distance, int _layerMask, int _hitMask, float _sphereRadius)
    {
        voxelRayHitInfo = new WorldRayHitInfo();
        var localRay = new Ray(ray.origin - Origin.position, ray.direction);
        // This stub ignores _hitMask and _sphereRadius and casts only a plain Unity physics ray
        // against colliders on _layerMask, moved by Origin.position into scene space and back for
        // the hit point.
        if (!Physics.Raycast(localRay, out RaycastHit hit, distance, _layerMask)) return false;
        voxelRayHitInfo.bHitValid = true;
        voxelRayHitInfo.hitCollider = hit.collider;
        voxelRayHitInfo.hit.pos = hit.point + Origin.position;
        return true;
    }
}

public static class LightManager
{
    public static readonly List<Vector3> changedPositions = new List<Vector3>();
    public static void LightChanged(Vector3 _lightPos) { changedPositions.Add(_lightPos); }
}

public class OcclusionManager
{
    public static OcclusionManager Instance = new OcclusionManager();
    public bool cullingEnabled = true;
    public void EnableCulling(bool _isEnabled) { cullingEnabled = _isEnabled; }
}

public class GameEventManager
{
    public static GameEventManager Current = new GameEventManager();
    public readonly List<string> handledActions = new List<string>();

    public bool HandleAction(string _name, EntityPlayer _requester, Entity _entity, bool _twitchActivated, string _extraData = "", string _tag = "", bool _crateShare = false, bool _allowRefunds = true, string _sequenceLink = "", object _ownerSeq = null)
    {
        handledActions.Add(_name);
        return true;
    }
}

public class CommandSenderInfo
{
    public bool IsLocalGame;
}

public class ConsoleCmdMem
{
    public void Execute(List<string> _params, CommandSenderInfo _senderInfo)
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}

public static class Constants
{
    public static readonly GameVersion.VersionInfo cVersionInformation = new GameVersion.VersionInfo("V", 1, 0, 0);
}

namespace GameVersion
{
    public class VersionInfo
    {
        public readonly string LongString;
        public VersionInfo(string _type, int _major, int _minor, int _build) { LongString = _type + " " + _major + "." + _minor + " (b" + _build + ")"; }
    }
}

public class GameStateManager
{
    public bool gameStarted;
    public bool IsGameStarted() { return gameStarted; }
}

public class World
{
    public DictionaryList<int, EntityPlayer> Players = new DictionaryList<int, EntityPlayer>();
    public List<EntityPlayerLocal> localPlayers = new List<EntityPlayerLocal>();

    public void AddPlayer(EntityPlayer _player)
    {
        Players.Add(_player.entityId, _player);
        if (_player is EntityPlayerLocal local) localPlayers.Add(local);
    }

    public EntityPlayerLocal GetPrimaryPlayer() { return localPlayers.Count > 0 ? localPlayers[0] : null; }
    public List<EntityPlayerLocal> GetLocalPlayers() { return localPlayers; }
}

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public World World;
    public GameStateManager gameStateManager = new GameStateManager();
    public float unloadAssetsDuration;
    public bool gamePaused;
    public readonly List<string> chatMessages = new List<string>();
    public readonly List<string> tooltips = new List<string>();
    public readonly List<ItemStack> droppedItems = new List<ItemStack>();
    public Vector3 lastDropPosition;
    public Vector3 lastDropMotion;
    public bool lastDropRelativeToHead;

    void Awake() { Instance = this; }

    public void StartGame(World _world)
    {
        World = _world;
        gameStateManager.gameStarted = true;
    }

    void Update()
    {
        if (World != null && ConnectionManager.Instance != null && ConnectionManager.Instance.IsClient) updateSendClientPlayerPositionToServer();
    }

    public void updateSendClientPlayerPositionToServer()
    {
        EntityPlayerLocal player = World?.GetPrimaryPlayer();
        if (player == null) return;
        Entity moving = player.AttachedToEntity != null && !player.AttachedToEntity.isEntityRemote ? player.AttachedToEntity : player;
        ConnectionManager.Instance.SendToServer(NetPackageManager.GetPackage<NetPackageEntityPosAndRot>().Setup(moving));
    }

    public void Pause(bool _bOn) { gamePaused = _bOn; }

    public void Disconnect()
    {
        World = null;
        gameStateManager.gameStarted = false;
        gamePaused = false;
    }

    /// <summary>
    /// The stub only records the stack and the drop's position, motion and head flag, while the
    /// game spawns the item in the world; random offset, entity id, lifetime and client instance id
    /// are ignored here.
    /// </summary>
    public void ItemDropServer(ItemStack _itemStack, Vector3 _dropPos, Vector3 _randomPosAdd, Vector3 _initialMotion, int _entityId, float _lifetime, bool _bDropPosIsRelativeToHead, int _clientInstanceId)
    {
        droppedItems.Add(_itemStack);
        lastDropPosition = _dropPos;
        lastDropMotion = _initialMotion;
        lastDropRelativeToHead = _bDropPosIsRelativeToHead;
    }

    /// <summary>
    /// The stub only keeps the text, while the game shows it to the player as a tooltip; _arg,
    /// sound, handler, pinning and timeout are ignored here.
    /// </summary>
    public static void ShowTooltip(EntityPlayerLocal _player, string _text, string _arg = "", string _alertSound = null, Action _handler = null, bool _showImmediately = false, bool _pinTooltip = false, float _timeout = 0f)
    {
        Instance?.tooltips.Add(_text);
    }
}
