// Stand-in for the game's world and session: GameManager, World, game preferences.
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
}

public class World
{
}

public static class GamePrefs
{
}

public enum EnumGamePrefs
{
}
