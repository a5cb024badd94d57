// Stand-in for the loader's Harmony fork, whose Harmony.UnpatchSelf Lib.Harmony 2.4.3 lacks.
namespace HarmonyLib
{
    public static class HarmonyForkExtensions
    {
        /// <summary>Removes only the patches made under this instance's ID.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
