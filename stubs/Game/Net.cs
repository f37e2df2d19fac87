// Stand-in for the game's networking. Each game (host or client; in tests each in its own AppDomain, as on its own machine) has a ConnectionManager with an inbox: a package sent to the server or to a client is copied into that side's inbox and handed to its ProcessPackage on that side's next frame. A chat reaching the server is shown there and passed on to the clients it lists.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    public static T Instance;

    public virtual void Awake() { Instance = (T)this; }
}

public class NetInbox : MarshalByRefObject
{
    readonly Queue<NetPackage> packages = new Queue<NetPackage>();

    public void Post(NetPackage _package) { lock (packages) packages.Enqueue(_package); }
    public NetPackage Next() { lock (packages) return packages.Count > 0 ? packages.Dequeue() : null; }
    public override object InitializeLifetimeService() { return null; }
}

public class ClientInfo
{
    public int entityId = -1;
    public NetInbox inbox;

    public void SendPackage(NetPackage _package) { inbox.Post(_package); }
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
    public readonly NetInbox inbox = new NetInbox();
    public NetInbox serverInbox;

    public void SendToServer(NetPackage _package, bool _onlyClientsAttachedToAnEntity = false)
    {
        (IsServer ? inbox : serverInbox).Post(_package);
    }

    void Update()
    {
        for (NetPackage package = inbox.Next(); package != null; package = inbox.Next())
            package.ProcessPackage(GameManager.Instance?.World, GameManager.Instance);
    }
}

public static class NetPackageManager
{
    public static T GetPackage<T>() where T : NetPackage, new() { return new T(); }
}

[Serializable]
public class NetPackage
{
    public virtual void ProcessPackage(World _world, GameManager _callbacks)
    {
    }
}

[Serializable]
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
        if (recipientEntityIds == null || !ConnectionManager.Instance.IsServer) return;
        foreach (int entityId in recipientEntityIds)
            ConnectionManager.Instance.Clients.ForEntityId(entityId)?.SendPackage(NetPackageManager.GetPackage<NetPackageSimpleChat>().Setup(msg));
    }
}

[Serializable]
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

[Serializable]
public class NetPackageEntityRelPosAndRot : NetPackageEntityPosAndRot
{
}

[Serializable]
public class NetPackageEntityTeleport : NetPackageEntityPosAndRot
{
}
