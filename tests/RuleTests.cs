/*
 * Unit tests that pin down the fishing mod's rules by driving its static services and the minigame
 * model directly, mostly inside a disposable World fixture that builds the scene, player, float
 * and catalog each test needs. Tests change shared ModConfig values and then assert exact weights,
 * progress values, radii and reward outputs, so each expected number is a worked example of a
 * rule. Random outcomes are checked with seeded generators and tolerance ranges rather than exact
 * sequences.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ChillHook.Tests;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void BiomeUnlock_BossKeysAlwaysOnAndNoZoneSystem()
    {
        using var w = new World();
        // With the local-biome override off, only the unlock rules decide. Meadows and Ocean need
        // no boss key, while AshLands and DeepNorth open together once the defeated_fader global
        // key is set.
        ModConfig.LocalBiomeAlwaysShows.Value = false;
        Assert.True(BiomeUnlock.IsBiomeUnlocked(Heightmap.Biome.Meadows) && BiomeUnlock.IsBiomeUnlocked(Heightmap.Biome.Ocean));
        Assert.False(BiomeUnlock.IsBiomeUnlocked(Heightmap.Biome.AshLands) || BiomeUnlock.IsBiomeUnlocked(Heightmap.Biome.DeepNorth));
        w.Zone.SetGlobalKey("defeated_fader");
        Assert.True(BiomeUnlock.IsBiomeUnlocked(Heightmap.Biome.AshLands) && BiomeUnlock.IsBiomeUnlocked(Heightmap.Biome.DeepNorth));
        // Plains is still locked at this point, so a Plains request at a Plains spot is refused.
        Assert.False(BiomeUnlock.IsAvailable(Heightmap.Biome.Plains, Heightmap.Biome.Plains));

        // Once the zone object is gone, keyed biomes read as locked again, but keyless ones such
        // as Ocean still report unlocked.
        Object.Destroy(w.Zone.gameObject);
        Assert.False(BiomeUnlock.IsBiomeUnlocked(Heightmap.Biome.AshLands));
        Assert.True(BiomeUnlock.IsBiomeUnlocked(Heightmap.Biome.Ocean));
    }

    [Fact]
    public void BiomeUnlock_BaitFilterTiersAndDifficulty()
    {
        using var w = new World();
        // The bait filter is off by default, so even matching bait filters nothing until the
        // setting is turned on.
        Assert.False(BiomeUnlock.BaitFiltersTo("FishingBaitSwamp", Heightmap.Biome.Swamp));
        ModConfig.BiomeBaitFilter.Value = true;
        Assert.True(BiomeUnlock.BaitFiltersTo("FishingBaitCave", Heightmap.Biome.Mountain));
        Assert.False(BiomeUnlock.BaitFiltersTo("FishingBaitCave", Heightmap.Biome.Swamp));
        // Plain FishingBait and a null bait name never filter, so they keep the full pool.
        Assert.False(BiomeUnlock.BaitFiltersTo("FishingBait", Heightmap.Biome.Meadows));
        Assert.False(BiomeUnlock.BaitFiltersTo(null, Heightmap.Biome.Meadows));

        // BiomeTier maps Meadows to 0, Ocean to 1, DeepNorth to 8, and None to 4.
        Assert.Equal(new[] { 0, 1, 8, 4 }, new[] { Heightmap.Biome.Meadows, Heightmap.Biome.Ocean, Heightmap.Biome.DeepNorth, Heightmap.Biome.None }.Select(BiomeUnlock.BiomeTier));
        // Difficulty is 0 for the lowest tier and reaches 1 for DeepNorth at quality 9. Plains at
        // quality 3 is expected at about 0.547.
        Assert.Equal(0.547f, BiomeUnlock.DifficultyFor(Heightmap.Biome.Plains, 3), 3);
        Assert.Equal(0f, BiomeUnlock.DifficultyFor(Heightmap.Biome.Meadows, 5));
        Assert.Equal(1f, BiomeUnlock.DifficultyFor(Heightmap.Biome.DeepNorth, 9));
    }

    [Fact]
    public void FishCatalog_CandidatesAndLocalShare()
    {
        using var w = new World();
        GameObject perch = w.FishPrefab("Fish1"), troll = w.FishPrefab("Fish5"), cod = w.FishPrefab("Fish8");
        // The cod is passed apart from the biome-tagged pairs and appears in every pool below at
        // weight 2.4.
        w.Catalog(new[] { (perch, Heightmap.Biome.Meadows), (troll, Heightmap.Biome.Swamp) }, cod);
        Dictionary<string, float> Pool(Heightmap.Biome here, string bait = "FishingBait") =>
            FishCatalog.Candidates(here, bait).ToDictionary(e => e.Prefab.name, e => e.Weight);

        Assert.Equal(new Dictionary<string, float> { ["Fish1"] = 10f, ["Fish5"] = 5f, ["Fish8"] = 2.4f }, Pool(Heightmap.Biome.Swamp));
        ModConfig.BiomeBaitFilter.Value = true;
        // With the filter on, Swamp bait in the Swamp leaves only the Swamp fish.
        Assert.Equal(new[] { "Fish5" }, Pool(Heightmap.Biome.Swamp, "FishingBaitSwamp").Keys);

        ModConfig.BiomeBaitFilter.Value = false;
        ModConfig.BiomeWeights.Value = true;
        ModConfig.LocalBiomeShare.Value = 0.5f;
        // With biome weights on, a fish tied to another biome drops out entirely, and here the
        // others keep their base weights.
        Assert.Equal(new Dictionary<string, float> { ["Fish1"] = 10f, ["Fish8"] = 2.4f }, Pool(Heightmap.Biome.Mountain));
        // The expected 8.7 is half of the unfiltered Swamp total (10 + 5 + 2.4 = 17.4), matching a
        // local share of 0.5.
        Assert.Equal(8.7f, Pool(Heightmap.Biome.Swamp)["Fish5"], 3);
        ModConfig.LocalBiomeShare.Value = 1f;
        // A share of 1 leaves only the local fish, and a share of 0 removes it.
        Assert.Equal(new[] { "Fish5" }, Pool(Heightmap.Biome.Swamp).Keys);
        ModConfig.LocalBiomeShare.Value = 0f;
        Assert.DoesNotContain("Fish5", Pool(Heightmap.Biome.Swamp).Keys);
    }

    [Fact]
    public void FishCatalog_PickByWeight()
    {
        // An empty list and a list whose only weight is zero both yield null.
        Assert.Null(FishCatalog.Pick(new List<FishEntry>()));
        Assert.Null(FishCatalog.Pick(new List<FishEntry> { new FishEntry { Weight = 0f } }));
        FishEntry rare = new FishEntry { Weight = 1f }, common = new FishEntry { Weight = 3f };
        // The seed makes the 4000 draws repeatable. A 1:3 weighting expects about 3000 picks of
        // the common entry, and the test allows ±200.
        UnityEngine.Random.InitState(7);
        int n = Enumerable.Range(0, 4000).Count(_ => FishCatalog.Pick(new List<FishEntry> { rare, common }) == common);
        Assert.InRange(n, 2800, 3200);
    }

    [Fact]
    public void MinigameCore_FillDrainLoseCatchAndFreeze()
    {
        var core = new MinigameCore(0f, new SystemRng(1)) { DriftSpeed = 0f };
        // One second at the starting position fills progress by 0.33.
        core.Step(0f, 0f, 1f);
        Assert.Equal(0.33f, core.Progress, 4);
        // Steps with zero or negative time leave progress unchanged.
        core.Step(0f, 0f, 0f);
        core.Step(0f, 0f, -1f);
        Assert.Equal(0.33f, core.Progress, 4);

        core.DotX = 100f;
        // Off centre, progress drains 0.1 per second, so 0.5 s takes 0.33 to 0.28. Another 2.7 s
        // leaves 0.01, and a further 0.1 s empties it and sets Lost.
        core.Step(1000f, 0f, 0.5f);
        Assert.Equal(0.28f, core.Progress, 4);
        core.Step(1000f, 0f, 2.7f);
        Assert.False(core.Lost);
        core.Step(1000f, 0f, 0.1f);
        Assert.True(core.Lost);
        // PeakProgress keeps the 0.33 high point after the loss. Later steps no longer move the
        // dot.
        Assert.Equal(0.33f, core.PeakProgress, 4);
        float x = core.DotX;
        core.Step(0f, 0f, 1f);
        Assert.Equal(x, core.DotX);

        var won = new MinigameCore(0f, new SystemRng(1)) { DriftSpeed = 0f, Progress = 0.99f };
        // 0.99 plus 0.33 is capped at exactly 1 and marks the catch without a loss.
        won.Step(0f, 0f, 1f);
        Assert.True(won.Caught && !won.Lost);
        Assert.Equal(1f, won.Progress);

        // Difficulties of 5 and -5 give the extremes: radius 30 and drift 300 for hard, radius 50
        // and drift 100 for easy.
        var hard = new MinigameCore(0f, new SystemRng(1), 5f);
        var easy = new MinigameCore(0f, new SystemRng(1), -5f);
        Assert.Equal(30f, hard.CentreRadius, 4);
        Assert.Equal((300f, 50f, 100f), (hard.DriftSpeed, easy.CentreRadius, easy.DriftSpeed));
    }

    [Fact]
    public void CatchSession_OwnerOnlyAndNewSessionEndsOld()
    {
        using var w = new World();
        var prefab = w.FishPrefab("Fish1");
        var first = w.Float;
        // A float cast by another player instance gets a catch but starts no session, so only the
        // owner fights.
        w.Float = w.Cast(Object.Instantiate(w.Player.gameObject, Vector3.up, Quaternion.identity).GetComponent<Player>());
        w.Hook(prefab);
        Assert.NotNull(w.Float.GetCatch());
        Assert.Null(CatchSession.Active);

        w.Float = first;
        w.Hook(prefab);
        // Hooking on a new float for the same player destroys the first float (Unity null) and
        // starts a fight that blocks input. After 15 s of frames the fight has ended and input is
        // released.
        w.Float = w.Cast(w.Player, 12f);
        w.Hook(prefab);
        Assert.True(first == null);
        Assert.True(CatchSession.IsFighting);
        Assert.True(InputCapture.IsBlocked);
        World.Frames(15f);
        Assert.False(InputCapture.IsBlocked);
    }

    [Fact]
    public void CatchSession_StaminaDryOnTheFillingStepEscapes()
    {
        using var w = new World();
        w.Hook(w.FishPrefab("Fish1"));
        World.Frames(1.1f);
        // Progress is one small step from full while stamina runs out in that same step. The loss
        // wins, so there is a get-away message and nothing is dropped.
        World.ActiveCore().Progress = 0.9999f;
        w.Player.m_stamina = 0.0001f;
        World.Frames(0.02f);
        Assert.Equal("The fish got away.", w.Player.m_messages.Last());
        Assert.Empty(w.DroppedAtPlayer());
    }

    [Fact]
    public void CatchSession_PerfectQualityCappedAtMax()
    {
        using var w = new World();
        w.Hook(w.FishPrefab("Fish1", quality: 3, maxQuality: 3));
        World.Frames(15f);
        // A perfect catch does not raise quality past the prefab's maximum of 3.
        Assert.Equal(3, w.DroppedAtPlayer().Single().m_itemData.m_quality);
    }

    [Fact]
    public void CatchSession_SkillEasesFightReachesTheFight()
    {
        float NetWidth(float ease)
        {
            using var w = new World();
            w.Player.m_skills.m_levels[Skills.SkillType.Fishing] = 100f;
            // Standing on the float makes the distance zero, so only skill and ease change the net
            // width.
            w.Player.transform.position = w.Float.transform.position;
            ModConfig.SkillEase.Value = ease;
            w.Hook(w.FishPrefab("Fish1"));
            return GUI.drawn.Single(d => d.color.Equals(new Color(0.25f, 0.55f, 0.22f, 0.4f))).rect.width;
        }
        // Full skill gives a net width of 50 with no ease and 116 with full ease, both scaled by
        // 200/140 in the drawn bar.
        Assert.Equal(50f / 140f * 200f, NetWidth(0f), 2);
        Assert.Equal(116f / 140f * 200f, NetWidth(1f), 2);
    }

    [Fact]
    public void CatchSession_DifficultyFromTierQualityAndDistance()
    {
        using var w = new World();
        var fish = w.FishPrefab("Fish7", quality: 3, maxQuality: 4);
        w.Catalog(new[] { (fish, Heightmap.Biome.Plains) });
        w.Hook(fish);
        // Expected difficulty is the Plains tier value plus half the player-to-float distance over
        // 50. It then shrinks the skill-based centre radius by 40% per unit of difficulty.
        float difficulty = 0.547f + Vector3.Distance(w.Player.transform.position, w.Float.transform.position) / 50f * 0.5f;
        Assert.Equal(SkillCurve.CentreRadius(0.5f * 0.85f) * (1f - difficulty * 0.4f), World.ActiveCore().CentreRadius, 1);
    }

    [Fact]
    public void CatchSession_StickSteersWhileTheMouseRests()
    {
        using var w = new World();
        w.Hook(w.FishPrefab("Fish1"));
        // Frames run past 1 s before the stick input starts. Holding the stick right for 2 s
        // pushes the dot beyond 100, and a leftward mouse alone later pulls it below -80.
        World.Frames(1.1f);
        ZInput.m_leftStick = new Vector2(1f, 0f);
        World.Frames(2f);
        Assert.True(World.ActiveCore().DotX > 100f);
        ZInput.m_leftStick = default;
        World.Mouse(-1f);
        World.Frames(1f);
        Assert.True(World.ActiveCore().DotX < -80f);
    }

    [Fact]
    public void MinigameHud_CaughtHintAndMarker()
    {
        using var w = new World();
        MinigameHud.Show(new MinigameCore(0f) { Progress = 1f });
        World.Frames(0.01f);
        // At full progress the HUD shows both the percentage label and the Caught hint, and draws
        // the gold marker. Hide clears all drawing by the next frame.
        Assert.Equal(new[] { "Catch 100%", "Caught!" }, World.Labels);
        Assert.Contains(GUI.drawn, d => d.color.Equals(new Color(0.85f, 0.72f, 0.35f, 1f)));
        MinigameHud.Hide();
        World.Frames(0.01f);
        Assert.Empty(GUI.drawn);
    }

    [Fact]
    public void InputCapture_NestingClampAndReset()
    {
        using var w = new World();
        InputCapture.Acquire();
        InputCapture.Acquire();
        // Acquire and Release nest as a count, so the first Release keeps input blocked. An extra
        // Release does not go below zero, which is why one later Acquire blocks again at once.
        InputCapture.Release();
        Assert.True(InputCapture.IsBlocked);
        InputCapture.Release();
        InputCapture.Release();
        Assert.False(InputCapture.IsBlocked);
        Assert.True(w.Camera.m_mouseCapture);
        InputCapture.Acquire();
        Assert.True(InputCapture.IsBlocked);
        Assert.False(w.Camera.m_mouseCapture);

        // Reset unblocks input and shows the cursor, but camera mouse capture stays off until the
        // next Tick restores it.
        InputCapture.Reset();
        Assert.False(InputCapture.IsBlocked);
        Assert.True(Cursor.visible);
        Assert.False(w.Camera.m_mouseCapture);
        InputCapture.Tick();
        Assert.True(w.Camera.m_mouseCapture);
    }

    [Fact]
    public void Rewards_TreasureLootTable()
    {
        // Of the listed loot, only Coins (stack 4–6, weight 1) and the valid Ruby entry (weight 3)
        // can drop. The malformed entries, the empty name and the zero-weight Amber add nothing,
        // so about 3/4 of the 400 drops should be Ruby.
        using var w = new World("[5 - Rewards]\nTreasure Chance = 1\nTreasure Loot = Junk, Ruby:x:1:5, :1:1:9, Amber:1:1:0, Coins:4:6:1, Ruby:1:1:3\n");
        w.Item("Coins");
        w.Item("Ruby");
        for (int i = 0; i < 400; i++) Rewards.GiveCatch(w.Player, Heightmap.Biome.Meadows, 0f, false, false, 1, 0f);
        var drops = w.DroppedAtPlayer();
        Assert.Equal(400, drops.Count);
        Assert.All(drops.Where(d => d.name == "Coins(Clone)"), d => Assert.InRange(d.m_itemData.m_stack, 4, 6));
        Assert.InRange(drops.Count(d => d.name == "Ruby(Clone)"), 260, 340);
    }

    [Fact]
    public void Rewards_XpAndLunker()
    {
        using var w = new World("[5 - Rewards]\nTreasure Chance = 0\nSkill Reward Bonus = 0\nSkill XP Multiplier = 2\n");
        // The catch result carries the Perfect and Lunker tags plus 9 XP under the ×2 multiplier.
        Assert.Equal(" Perfect! Lunker! +9 Fishing XP", Rewards.GiveCatch(w.Player, Heightmap.Biome.Meadows, 0f, true, true, 1, 1f));
        // The first loss adds 1 XP for a total of 10. The second loss, with zero for that
        // argument, adds nothing.
        Rewards.GiveLoss(w.Player, 0f, 0.5f, 0f);
        Assert.Equal(10f, w.Xp, 4);
        Rewards.GiveLoss(w.Player, 0f, 0f, 1f);
        Assert.Equal(10f, w.Xp, 4);

        ModConfig.BaseLunkerChance.Value = 0f;
        // A base lunker chance of 0 never rolls true even with maximal inputs, and a chance of 1
        // always does even with zero inputs.
        Assert.False(Rewards.RollLunker(1f, 1f));
        ModConfig.BaseLunkerChance.Value = 1f;
        Assert.True(Rewards.RollLunker(0f, 0f));
    }
}
