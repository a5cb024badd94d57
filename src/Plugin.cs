using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ChillHook;

/// <summary>
/// ChillHook: turns normal Valheim fishing into a real activity.
///
/// Features, in the order a cast plays out:
///   1. Fish Come To You -- fish are kept around the float, so there is always something to catch.
///   2. All Baits Work + Auto Hook -- every bait catches every fish, and a nibble is hooked
///      automatically.
///   3. Minigame -- each hooked fish starts a circle-and-dot fight; Fishing skill eases it.
///   4. Species, Lunkers, Treasure, XP -- species are tied to biomes, and catches can yield
///      lunkers, treasure and Fishing XP.
/// </summary>
[BepInPlugin(ModGUID, ModName, ModVersion)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Also the Harmony ID: UnpatchSelf removes only patches made under it, and BepInEx names the
    /// config file after it.
    /// </summary>
    public const string ModGUID = "Teltavia.ChillHook";
    public const string ModName = "ChillHook";
    public const string ModVersion = "1.0.3";

    private readonly Harmony _harmony = new Harmony(ModGUID);

    internal static Plugin Instance { get; private set; }
    internal static ManualLogSource Log { get; private set; }

    void Awake()
    {
        Instance = this;
        Log = Logger;
        // Bound before patching so no patch reads a null config entry.
        ModConfig.Bind(Config);

        _harmony.PatchAll();

        Log.LogInfo($"{ModName} v{ModVersion} loaded.");
    }

    void Update()
    {
        // Poll input every frame.
        InputCapture.Tick();

        // Keep fish around the float.
        FishSpawner.Tick(Time.deltaTime);
    }

    /// <summary>
    /// Session, spawned fish and input state are cleared before the patches are removed.
    /// </summary>
    void OnDestroy()
    {
        CatchSession.End();
        FishSpawner.Clear();
        InputCapture.Reset();
        _harmony.UnpatchSelf();
    }
}
