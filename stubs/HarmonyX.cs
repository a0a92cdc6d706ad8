/*
 * Stand-in for the one member of HarmonyX (the Harmony fork that BepInEx ships, not served by any
 * registry) that the plug-in calls beyond Lib.Harmony: UnpatchSelf, handed on to Lib.Harmony.
 */
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>
        /// Removes every patch made under this instance's id.
        /// </summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
