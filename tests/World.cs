using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Tests share static state (the session, the catalog, the settings, Harmony's patches).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChillHook.Tests;

/// <summary>
/// One test's world, set up from nothing: the plug-in loaded as the loader loads it, a pond at
/// water level, the local player (Fishing 50, ten bait) and a baited float cast 10 m out.
/// </summary>
public sealed class World : IDisposable
{
    public const string Cfg = "BepInEx/config/Teltavia.ChillHook.cfg";
    public readonly GameObject Loader;
    public readonly Player Player;
    public readonly ObjectDB Db;
    public readonly ZoneSystem Zone;
    public readonly GameCamera Camera;
    public FishingFloat Float;

    public World(string settings = "", Heightmap.Biome water = Heightmap.Biome.Meadows)
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("chillhook").FullName);
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(Cfg, settings);
        Loader = new GameObject("BepInEx_Manager");
        Loader.AddComponent<Plugin>();
        Woken<Heightmap>(h => { h.m_biome = water; h.m_width = 200f; });
        Zone = Woken<ZoneSystem>(null);
        Camera = Woken<GameCamera>(null);
        Db = Woken<ObjectDB>(null);
        var go = new GameObject("Player");
        go.transform.position = new Vector3(0f, 31f, 0f);
        Player = go.AddComponent<Player>();
        go.AddComponent<PlayerController>();
        Player.m_localPlayer = Player;
        Player.m_skills.m_levels[Skills.SkillType.Fishing] = 50f;
        Player.GetInventory().AddItem("FishingBait", 10);
        Float = Cast(Player);
        Mouse(0f);
    }

    public static T Woken<T>(Action<T> setUp) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        setUp?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    public FishingFloat Cast(Character owner, float distance = 10f)
    {
        var go = new GameObject("FishingFloat");
        go.transform.position = new Vector3(distance, 30f, 0f);
        go.AddComponent<ZNetView>();
        var ff = go.AddComponent<FishingFloat>();
        ff.m_owner = owner;
        ff.m_bait = "FishingBait";
        return ff;
    }

    /// <summary>A fish prefab, also an item of the object database, taking only its own bait.</summary>
    public GameObject FishPrefab(string name, int quality = 1, int maxQuality = 3)
    {
        var go = Item(name);
        go.GetComponent<ItemDrop>().m_itemData.m_quality = quality;
        go.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality = maxQuality;
        go.AddComponent<Fish>().m_baits.Add(name + "Bait");
        return go;
    }

    public GameObject Item(string name)
    {
        var go = GameObject.CreatePrefab(name);
        go.AddComponent<ItemDrop>();
        Db.m_items.Add(go);
        return go;
    }

    /// <summary>Wakes a spawn system with one list of these spawners, then a net scene with the extras.</summary>
    public void Catalog((GameObject prefab, Heightmap.Biome biome)[] spawns, params GameObject[] extras)
    {
        var list = new SpawnSystemList();
        foreach (var (prefab, biome) in spawns) list.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = prefab, m_biome = biome });
        Woken<SpawnSystem>(s => s.m_spawnLists.Add(list));
        Woken<ZNetScene>(s => s.m_prefabs.AddRange(spawns.Select(p => p.prefab).Concat(extras)));
    }

    /// <summary>A fish of the prefab next to the float; its first nibble hooks it.</summary>
    public Fish Hook(GameObject prefab)
    {
        var fish = UnityEngine.Object.Instantiate(prefab, Float.transform.position + new Vector3(0.5f, 0f, 0f), Quaternion.identity).GetComponent<Fish>();
        Frames(0.05f);
        return fish;
    }

    public static void Frames(float seconds)
    {
        for (float t = 0f; t < seconds; t += 1f / 60f) Engine.Frame(1f / 60f);
    }

    /// <summary>The cursor held at this share of the way from the screen's centre to its right edge.</summary>
    public static void Mouse(float toEdge) =>
        Input.mousePosition = new Vector3(Screen.width * (0.5f + toEdge / 2f), Screen.height / 2f, 0f);

    /// <summary>The fight's core, which the session keeps to itself.</summary>
    public static MinigameCore ActiveCore() => (MinigameCore)typeof(CatchSession)
        .GetField("_core", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CatchSession.Active);

    public float Xp => Player.m_skills.m_raised.GetValueOrDefault(Skills.SkillType.Fishing);

    public List<ItemDrop> DroppedAtPlayer() => UnityEngine.Object.FindObjectsOfType<ItemDrop>()
        .Where(d => Vector3.Distance(d.transform.position, Player.transform.position) < 1f).ToList();

    public static IEnumerable<string> Labels => GUI.drawn.Where(d => d.text != null).Select(d => d.text);

    public void Dispose()
    {
        UnityEngine.Object.Destroy(Loader);
        Engine.UnloadAll();
        Player.m_localPlayer = null;
        ZInput.m_leftStick = default;
    }
}
