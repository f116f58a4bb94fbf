using HarmonyLib;
using System;

namespace FlashlightFocus
{
    // Only the points that need to run on the same frame as vanilla behavior are patched;
    // input handling lives in Plugin.Update.
    internal static class Patches
    {
        // The angle and the manual on/off state are re-asserted after the vanilla Update
        // so they stick for the whole frame.
        [HarmonyPatch(typeof(FlashlightController), "Update")]
        [HarmonyPostfix]
        private static void UpdatePostfix(FlashlightController __instance)
        {
            // An exception in the postfix is logged so it cannot break the vanilla Update.
            try { Focus.Tick(__instance); }
            catch (Exception e) { Plugin.Log.LogWarning(e.ToString()); }
        }
    }
}
