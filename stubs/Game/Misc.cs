// Stand-in for assorted game behaviours the plug-in patches or reads: screen effects, splash, music, render and option helpers.
using System.Collections.Generic;
using UnityEngine;

public class ScreenEffects : MonoBehaviour
{
}

public class SplashScreenScript : MonoBehaviour
{
}

public class BackgroundMusicMono : MonoBehaviour
{
}

public class TemporaryObject : MonoBehaviour
{
}

public static class SDCSUtils
{
}

public class BlockShapeModelEntity
{
}

public class GameRenderManager
{
}

public static class GameOptionsPlatforms
{
}

public class HandParts
{
}

public class AnimationEventBridge : MonoBehaviour
{
}

public class AnimatorRangedReloadState
{
}

public class AnimatorMeleeAttackState
{
}

public static class GameEntrypoint
{
}

public class DictionaryList<TKey, TValue>
{
}

public class FPS
{
}

public class CameraMatrixOverride : MonoBehaviour
{
}
