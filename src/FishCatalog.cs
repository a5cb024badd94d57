/*
 * Builds a table of fish prefabs and the biome each natively belongs to, then draws weighted picks
 * from it for a float. Register walks the spawn system's lists and records each fish prefab the
 * first time it appears, reduced to one biome. RegisterExtra then adds any fish prefab from the
 * scene that is still unknown, marked Biome.None. Candidates filters the table by bait and unlock
 * state into weighted FishEntry objects; ApplyLocalShare can rebalance local against foreign
 * weight, and Pick rolls one entry. BiomeOf maps a live fish back to its recorded biome by prefab
 * name.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ChillHook;

/// <summary>
/// A fish a floater can produce, with the biome it normally swims in.
/// </summary>
public sealed class FishEntry
{
    public GameObject Prefab;
    public Heightmap.Biome NativeBiome;
    public float Weight;
}

/// <summary>
/// Known fish prefabs with their native biome, and the weighted pick among them.
/// </summary>
public static class FishCatalog
{
    /// <summary>
    /// Weight given to fish with no native biome; these fish also skip the unlock check.
    /// </summary>
    private const float UnclassifiedWeight = 2.4f;

    private static readonly Dictionary<GameObject, Heightmap.Biome> Native = new Dictionary<GameObject, Heightmap.Biome>();
    /// <summary>
    /// Guards Register so that the first spawn entry for a prefab decides its biome and later
    /// entries are ignored.
    /// </summary>
    private static readonly HashSet<GameObject> Seen = new HashSet<GameObject>();

    /// <summary>
    /// Relative weights; a fish whose native biome is missing here is dropped from the pool.
    /// </summary>
    private static readonly Dictionary<Heightmap.Biome, float> BiomeWeight = new Dictionary<Heightmap.Biome, float>
    {
        { Heightmap.Biome.Meadows, 10f },
        { Heightmap.Biome.Ocean, 9f },
        { Heightmap.Biome.BlackForest, 6.5f },
        { Heightmap.Biome.Swamp, 5f },
        { Heightmap.Biome.Mountain, 7.6f },
        { Heightmap.Biome.Plains, 5.6f },
        { Heightmap.Biome.Mistlands, 3.2f },
        { Heightmap.Biome.AshLands, 1.8f },
        { Heightmap.Biome.DeepNorth, 1f }
    };

    public static void Register(SpawnSystem spawnSystem)
    {
        if (spawnSystem == null || spawnSystem.m_spawnLists == null)
        {
            return;
        }

        foreach (SpawnSystemList list in spawnSystem.m_spawnLists)
        {
            if (list == null || list.m_spawners == null)
            {
                continue;
            }

            foreach (SpawnSystem.SpawnData sd in list.m_spawners)
            {
                if (sd == null || sd.m_prefab == null || sd.m_prefab.GetComponent<Fish>() == null)
                {
                    continue;
                }

                if (Seen.Contains(sd.m_prefab))
                {
                    continue;
                }
                Seen.Add(sd.m_prefab);
                Native[sd.m_prefab] = FirstBiome(sd.m_biome);
            }
        }
    }

    /// <summary>
    /// Picks fish the spawn-system lists never mention.
    /// They have no native-biome record, so they take the unclassified weight.
    /// </summary>
    public static void RegisterExtra(ZNetScene scene)
    {
        if (scene == null)
        {
            return;
        }

        foreach (string name in scene.GetPrefabNames())
        {
            GameObject prefab = scene.GetPrefab(name);
            if (prefab == null || prefab.GetComponent<Fish>() == null)
            {
                continue;
            }

            // Never overwrites an entry that is already present.
            if (Native.ContainsKey(prefab))
            {
                continue;
            }

            Native[prefab] = Heightmap.Biome.None;
        }
    }

    public static List<FishEntry> Candidates(Heightmap.Biome local, string bait)
    {
        bool filterByBait = BiomeUnlock.BaitFiltersTo(bait, local);
        List<FishEntry> pool = new List<FishEntry>();

        foreach (KeyValuePair<GameObject, Heightmap.Biome> kv in Native)
        {
            if (kv.Key == null)
            {
                continue;
            }

            // With bait filtering on, only fish native to the local biome remain, so unclassified
            // fish drop out too unless the local biome is None.
            if (filterByBait && kv.Value != local)
            {
                continue;
            }

            float weight;
            if (kv.Value == Heightmap.Biome.None)
            {
                weight = UnclassifiedWeight;
            }
            else if (!BiomeUnlock.IsAvailable(kv.Value, local) || !BiomeWeight.TryGetValue(kv.Value, out weight))
            {
                continue;
            }

            if (weight <= 0f)
            {
                continue;
            }

            pool.Add(new FishEntry { Prefab = kv.Key, NativeBiome = kv.Value, Weight = weight });
        }

        ApplyLocalShare(pool, local);
        return pool;
    }

    // Weights are relative to each other, so "Local biome share" only has a number if each
    // side of the comparison has an explicit weight to rebalance.
    private static void ApplyLocalShare(List<FishEntry> pool, Heightmap.Biome local)
    {
        if (!ModConfig.BiomeWeights.Value)
        {
            return;
        }

        float native = 0f;
        float rest = 0f;
        foreach (FishEntry e in pool)
        {
            if (e.NativeBiome == local)
            {
                native += e.Weight;
            }
            else
            {
                rest += e.Weight;
            }
        }

        // If either side is empty there is nothing to rebalance, and the weights stay as they
        // were.
        if (native <= 0f || rest <= 0f)
        {
            return;
        }

        float share = Mathf.Clamp01(ModConfig.LocalBiomeShare.Value);
        float total = native + rest;
        // For example, native 10, rest 20 and share 0.5 give total 30, nativeScale 1.5 and
        // restScale 0.75, so both sides end at 15 and the total stays 30.
        float nativeScale = share * total / native;
        float restScale = (1f - share) * total / rest;

        foreach (FishEntry e in pool)
        {
            e.Weight *= e.NativeBiome == local ? nativeScale : restScale;
        }

        // A slider at either end zeroes one side; those entries are dropped.
        pool.RemoveAll(e => e.Weight <= 0f);
    }

    public static FishEntry Pick(List<FishEntry> pool)
    {
        if (pool == null || pool.Count == 0)
        {
            return null;
        }

        float total = 0f;
        foreach (FishEntry e in pool)
        {
            total += e.Weight;
        }

        if (total <= 0f)
        {
            return null;
        }

        // For example, with weights 10 and 5, a roll of 12 passes the first entry at 10 and stops
        // at the second at 15.
        float roll = Random.Range(0f, total);
        float acc = 0f;
        foreach (FishEntry e in pool)
        {
            acc += e.Weight;
            if (roll <= acc)
            {
                return e;
            }
        }

        // Float error at the very top of the range; the last entry is the honest answer.
        return pool[pool.Count - 1];
    }

    public static Heightmap.Biome BiomeOf(Fish fish)
    {
        if (fish == null)
        {
            return Heightmap.Biome.Meadows;
        }

        string name = Utils.GetPrefabName(fish.gameObject);
        // A linear scan comparing names, since a live instance is a different object from the
        // registered prefab.
        foreach (KeyValuePair<GameObject, Heightmap.Biome> kv in Native)
        {
            if (kv.Key != null && kv.Key.name == name)
            {
                return kv.Value;
            }
        }
        // Unknown fish count as Meadows, which is tier 0 for difficulty.
        return Heightmap.Biome.Meadows;
    }

    private static Heightmap.Biome FirstBiome(Heightmap.Biome mask)
    {
        // The order of this list decides which bit wins for a multi-biome mask; for example,
        // Swamp|Ocean yields Swamp.
        Heightmap.Biome[] all =
        {
            Heightmap.Biome.Meadows, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain,
            Heightmap.Biome.BlackForest, Heightmap.Biome.Plains, Heightmap.Biome.AshLands,
            Heightmap.Biome.DeepNorth, Heightmap.Biome.Ocean, Heightmap.Biome.Mistlands
        };
        foreach (Heightmap.Biome b in all)
        {
            if ((mask & b) != 0)
            {
                return b;
            }
        }
        // An empty mask falls back to Meadows.
        return Heightmap.Biome.Meadows;
    }
}
