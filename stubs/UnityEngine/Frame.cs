// Stand-in for UnityEngine's frame: Time, Application, Debug, coroutines and the engine loop the host calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time { }
    public static class Application { }
    public static class Debug { }
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public static class EngineLoop { }
}
