// Stand-in for the game's networking: ConnectionManager and net packages handed in-process to the receiving side.
using System.Collections.Generic;
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
}

public class ConnectionManager : SingletonMonoBehaviour<ConnectionManager>
{
}

public class NetPackage
{
}

public class NetPackageSimpleChat : NetPackage
{
}
