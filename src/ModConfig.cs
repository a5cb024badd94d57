/*
 * Declares every ChillHook setting as a static BepInEx config entry and binds them all in one pass
 * on the plugin's config file, which Plugin.Awake does before Harmony patches are applied. Each
 * field stays null until Bind runs, so any code reading .Value, such as the Harmony prefixes and
 * postfixes or TuningFor, needs Bind to have run first. TuningFor and RewardBonusAt turn a 0..1
 * skill level into fight tuning and a reward bonus by scaling SkillCurve constants by config
 * values.
 */
using BepInEx.Configuration;

namespace ChillHook;

/// <summary>All configurable values, split into one section per ChillHook feature.</summary>
public static class ModConfig
{
    // 1 - Fight: the catch minigame.
    public static ConfigEntry<bool> MinigameEnabled;
    /// <summary>
    /// Read on every TuningFor call, where it multiplies the skill level; at 0 the skill has no
    /// effect on the fight tuning.
    /// </summary>
    public static ConfigEntry<float> SkillEase;
    public static ConfigEntry<float> MouseSensitivity;
    public static ConfigEntry<float> GamepadSensitivity;
    public static ConfigEntry<float> BaseStaminaRate;

    // 2 - Hooking: everything about biting and hooking the fish.
    public static ConfigEntry<bool> AutoHook;
    public static ConfigEntry<bool> AllBaitsWork;
    /// <summary>
    /// Patch_TestBate reads this only after its biome bait check, so a biome's own bait can still
    /// refuse a bite even when this is on.
    /// </summary>
    public static ConfigEntry<bool> BiomeBaitFilter;
    /// <summary>
    /// Read by Patch_SetCatch, which removes one bait from the float owner's inventory before the
    /// catch session starts.
    /// </summary>
    public static ConfigEntry<bool> BaitConsumedOnHook;

    // 3 - Fish Nearby: fish that come to your float.
    public static ConfigEntry<bool> FishComeToYou;
    public static ConfigEntry<int> TargetFishNearby;
    public static ConfigEntry<float> SpawnTickSeconds;
    public static ConfigEntry<float> SpawnRadius;

    // 4 - Species: which biome a fish belongs to.
    public static ConfigEntry<bool> LocalBiomeAlwaysShows;
    public static ConfigEntry<bool> RequireBossForOthers;
    public static ConfigEntry<bool> BiomeWeights;
    public static ConfigEntry<float> LocalBiomeShare;

    // 5 - Rewards: catch rewards and fishing XP.
    public static ConfigEntry<float> BaseTreasureChance;
    public static ConfigEntry<float> BaseLunkerChance;
    public static ConfigEntry<float> SkillRewardBonus;
    public static ConfigEntry<float> SkillXpMultiplier;
    public static ConfigEntry<float> DistanceBonus;
    /// <summary>
    /// Held as one plain string; Bind stores the Prefab:min:max:weight table as text and checks
    /// none of its format here.
    /// </summary>
    public static ConfigEntry<string> TreasureLoot;

    /// <summary>Create every config entry on the plugin's instance config.</summary>
    public static void Bind(ConfigFile cfg)
    {
        // Each cfg.Bind takes section, key, default and description; a value already saved under
        // the same section and key overrides the default, so changing a section or key string
        // makes BepInEx treat it as a new setting at its default.
        MinigameEnabled = cfg.Bind("1 - Fight", "Minigame Enabled", true,
            "Use the circle-and-dot catch minigame. Off falls back to instantly landing the fish.");
        // AcceptableValueRange makes BepInEx clamp the stored value into the range, so SkillEase
        // stays within 0..1 when TuningFor reads it.
        SkillEase = cfg.Bind("1 - Fight", "Skill Eases Fight", 0.85f,
            new ConfigDescription("How much Fishing skill relaxes the fight (0 = none, 1 = fully automatic at level 100).",
                new AcceptableValueRange<float>(0f, 1f)));
        MouseSensitivity = cfg.Bind("1 - Fight", "Mouse Sensitivity", 1f,
            new ConfigDescription("How far the dot moves per pixel of mouse movement.",
                new AcceptableValueRange<float>(0.1f, 3f)));
        GamepadSensitivity = cfg.Bind("1 - Fight", "Gamepad Sensitivity", 2f,
            new ConfigDescription("How fast the left stick steers the dot (outer-circle radii per second at full tilt).",
                new AcceptableValueRange<float>(0.5f, 5f)));

        AutoHook = cfg.Bind("2 - Hooking", "Auto Hook", true,
            "Hook the fish the instant it bites (no need to click at the right moment).");
        AllBaitsWork = cfg.Bind("2 - Hooking", "All Baits Work", true,
            "Every bait catches every fish.");
        BiomeBaitFilter = cfg.Bind("2 - Hooking", "Biome Bait Filter", false,
            "A biome's own bait (e.g. Ashlands bait while fishing in Ashlands) limits bites to that biome's fish. Regular bait never limits, and bait for some other biome behaves as usual.");
        BaitConsumedOnHook = cfg.Bind("2 - Hooking", "Bait Used On Hook", true,
            "Consume one bait whenever a fish is hooked, whether or not you land it.");

        FishComeToYou = cfg.Bind("3 - Fish Nearby", "Fish Come To You", true,
            "Keep fish swimming near your float so there is always something to catch.");
        TargetFishNearby = cfg.Bind("3 - Fish Nearby", "Target Fish Nearby", 4,
            new ConfigDescription("How many fish to keep around one float.",
                new AcceptableValueRange<int>(1, 12)));
        SpawnTickSeconds = cfg.Bind("3 - Fish Nearby", "Spawn Check Seconds", 2f,
            new ConfigDescription("How often to check and top up nearby fish.",
                new AcceptableValueRange<float>(0.25f, 30f)));
        SpawnRadius = cfg.Bind("3 - Fish Nearby", "Spawn Radius", 10f,
            new ConfigDescription("Radius (metres) around the float where fish gather.",
                new AcceptableValueRange<float>(3f, 40f)));

        LocalBiomeAlwaysShows = cfg.Bind("4 - Species", "Local Biome Always Shows", true,
            "The biome you are standing in always shows its own fish, even before its boss is beaten.");
        RequireBossForOthers = cfg.Bind("4 - Species", "Boss Unlocks Other Biomes", true,
            "Fish from a different biome appear anywhere once that biome's boss is defeated. Off = every biome's fish are always available.");
        BiomeWeights = cfg.Bind("4 - Species", "Biome Weights", false,
            "Fish from the biome you are fishing in appear more often than fish from other biomes (e.g. Ashlands water yields mostly Ashlands fish).");
        LocalBiomeShare = cfg.Bind("4 - Species", "Local Biome Share", 0.7f,
            new ConfigDescription("With Biome Weights on: share of fish that come from the local biome (0-1). The rest are other unlocked biomes, by rarity.",
                new AcceptableValueRange<float>(0f, 1f)));

        BaseTreasureChance = cfg.Bind("5 - Rewards", "Treasure Chance", 0.15f,
            new ConfigDescription("Base chance a caught fish also yields biome treasure.",
                new AcceptableValueRange<float>(0f, 1f)));
        BaseLunkerChance = cfg.Bind("5 - Rewards", "Lunker Chance", 0.03f,
            new ConfigDescription("Base chance a hooked fish is a rare, tougher lunker with better rewards.",
                new AcceptableValueRange<float>(0f, 1f)));
        // RewardBonusAt returns skill times this value, so at the default 0.25 a skill of 0.5 adds
        // 0.125.
        SkillRewardBonus = cfg.Bind("5 - Rewards", "Skill Reward Bonus", 0.25f,
            new ConfigDescription("Most extra treasure/lunker chance that Fishing skill can add (added at level 100).",
                new AcceptableValueRange<float>(0f, 1f)));
        SkillXpMultiplier = cfg.Bind("5 - Rewards", "Skill XP Multiplier", 1f,
            new ConfigDescription("Multiplier on all Fishing XP gained.",
                new AcceptableValueRange<float>(0.1f, 5f)));
        DistanceBonus = cfg.Bind("5 - Rewards", "Distance Bonus", 0.5f,
            new ConfigDescription("How much cast distance affects difficulty and rewards. 0 = no effect, 1 = full. Further casts are harder but give more XP, better quality, and higher lunker/treasure chance.",
                new AcceptableValueRange<float>(0f, 1f)));
        // Bound after the reward entries but filed under the "1 - Fight" section by its section
        // string, so it sits with the other fight settings.
        BaseStaminaRate = cfg.Bind("1 - Fight", "Base Stamina Drain", 1f,
            new ConfigDescription("Base stamina drained per second during a fight, scaled up by fish difficulty and distance and down by skill. At 1.0, the hardest possible fish costs ~80 stamina for a perfect catch.",
                new AcceptableValueRange<float>(0.1f, 5f)));
        TreasureLoot = cfg.Bind("5 - Rewards", "Treasure Loot",
            "Coins:20:60:30, Amber:1:3:20, AmberPearl:1:2:8, Ruby:1:1:4, FishingBait:5:15:25",
            "Treasure entries as Prefab:min:max:weight, comma separated. This table is used for every biome.");
    }

    /// <summary>Fight tuning for a skill level in 0..1, scaled by SkillEase.</summary>
    public static MinigameTuning TuningFor(float skill)
    {
        // Read once per call, so a change made while the game runs applies from the next call on.
        float ease = SkillEase.Value;
        // Skill and ease enter only as the product skill*ease, and at skill 0 every field equals
        // its SkillCurve base. Example with skill 1 and the default ease 0.85: DriftSpeed =
        // DriftBase * (1 - 0.85) = 0.15 * DriftBase, and DrainRate = DrainBase * (1 -
        // DrainSkillReduction * 0.85). Nothing here clamps skill.
        return new MinigameTuning
        {
            CentreRadius = SkillCurve.CentreBase + SkillCurve.CentreSkillBonus * skill * ease,
            DriftSpeed = SkillCurve.DriftBase * (1f - skill * ease),
            FillRate = SkillCurve.FillBase * (1f + SkillCurve.FillSkillBonus * skill * ease),
            DrainRate = SkillCurve.DrainBase * (1f - SkillCurve.DrainSkillReduction * skill * ease),
        };
    }

    /// <summary>Multiplier on treasure/lunker chance from Fishing skill (0..SkillRewardBonus).</summary>
    public static float RewardBonusAt(float skill) => skill * SkillRewardBonus.Value;
}
