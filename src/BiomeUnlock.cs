/*
 * Decides which biomes' fish may appear and how hard a fight with them is. A biome other than
 * Meadows or Ocean counts as unlocked once the world global key mapped to it in BossKey is set,
 * unless the boss requirement is switched off. IsAvailable can also let the fish native to the
 * water's own biome through regardless. BaitFiltersTo tells the catalog whether the float's bait
 * narrows the pool to the local biome. DifficultyFor turns a biome's position in TierOrder, plus
 * catch quality, into a difficulty from 0 to 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChillHook;

/// <summary>
/// Fish availability by biome.
/// </summary>
public static class BiomeUnlock
{
    /// <summary>
    /// Biomes missing here, other than Meadows and Ocean, are treated as unlocked by
    /// IsBiomeUnlocked.
    /// </summary>
    private static readonly Dictionary<Heightmap.Biome, string> BossKey = new Dictionary<Heightmap.Biome, string>
    {
        { Heightmap.Biome.BlackForest, "defeated_gdking" },
        { Heightmap.Biome.Swamp, "defeated_bonemass" },
        { Heightmap.Biome.Mountain, "defeated_dragon" },
        { Heightmap.Biome.Plains, "defeated_goblinking" },
        { Heightmap.Biome.Mistlands, "defeated_queen" },
        { Heightmap.Biome.AshLands, "defeated_fader" },
        { Heightmap.Biome.DeepNorth, "defeated_fader" }
    };

    private static readonly Dictionary<string, Heightmap.Biome> BaitBiome = new Dictionary<string, Heightmap.Biome>
    {
        { "FishingBaitForest", Heightmap.Biome.BlackForest },
        { "FishingBaitSwamp", Heightmap.Biome.Swamp },
        { "FishingBaitCave", Heightmap.Biome.Mountain },
        { "FishingBaitPlains", Heightmap.Biome.Plains },
        { "FishingBaitMistlands", Heightmap.Biome.Mistlands },
        { "FishingBaitAshlands", Heightmap.Biome.AshLands },
        { "FishingBaitDeepNorth", Heightmap.Biome.DeepNorth },
        { "FishingBaitOcean", Heightmap.Biome.Ocean }
    };

    /// <summary>
    /// A biome's index in this array is its tier, from Meadows at 0 to DeepNorth at 8, and the
    /// array's length sets the divisor in DifficultyFor.
    /// </summary>
    private static readonly Heightmap.Biome[] TierOrder = new Heightmap.Biome[]
    {
        Heightmap.Biome.Meadows,
        Heightmap.Biome.Ocean,
        Heightmap.Biome.BlackForest,
        Heightmap.Biome.Swamp,
        Heightmap.Biome.Mountain,
        Heightmap.Biome.Plains,
        Heightmap.Biome.Mistlands,
        Heightmap.Biome.AshLands,
        Heightmap.Biome.DeepNorth
    };

    // Meadows and Ocean are never gated by a boss.
    private static bool IsAlwaysOn(Heightmap.Biome b)
    {
        return b == Heightmap.Biome.Meadows || b == Heightmap.Biome.Ocean;
    }

    public static bool IsBiomeUnlocked(Heightmap.Biome biome)
    {
        if (!ModConfig.RequireBossForOthers.Value)
        {
            return true;
        }
        if (IsAlwaysOn(biome))
        {
            return true;
        }
        string key;
        if (!BossKey.TryGetValue(biome, out key))
        {
            return true;
        }
        return BossDefeated(key);
    }

    public static bool IsAvailable(Heightmap.Biome native, Heightmap.Biome local)
    {
        if (ModConfig.LocalBiomeAlwaysShows.Value && native == local)
        {
            return true;
        }
        return IsBiomeUnlocked(native);
    }

    public static bool BaitFiltersTo(string bait, Heightmap.Biome local)
    {
        Heightmap.Biome b;
        // True only when filtering is on, the bait name is listed in BaitBiome and its biome
        // equals the water's biome; a null or unknown bait never filters.
        return ModConfig.BiomeBaitFilter.Value && bait != null && BaitBiome.TryGetValue(bait, out b)
               && b == local;
    }

    private static bool BossDefeated(string key)
    {
        // Before a zone system exists, every gated biome reads as locked.
        if (ZoneSystem.instance == null)
        {
            return false;
        }
        return ZoneSystem.instance.GetGlobalKey(key);
    }

    public static int BiomeTier(Heightmap.Biome biome)
    {
        for (int i = 0; i < TierOrder.Length; i++)
        {
            if (TierOrder[i] == biome)
            {
                return i;
            }
        }
        // Biomes not listed fall back to tier 4, the same tier as Mountain.
        return 4;
    }

    /// <summary>
    /// Difficulty tier by biome, raised by catch quality.
    /// </summary>
    public static float DifficultyFor(Heightmap.Biome biome, int quality)
    {
        float tier = (float)BiomeTier(biome) / (TierOrder.Length - 1);
        // Quality 1 adds nothing, and quality 5 or more adds the full quarter.
        float q = Mathf.Clamp01((quality - 1) / 4f);
        // For example, Swamp at quality 3 gives tier 3/8 = 0.375 and q = 0.5, so 0.28125 +
        // 0.046875 ≈ 0.328; Meadows is tier 0 and stays at 0 whatever the quality.
        return Mathf.Clamp01(tier * 0.75f + tier * q * 0.25f);
    }
}
