// Stand-in for the one HarmonyX member that Lib.Harmony lacks; the patching is Lib.Harmony's.
using System;
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId = null)
            {
                Harmony harmony = new Harmony(harmonyInstanceId ?? Guid.NewGuid().ToString());
                harmony.PatchAll(assembly);
                return harmony;
            }
        }
    }
}
