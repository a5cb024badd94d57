using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ChillHook;

/// <summary>
/// What a catch or an escape pays: Fishing XP, the lunker roll and treasure.
/// </summary>
public static class Rewards
{
    /// <summary>
    /// XP for a quality 1 Meadows fish landed at the player's feet, before any bonus.
    /// </summary>
    private const float BaseXp = 1f;
    private const float PerfectXpBonus = 1.5f;

    /// <summary>
    /// A lunker doubles the XP and the treasure chance.
    /// </summary>
    private const float LunkerBonus = 2f;

    private sealed class Loot
    {
        public string Prefab;
        public int Min;
        public int Max;
        public float Weight;
    }

    public static bool RollLunker(float skill, float distanceFactor)
    {
        return Random.value < Chance(ModConfig.BaseLunkerChance.Value, skill, distanceFactor);
    }

    /// <summary>
    /// Pays a landed fish and returns the text that follows "Catch!".
    /// </summary>
    public static string GiveCatch(Player player, Heightmap.Biome biome, float skill, bool perfect, bool lunker, int quality, float distanceFactor)
    {
        // Harder water and higher quality pay more, on the scale that makes their fight harder.
        float xp = BaseXp * (1f + BiomeUnlock.DifficultyFor(biome, quality)) * DistanceScale(distanceFactor);
        if (perfect)
        {
            xp *= PerfectXpBonus;
        }
        if (lunker)
        {
            xp *= LunkerBonus;
        }

        string feedback = (perfect ? " Perfect!" : "") + (lunker ? " Lunker!" : "");
        feedback += string.Format(CultureInfo.InvariantCulture, " +{0:0.##} Fishing XP", GiveXp(player, xp));

        float treasureChance = Chance(ModConfig.BaseTreasureChance.Value, skill, distanceFactor) * (lunker ? LunkerBonus : 1f);
        string treasure = Random.value < treasureChance ? DropTreasure(player) : null;
        if (treasure != null)
        {
            feedback += ", treasure: " + treasure;
        }
        return feedback;
    }

    public static void GiveLoss(Player player, float skill, float peakProgress, float distanceFactor)
    {
        // An escape pays the share of a base catch that the best progress reached.
        GiveXp(player, BaseXp * Mathf.Clamp01(peakProgress) * DistanceScale(distanceFactor));
    }

    private static float Chance(float baseChance, float skill, float distanceFactor)
    {
        return Mathf.Clamp01((baseChance + ModConfig.RewardBonusAt(skill)) * DistanceScale(distanceFactor));
    }

    // 1 at the player's feet, 1 + Distance Bonus at the float's max distance.
    private static float DistanceScale(float distanceFactor)
    {
        return 1f + distanceFactor * ModConfig.DistanceBonus.Value;
    }

    private static float GiveXp(Player player, float xp)
    {
        xp *= ModConfig.SkillXpMultiplier.Value;
        if (xp > 0f)
        {
            player.RaiseSkill(Skills.SkillType.Fishing, xp);
        }
        return xp;
    }

    /// <summary>
    /// Drops one pick of the Treasure Loot table at the player, as a landed fish drops, and names
    /// it; null when the table has nothing to pick or the world has no such prefab.
    /// </summary>
    private static string DropTreasure(Player player)
    {
        List<Loot> table = ParseLoot(ModConfig.TreasureLoot.Value);
        if (table.Count == 0)
        {
            return null;
        }

        float total = 0f;
        foreach (Loot l in table)
        {
            total += l.Weight;
        }
        // The last entry answers a roll that float error puts past the end.
        float roll = Random.Range(0f, total);
        Loot pick = table[table.Count - 1];
        foreach (Loot l in table)
        {
            roll -= l.Weight;
            if (roll <= 0f)
            {
                pick = l;
                break;
            }
        }

        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(pick.Prefab) : null;
        if (prefab == null && ZNetScene.instance != null)
        {
            prefab = ZNetScene.instance.GetPrefab(pick.Prefab);
        }
        if (prefab == null)
        {
            return null;
        }

        int amount = Random.Range(pick.Min, pick.Max + 1);
        GameObject go = Object.Instantiate(prefab, player.transform.position + Vector3.up * 0.5f, Quaternion.Euler(0f, Random.Range(0, 360), 0f));
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop != null)
        {
            drop.SetStack(amount);
        }
        return amount + " " + pick.Prefab;
    }

    // Entries read Prefab:min:max:weight; one that does not parse, or whose weight is 0 or less, is
    // skipped.
    private static List<Loot> ParseLoot(string table)
    {
        List<Loot> result = new List<Loot>();
        foreach (string entry in table.Split(','))
        {
            string[] p = entry.Trim().Split(':');
            int min, max;
            float weight;
            if (p.Length == 4 && p[0].Length > 0 && int.TryParse(p[1], out min) && int.TryParse(p[2], out max)
                && float.TryParse(p[3], NumberStyles.Float, CultureInfo.InvariantCulture, out weight) && weight > 0f)
            {
                result.Add(new Loot { Prefab = p[0], Min = min, Max = max, Weight = weight });
            }
        }
        return result;
    }
}
