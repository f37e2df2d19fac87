// Stand-in for the game's networking: ConnectionManager with its clients; a package sent to the server is handed in-process to its ProcessPackage, one sent to a client is kept in that client's list.
using System.Collections.Generic;
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    public static T Instance;

    public virtual void Awake() { Instance = (T)this; }
}

public class ClientInfo
{
    public int entityId = -1;
    public string playerName;
    public readonly List<NetPackage> sentPackages = new List<NetPackage>();

    public void SendPackage(NetPackage _package) { sentPackages.Add(_package); }
}

public class ClientInfoCollection
{
    public readonly List<ClientInfo> List = new List<ClientInfo>();

    public void Add(ClientInfo _cInfo) { List.Add(_cInfo); }
    public ClientInfo ForEntityId(int _entityId) { return List.Find(c => c.entityId == _entityId); }
}

public class ConnectionManager : SingletonMonoBehaviour<ConnectionManager>
{
    public bool IsServer { get; set; } = true;
    public bool IsClient { get; set; }
    public ClientInfoCollection Clients = new ClientInfoCollection();
    public readonly List<NetPackage> packagesSentToServer = new List<NetPackage>();

    public void SendToServer(NetPackage _package, bool _onlyClientsAttachedToAnEntity = false)
    {
        packagesSentToServer.Add(_package);
        _package.ProcessPackage(GameManager.Instance?.World, GameManager.Instance);
    }
}

public static class NetPackageManager
{
    public static T GetPackage<T>() where T : NetPackage, new() { return new T(); }
}

public class NetPackage
{
    public virtual void ProcessPackage(World _world, GameManager _callbacks)
    {
    }
}

public class NetPackageSimpleChat : NetPackage
{
    public string msg;
    public List<int> recipientEntityIds;

    public NetPackageSimpleChat Setup(string _msg, List<int> _recipientEntityIds = null)
    {
        msg = _msg;
        recipientEntityIds = _recipientEntityIds;
        return this;
    }

    public override void ProcessPackage(World _world, GameManager _callbacks)
    {
        _callbacks?.chatMessages.Add(msg);
    }
}

public class NetPackageEntityPosAndRot : NetPackage
{
    public int entityId;
    public Vector3 pos;
    public Vector3 rot;

    public NetPackageEntityPosAndRot Setup(Entity _entity)
    {
        entityId = _entity.entityId;
        pos = _entity.position;
        rot = _entity.rotation;
        return this;
    }

    public override void ProcessPackage(World _world, GameManager _callbacks)
    {
        if (_world == null || !_world.Players.dict.TryGetValue(entityId, out EntityPlayer player)) return;
        player.position = pos;
        player.rotation = rot;
    }
}

public class NetPackageEntityRelPosAndRot : NetPackageEntityPosAndRot
{
}

public class NetPackageEntityTeleport : NetPackageEntityPosAndRot
{
}
