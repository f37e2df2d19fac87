// Stand-in for HarmonyX (BepInEx's Harmony): the members the plug-in calls, handing the work on to Lib.Harmony 2.4.3; HarmonyLib.Tools holds one internal type only, so that the namespace the plug-in imports exists.
extern alias LibHarmony;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Lib = LibHarmony::HarmonyLib;

namespace HarmonyLib
{
    public class Harmony
    {
        readonly Lib.Harmony lib;
        public string Id => lib.Id;

        public Harmony(string id) { lib = new Lib.Harmony(id); }

        // Lib.Harmony reads this replacement's patch attributes itself (see HarmonyAttribute.info).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PatchAll() => PatchAll(Assembly.GetCallingAssembly());

        public void PatchAll(Assembly assembly) => lib.PatchAll(assembly);

        public MethodInfo Patch(MethodBase original, HarmonyMethod prefix = null, HarmonyMethod postfix = null, HarmonyMethod transpiler = null, HarmonyMethod finalizer = null, HarmonyMethod ilmanipulator = null)
        {
            if (ilmanipulator != null)
                throw new NotSupportedException("ILManipulator patches are HarmonyX-only; Lib.Harmony cannot apply " + ilmanipulator.method);
            return lib.Patch(original, prefix?.ToLib(), postfix?.ToLib(), transpiler?.ToLib(), finalizer?.ToLib());
        }

        // Kept a real instance method with a body: the plug-in patches it with a prefix.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnpatchID(string harmonyID)
        {
            if (harmonyID != null)
                lib.UnpatchAll(harmonyID);
        }

        public static IEnumerable<MethodBase> GetAllPatchedMethods() => Lib.Harmony.GetAllPatchedMethods();
    }

    public class HarmonyMethod
    {
        // Field names match Lib.Harmony's HarmonyMethod, which copies them by name.
        public MethodInfo method;
        public Type declaringType;
        public string methodName;
        public MethodType? methodType;
        public Type[] argumentTypes;

        public HarmonyMethod() { }
        public HarmonyMethod(MethodInfo method) { this.method = method; }

        internal Lib.HarmonyMethod ToLib() => new Lib.HarmonyMethod(method);
    }

    // Values equal Lib.Harmony's MethodType, into which Lib.Harmony converts it.
    public enum MethodType { Constructor = 3 }

    // Lib.Harmony takes any attribute with a field "info" of a type named HarmonyLib.HarmonyMethod as its own.
    public class HarmonyAttribute : Attribute
    {
        public HarmonyMethod info = new HarmonyMethod();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class HarmonyPatch : HarmonyAttribute
    {
        public HarmonyPatch() { }
        public HarmonyPatch(Type declaringType) { info.declaringType = declaringType; }
        public HarmonyPatch(string methodName) { info.methodName = methodName; }
        public HarmonyPatch(Type declaringType, string methodName) { info.declaringType = declaringType; info.methodName = methodName; }
        public HarmonyPatch(Type[] argumentTypes) { info.argumentTypes = argumentTypes; }
        public HarmonyPatch(MethodType methodType) { info.methodType = methodType; }
    }

    public static class AccessTools
    {
        public static MethodInfo PropertyGetter(Type type, string name) => Lib.AccessTools.PropertyGetter(type, name);
    }

    public class Traverse
    {
        readonly Lib.Traverse lib;
        Traverse(Lib.Traverse lib) { this.lib = lib; }

        public static Traverse Create(object root) => new Traverse(Lib.Traverse.Create(root));
        public Traverse Field(string name) => new Traverse(lib.Field(name));
        public object GetValue() => lib.GetValue();
        public Traverse SetValue(object value) { lib.SetValue(value); return this; }
    }
}

namespace HarmonyLib.Tools
{
    // Only so that the namespace the plug-in imports exists; nothing from it is used.
    internal static class NamespaceMarker { }
}
