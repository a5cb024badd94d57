using HarmonyLib;
using UnityEngine;

namespace ChillHook;

/// <summary>
/// Bait check for bites: a biome's own bait may limit bites to that biome's fish, and with
/// AllBaitsWork every other bait catches every fish.
/// </summary>
[HarmonyPatch(typeof(Fish), "TestBate")]
internal static class Patch_TestBate
{
    /// <summary>
    /// Returning false skips the game's TestBate and makes __result the answer.
    /// </summary>
    [HarmonyPrefix]
    static bool Prefix(Fish __instance, FishingFloat ff, ref bool __result)
    {
        // The biome filter is checked first so All Baits Work cannot let other biomes' fish past a
        // biome's own bait.
        if (BiomeUnlock.BaitFiltersTo(ff.GetBait(), Waters.Biome(ff.transform.position))
            && FishCatalog.BiomeOf(__instance) != Waters.Biome(ff.transform.position))
        {
            __result = false;
            return false;
        }
        // With All Baits Work off, the game's own bait test decides; the filter above still
        // applies.
        if (!ModConfig.AllBaitsWork.Value) return true;
        __result = true;
        return false;
    }
}

/// <summary>
/// AutoHook: skip the bite prompt entirely. As soon as a fish nibbles with correct bait,
/// the owning float hooks it on the spot.
/// </summary>
[HarmonyPatch(typeof(FishingFloat), "RPC_Nibble")]
internal static class Patch_AutoHook
{
    [HarmonyPostfix]
    static void Postfix(FishingFloat __instance, bool correctBait)
    {
        if (!ModConfig.AutoHook.Value || !correctBait) return;
        var nv = GameReflection.FF_NView(__instance);
        // Only the float's owner hooks; every other instance returns here.
        if (nv == null || !nv.IsValid() || !nv.IsOwner()) return;
        GameReflection.FF_Hook(__instance);
    }
}

/// <summary>
/// Rebuild the fish catalog each time the world's spawn system wakes up.
/// </summary>
[HarmonyPatch(typeof(SpawnSystem), "Awake")]
internal static class Patch_CatalogFromSpawns
{
    [HarmonyPostfix]
    static void Postfix(SpawnSystem __instance) => FishCatalog.Register(__instance);
}

/// <summary>
/// Also register the fish prefabs known to the network scene each time it wakes up.
/// </summary>
[HarmonyPatch(typeof(ZNetScene), "Awake")]
internal static class Patch_CatalogFromNetScene
{
    [HarmonyPostfix]
    static void Postfix(ZNetScene __instance) => FishCatalog.RegisterExtra(__instance);
}

/// <summary>
/// Start the catch minigame whenever a fish is hooked, consuming one bait first if configured.
/// </summary>
[HarmonyPatch(typeof(FishingFloat), "SetCatch")]
internal static class Patch_SetCatch
{
    [HarmonyPostfix]
    static void Postfix(FishingFloat __instance, Fish fish)
    {
        if (fish == null) return;             // no fish, nothing to start
        // Bait is taken before the fight starts, so it is spent whether or not the fish is landed.
        if (ModConfig.BaitConsumedOnHook.Value) ConsumeBait(__instance);
        CatchSession.Start(__instance, fish);
    }

    /// <summary>Remove the float's bait from its owner's inventory.</summary>
    static void ConsumeBait(FishingFloat ff)
    {
        string bait = ff.GetBait();
        var player = GameReflection.FF_Owner(ff) as Player;
        // Empty bait, or an owner that is not a Player, removes nothing.
        if (string.IsNullOrEmpty(bait) || player == null) return;
        player.GetInventory().RemoveItem(bait, 1, -1, true);
    }
}

/// <summary>
/// While a fight runs, the owning float steps the catch session instead of running its own
/// FixedUpdate.
/// </summary>
[HarmonyPatch(typeof(FishingFloat), "FixedUpdate")]
internal static class Patch_DriveFight
{
    [HarmonyPrefix]
    static bool Prefix(FishingFloat __instance)
    {
        // Outside a fight, or on floats this client doesn't own, the game's FixedUpdate runs
        // unchanged.
        if (!CatchSession.IsFighting) return true;
        var nv = GameReflection.FF_NView(__instance);
        if (nv == null || !nv.IsOwner()) return true;
        // The owner's own FixedUpdate is skipped for the whole fight.
        CatchSession.Step(Time.fixedDeltaTime);
        return false;
    }
}

/// <summary>
/// Safety net: the fight's own float going away mid-fight takes its session with it; other floats,
/// such as other players', leave it running.
/// </summary>
[HarmonyPatch(typeof(FishingFloat), "OnDestroy")]
internal static class Patch_FloatDestroyed
{
    [HarmonyPostfix]
    static void Postfix(FishingFloat __instance)
    {
        if (CatchSession.Active != null && CatchSession.Active.Float == __instance) CatchSession.End();
    }
}

/// <summary>
/// Let the input capture block the player's own input while a fight runs.
/// </summary>
[HarmonyPatch(typeof(Player), "TakeInput")]
internal static class Patch_PlayerTakeInput
{
    /// <summary>
    /// Runs after the game's check so the capture sees its result and can override it.
    /// </summary>
    [HarmonyPostfix]
    static void Postfix(ref bool __result) => InputCapture.BlockPlayerInput(ref __result);
}

/// <summary>The same gate for the player controller's TakeInput(bool).</summary>
[HarmonyPatch(typeof(PlayerController), "TakeInput", typeof(bool))]
internal static class Patch_ControllerTakeInput
{
    [HarmonyPostfix]
    static void Postfix(ref bool __result) => InputCapture.BlockPlayerInput(ref __result);
}
