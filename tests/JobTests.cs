/*
 * Builds a fresh World for each test inside a using block, either sets ModConfig values directly
 * or passes settings text that becomes the config file, then drives frames and the mouse. Results
 * are checked through CatchSession, FishCatalog, InputCapture, the player's messages, stamina and
 * inventory, GUI.drawn and the dropped items. Targets is read once from the plug-in assembly's
 * patch attributes, so J1 can check that each patched method is owned by Plugin.ModGUID while the
 * plug-in is loaded and by nothing of it afterwards. FloatTolerance and Script make float
 * comparisons and random draws repeatable.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ChillHook.Tests;

/// <summary>One test a job of JOBS.md, through the plug-in as the loader and the game run it.</summary>
public class JobTests
{
    /// <summary>
    /// Each type in the plug-in assembly carrying a class-level HarmonyPatch is resolved through
    /// AccessTools.Method, using the declaring type, method name and argument types its attribute
    /// records; J1 expects nine.
    /// </summary>
    static readonly MethodBase[] Targets = typeof(Plugin).Assembly.GetTypes()
        .Select(t => t.GetCustomAttribute<HarmonyPatch>()?.info)
        .Where(i => i != null)
        .Select(i => (MethodBase)AccessTools.Method(i.declaringType, i.methodName, i.argumentTypes))
        .ToArray();

    /// <summary>
    /// GetPatchInfo gives null for a method that was never patched, so ?. together with == true
    /// turns that case into false instead of throwing.
    /// </summary>
    static bool Patched(MethodBase m) => Harmony.GetPatchInfo(m)?.Owners.Contains(Plugin.ModGUID) == true;

    [Fact]
    public void J1_LoadAndUnload()
    {
        var log = new StringWriter();
        // Console output is sent to log so the plug-in's load line can be found in it.
        Console.SetOut(log);
        var foreign = new Harmony("other.mod");
        // Another owner's empty postfix on Player.TakeInput shows that unloading removes only
        // ChillHook's own patches; the finally block removes it so later tests don't meet it.
        foreign.Patch(AccessTools.Method(typeof(Player), "TakeInput"), postfix: new HarmonyMethod(typeof(JobTests), nameof(Foreign)));
        try
        {
            using var w = new World();
            Assert.Contains("ChillHook v1.0.3 loaded.", log.ToString());
            Assert.Equal(9, Targets.Length);
            Assert.All(Targets, m => Assert.True(Patched(m), m.Name));
            Assert.True(ModConfig.MinigameEnabled.Value);

            w.Hook(w.FishPrefab("Fish1"));
            Assert.True(CatchSession.IsFighting);
            // Destroying the loader mid-fight must end the session, show the cursor, free the
            // controller's input and unpatch every target.
            UnityEngine.Object.Destroy(w.Loader);
            Assert.Null(CatchSession.Active);
            Assert.True(Cursor.visible);
            Assert.True(w.Player.GetComponent<PlayerController>().TakeInput(true));
            Assert.All(Targets, m => Assert.False(Patched(m), m.Name));
            Assert.Contains("other.mod", Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), "TakeInput")).Owners);
        }
        finally
        {
            foreign.UnpatchAll("other.mod");
        }
    }

    static void Foreign() { }

    [Fact]
    public void J2_SettingsFile()
    {
        // Settings text for the file before load: 99 is clamped to the range's top of 12 and -2 to
        // 0, while 5.5 lies within its range and stays.
        using var w = new World("[3 - Fish Nearby]\nTarget Fish Nearby = 99\nSpawn Radius = 5.5\n[1 - Fight]\nSkill Eases Fight = -2\n");
        Assert.Equal(12, ModConfig.TargetFishNearby.Value);
        Assert.Equal(5.5f, ModConfig.SpawnRadius.Value);
        Assert.Equal(0f, ModConfig.SkillEase.Value);

        string text = File.ReadAllText(World.Cfg);
        // There is one uncommented line with " = " per bound entry, so 23 is the number of
        // settings; headers and description lines are excluded.
        Assert.Equal(23, text.Split('\n').Count(l => !l.StartsWith("#") && l.Contains(" = ")));
        // Everything before the Hooking header; sections are saved in ordinal name order, so [1 -
        // Fight] opens the file.
        string fight = text.Substring(0, text.IndexOf("[2 - Hooking]"));
        Assert.StartsWith("[1 - Fight]", text);
        Assert.Contains("## Base stamina drained per second", fight);
        Assert.Contains("Base Stamina Drain = 1", fight);
        Assert.Contains("Target Fish Nearby = 12", text);
    }

    [Fact]
    public void J3_FishCatalog()
    {
        using var w = new World();
        GameObject perch = w.FishPrefab("Fish1"), pike = w.FishPrefab("Fish2"), puffer = w.FishPrefab("Fish12"), cod = w.FishPrefab("Fish8");
        // Pike is listed twice, first under BlackForest; puffer's spawner has two biome flags; cod
        // is passed apart and named by no spawner. The first listing must win, the two flags must
        // resolve to Swamp and cod must resolve to None.
        w.Catalog(new[]
        {
            (perch, Heightmap.Biome.Meadows), (pike, Heightmap.Biome.BlackForest), (pike, Heightmap.Biome.Plains),
            (puffer, Heightmap.Biome.BlackForest | Heightmap.Biome.Swamp),
        }, cod);

        Assert.Equal(Heightmap.Biome.Meadows, FishCatalog.BiomeOf(perch.GetComponent<Fish>()));
        Assert.Equal(Heightmap.Biome.BlackForest, FishCatalog.BiomeOf(pike.GetComponent<Fish>()));
        Assert.Equal(Heightmap.Biome.Swamp, FishCatalog.BiomeOf(puffer.GetComponent<Fish>()));
        Assert.Equal(Heightmap.Biome.None, FishCatalog.BiomeOf(cod.GetComponent<Fish>()));
        // The clone is a new object named Fish2(Clone), yet it must be filed like its prefab.
        var clone = UnityEngine.Object.Instantiate(pike, Vector3.up, Quaternion.identity);
        Assert.Equal(Heightmap.Biome.BlackForest, FishCatalog.BiomeOf(clone.GetComponent<Fish>()));
    }

    [Fact]
    public void J4_FishComeToYou()
    {
        using var w = new World("[2 - Hooking]\nAuto Hook = false\n[3 - Fish Nearby]\nTarget Fish Nearby = 2\nSpawn Check Seconds = 1\nSpawn Radius = 6\n");
        var perch = w.FishPrefab("Fish1");
        perch.GetComponent<Fish>().m_speed = 0f;
        var pike = w.FishPrefab("Fish2");
        w.Catalog(new[] { (perch, Heightmap.Biome.Meadows), (pike, Heightmap.Biome.BlackForest) });
        Fish[] Near() => UnityEngine.Object.FindObjectsOfType<Fish>();

        // Waits up to 90 frames (1.5 s) for the first fish; 0.9 s later there is still only one,
        // and within 3 s more the target of two is reached.
        for (int i = 0; i < 90 && Near().Length == 0; i++) Engine.Frame(1f / 60f);
        World.Frames(0.9f);
        Assert.Single(Near());
        World.Frames(3f);
        Assert.Equal(2, Near().Length);
        // Fish left beyond the radius stop counting and, a minute on, are despawned; not one on a line.
        Fish held = Near()[0];
        // Setting m_catch puts one fish on the line. Moving the float 20 m leaves both fish
        // outside the 6 m radius, so two new ones spawn near it, the free old one is despawned
        // after a minute and the held one stays, giving 3.
        w.Cast(null).m_catch = held;
        w.Float.transform.position += new Vector3(20f, 0f, 0f);
        World.Frames(65f);
        Assert.Equal(3, Near().Length);
        UnityEngine.Object.Destroy(held.gameObject);
        Assert.All(Near(), f => Assert.Equal("Fish1(Clone)", f.name));
        Assert.All(Near(), f => Assert.InRange(Vector3.Distance(f.transform.position, w.Float.transform.position), 0f, 6f));

        // With FishComeToYou off, the fish removed next is not replaced: one remains after 3 s.
        ModConfig.FishComeToYou.Value = false;
        UnityEngine.Object.Destroy(Near()[0].gameObject);
        World.Frames(3f);
        Assert.Single(Near());
    }

    [Fact]
    public void J5_SpeciesByBiome()
    {
        using var w = new World();
        GameObject perch = w.FishPrefab("Fish1"), pike = w.FishPrefab("Fish2"), troll = w.FishPrefab("Fish5");
        w.Catalog(new[] { (perch, Heightmap.Biome.Meadows), (pike, Heightmap.Biome.BlackForest), (troll, Heightmap.Biome.Swamp) });
        string[] Pool(Heightmap.Biome here) => FishCatalog.Candidates(here, "FishingBait").Select(e => e.Prefab.name).OrderBy(n => n).ToArray();

        // In Swamp water with no boss key, the pool holds the Meadows perch and the local troll;
        // defeated_gdking adds the pike, and turning off LocalBiomeAlwaysShows drops the troll
        // again.
        Assert.Equal(new[] { "Fish1", "Fish5" }, Pool(Heightmap.Biome.Swamp));
        w.Zone.SetGlobalKey("defeated_gdking");
        Assert.Equal(new[] { "Fish1", "Fish2", "Fish5" }, Pool(Heightmap.Biome.Swamp));
        ModConfig.LocalBiomeAlwaysShows.Value = false;
        Assert.Equal(new[] { "Fish1", "Fish2" }, Pool(Heightmap.Biome.Swamp));
        ModConfig.RequireBossForOthers.Value = false;
        // With the boss rule off, Meadows water also draws all three.
        Assert.Equal(new[] { "Fish1", "Fish2", "Fish5" }, Pool(Heightmap.Biome.Meadows));

        ModConfig.BiomeWeights.Value = true;
        ModConfig.LocalBiomeShare.Value = 0.8f;
        var pool = FishCatalog.Candidates(Heightmap.Biome.Swamp, "FishingBait");
        float local = pool.Where(e => e.NativeBiome == Heightmap.Biome.Swamp).Sum(e => e.Weight);
        // The weights of fish native to the water must make up 80% of the pool's total weight, to
        // three decimal places.
        Assert.Equal(0.8f, local / pool.Sum(e => e.Weight), 3);
    }

    [Fact]
    public void J6_BaitRules()
    {
        using var w = new World(water: Heightmap.Biome.Swamp);
        GameObject perch = w.FishPrefab("Fish1"), troll = w.FishPrefab("Fish5");
        w.Catalog(new[] { (perch, Heightmap.Biome.Meadows), (troll, Heightmap.Biome.Swamp) });
        Fish p = perch.GetComponent<Fish>(), t = troll.GetComponent<Fish>();

        // With AllBaitsWork on, the perch takes the float's bait; with it off, the perch refuses
        // that bait and takes only Fish1Bait.
        Assert.True(p.TestBate(w.Float));
        ModConfig.AllBaitsWork.Value = false;
        Assert.False(p.TestBate(w.Float));
        w.Float.m_bait = "Fish1Bait";
        Assert.True(p.TestBate(w.Float));

        ModConfig.AllBaitsWork.Value = true;
        // BiomeBaitFilter then ties swamp bait to swamp fish: the perch refuses it, the troll
        // takes it, and the pool holds only the troll.
        ModConfig.BiomeBaitFilter.Value = true;
        w.Float.m_bait = "FishingBaitSwamp";
        Assert.False(p.TestBate(w.Float));
        Assert.True(t.TestBate(w.Float));
        Assert.Equal(new[] { troll }, FishCatalog.Candidates(Heightmap.Biome.Swamp, "FishingBaitSwamp").Select(e => e.Prefab));
    }

    [Fact]
    public void J7_AutoHook()
    {
        using var w = new World();
        var fish = UnityEngine.Object.Instantiate(w.FishPrefab("Fish1"), Vector3.up, Quaternion.identity).GetComponent<Fish>();
        var stranger = w.Cast(w.Player, 20f);
        // A float whose net view is not owned here must ignore a nibble, even one with the right
        // bait.
        stranger.m_nview.m_isOwner = false;

        stranger.RPC_Nibble(0L, fish, true);
        Assert.Null(stranger.GetCatch());
        // Wrong bait never hooks, and right bait hooks only while AutoHook is on.
        w.Float.RPC_Nibble(0L, fish, false);
        Assert.Null(w.Float.GetCatch());
        ModConfig.AutoHook.Value = false;
        w.Float.RPC_Nibble(0L, fish, true);
        Assert.Null(w.Float.GetCatch());
        ModConfig.AutoHook.Value = true;
        w.Float.RPC_Nibble(0L, fish, true);
        Assert.Same(fish, w.Float.GetCatch());
    }

    [Fact]
    public void J8_BaitUsedOnHook()
    {
        using var w = new World("[1 - Fight]\nMinigame Enabled = false\n");
        w.Hook(w.FishPrefab("Fish1"));
        // The second hook, made with BaitConsumedOnHook off, must leave the count at the 9 left by
        // the first.
        Assert.Equal(9, w.Player.GetInventory().CountItems("FishingBait"));

        ModConfig.BaitConsumedOnHook.Value = false;
        w.Float = w.Cast(w.Player);
        w.Hook(w.FishPrefab("Fish2"));
        Assert.Equal(9, w.Player.GetInventory().CountItems("FishingBait"));
    }

    [Fact]
    public void J9_CatchFight()
    {
        using var w = new World();
        var fish = w.Hook(w.FishPrefab("Fish1"));
        // The hook posts only "Get ready!"; for the first 0.9 s stamina is untouched and the
        // "Catch 20%" label shows.
        Assert.Equal("Get ready!", w.Player.m_messages.Single());
        Vector3 held = fish.transform.position;
        World.Frames(0.9f);
        Assert.Equal(100f, w.Player.m_stamina);
        Assert.Contains("Catch 20%", World.Labels);

        // By 2.9 s the fight drains stamina, the label has changed and the fish is held where it
        // was hooked; ten seconds more with the cursor untouched ends in a catch.
        World.Frames(2f);
        Assert.True(CatchSession.IsFighting);
        Assert.True(w.Player.m_stamina < 100f);
        Assert.DoesNotContain("Catch 20%", World.Labels);
        Assert.Equal(held, fish.transform.position);
        World.Frames(10f);
        Assert.False(CatchSession.IsFighting);
        Assert.StartsWith("Catch!", w.Player.m_messages.Last());
    }

    [Fact]
    public void J10_FightHud()
    {
        using var w = new World();
        var prefab = w.FishPrefab("Fish1");
        var icon = Sprite.Create(new Texture2D(64, 32, TextureFormat.RGBA32, false), new Rect(0f, 0f, 64f, 32f), new Vector2(0.5f, 0.5f));
        prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { icon };
        w.Hook(prefab);

        Assert.Equal(new[] { "Catch 20%", "Keep the fish in the net" }, World.Labels);
        // The fish's own icon is drawn, and the in-net colour shows while the cursor is at the
        // centre; Mouse(1f) moves it to the edge, after which another colour appears and the fish
        // gets away.
        Assert.Contains(GUI.drawn, d => d.texture == icon.texture);
        Assert.Contains(GUI.drawn, d => d.color.Equals(new Color(0.25f, 0.55f, 0.22f, 0.4f)));
        World.Mouse(1f);
        World.Frames(2.5f);
        Assert.Contains(GUI.drawn, d => d.color.Equals(new Color(0.60f, 0.38f, 0.12f, 0.4f)));
        World.Frames(5f);
        Assert.Equal("The fish got away.", w.Player.m_messages.Last());
        Assert.Empty(GUI.drawn);
    }

    [Fact]
    public void J11_InputCapture()
    {
        using var w = new World();
        var controller = w.Player.GetComponent<PlayerController>();
        w.Hook(w.FishPrefab("Fish1"));
        Assert.False(w.Player.TakeInput());
        Assert.False(controller.TakeInput(true));
        // While fighting, the cursor is confined and hidden, and camera mouse capture that is
        // switched on is cleared again within 0.1 s; all three return once the fight ends.
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        Assert.False(Cursor.visible);
        w.Camera.m_mouseCapture = true;
        World.Frames(0.1f);
        Assert.False(w.Camera.m_mouseCapture);

        World.Frames(15f);
        Assert.False(CatchSession.IsFighting);
        Assert.True(w.Player.TakeInput());
        Assert.True(controller.TakeInput(false));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.True(w.Camera.m_mouseCapture);
    }

    [Fact]
    public void J12_LandingAndRewards()
    {
        // Treasure always rolls and a lunker never does, with no skill bonus; Coins must be
        // registered through w.Item for its loot to drop.
        using var w = new World("[5 - Rewards]\nTreasure Chance = 1\nLunker Chance = 0\nSkill Reward Bonus = 0\nTreasure Loot = Coins:2:3:1\n");
        w.Item("Coins");
        w.Hook(w.FishPrefab("Fish1", quality: 1, maxQuality: 3));
        World.Frames(15f);

        var drops = w.DroppedAtPlayer();
        var fish = drops.Single(d => d.name == "Fish1(Clone)");
        var coins = drops.Single(d => d.name == "Coins(Clone)");
        // A quality 1 fish with a maximum of 3 lands at quality 2 on this perfect catch.
        Assert.Equal(2, fish.m_itemData.m_quality);
        Assert.InRange(coins.m_itemData.m_stack, 2, 3);
        Assert.True(w.Xp > 0f);
        Assert.Equal($"Catch! Perfect! +{w.Xp:0.##} Fishing XP, treasure: {coins.m_itemData.m_stack} Coins", w.Player.m_messages.Last());
        Assert.True(w.Float == null);
    }

    [Fact]
    public void J13_Escape()
    {
        using var w = new World();
        w.Hook(w.FishPrefab("Fish1"));
        var core = World.ActiveCore();
        World.Mouse(1f);
        World.Frames(10f);

        Assert.Equal("The fish got away.", w.Player.m_messages.Last());
        Assert.Empty(w.DroppedAtPlayer());
        // The best progress reached, times the distance scale for a 10 m cast.
        Assert.InRange(core.PeakProgress, 0.2f, 0.5f);
        // For a 10.05 m cast the factor is 1 + 10.05 / 50 × 0.5 = 1.1005, so a peak of 0.3 gives
        // 0.33015 XP.
        Assert.Equal(core.PeakProgress * (1f + 10.05f / 50f * 0.5f), w.Xp, 3);
        Assert.True(w.Float == null);
    }

    [Fact]
    public void J14_MinigameOff()
    {
        using var w = new World("[1 - Fight]\nMinigame Enabled = false\n");
        w.Hook(w.FishPrefab("Fish1"));

        // With the minigame off, the catch is immediate: one message, base quality 1, no stamina
        // used and nothing drawn.
        Assert.StartsWith("Catch!", w.Player.m_messages.Single());
        Assert.Equal(1, w.DroppedAtPlayer().Single().m_itemData.m_quality);
        Assert.Equal(100f, w.Player.m_stamina);
        Assert.Empty(GUI.drawn);
        Assert.True(w.Float == null);
    }

    [Fact]
    public void J15_Abandon()
    {
        using var w = new World();
        w.Hook(w.FishPrefab("Fish1"));
        World.Frames(2f);
        // Health 0 mid-fight abandons the fight: no further message or XP, the HUD cleared, input
        // freed and the float gone.
        w.Player.m_health = 0f;
        World.Frames(0.1f);
        Assert.Null(CatchSession.Active);
        Assert.Equal("Get ready!", w.Player.m_messages.Single());
        Assert.Equal(0f, w.Xp);
        Assert.Empty(GUI.drawn);
        Assert.True(w.Player.TakeInput());
        Assert.True(w.Float == null);

        w.Player.m_health = 100f;
        w.Float = w.Cast(w.Player);
        w.Hook(w.FishPrefab("Fish2"));
        // Destroying a float other than the hooked one leaves the fight running; destroying the
        // hooked float ends it and frees input.
        UnityEngine.Object.Destroy(w.Cast(null).gameObject);
        Assert.True(CatchSession.IsFighting);
        UnityEngine.Object.Destroy(w.Float.gameObject);
        Assert.Null(CatchSession.Active);
        Assert.False(InputCapture.IsBlocked);
    }

    /// <summary>
    /// Floats match within 1e-4; GetHashCode is a constant, so a hashed comparison can't separate
    /// values that match.
    /// </summary>
    sealed class FloatTolerance : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-4f;
        public int GetHashCode(float v) => 0;
    }

    sealed class Script : IRng
    {
        float _next;
        /// <summary>
        /// Values run 0.37, 0.74, 0.11, 0.48 and so on from zero, so every new Script yields the
        /// same sequence.
        /// </summary>
        public float Value() => _next = (_next + 0.37f) % 1f;
        public float Range(float lo, float hi) => lo + Value() * (hi - lo);
    }

    [Fact]
    public void J16_TuningCalls()
    {
        using var w = new World();
        var t = ModConfig.TuningFor(1f);
        // The half-skill tuning must equal ForSkill at 0.5 × 0.85 = 0.425.
        var eased = MinigameTuning.ForSkill(0.5f * 0.85f);
        var half = ModConfig.TuningFor(0.5f);
        Assert.Equal(new[] { 106.1f, 15f, 0.351f, 0.0235f, eased.CentreRadius, eased.DriftSpeed, eased.FillRate, eased.DrainRate },
            new[] { t.CentreRadius, t.DriftSpeed, t.FillRate, t.DrainRate, half.CentreRadius, half.DriftSpeed, half.FillRate, half.DrainRate },
            new FloatTolerance());
        // Curve values at skill 0 and at chosen points, for example CentreRadius is 50 at 0 and
        // 116 at 2.
        Assert.Equal(new[] { 50f, 100f, 0.13f, 0.1f, 116f, 50f, 0.39f, 0.055f },
            new[] { SkillCurve.CentreRadius(0f), SkillCurve.DriftSpeed(0f), SkillCurve.FillRate(0f), SkillCurve.DrainRate(0f),
                SkillCurve.CentreRadius(2f), SkillCurve.DriftSpeed(0.5f), SkillCurve.FillRate(1f), SkillCurve.DrainRate(0.5f) },
            new FloatTolerance());

        MinigameCore a = new MinigameCore(0.3f, new Script(), 0.5f), b = new MinigameCore(0.3f, new Script(), 0.5f);
        for (int i = 0; i < 300; i++)
        {
            a.Step(20f, -10f, 0.02f);
            b.Step(20f, -10f, 0.02f);
        }
        // Two cores with identical scripts and inputs must reach the same state after 300 steps of
        // 0.02 s, which is 6 s in all.
        Assert.Equal((a.DotX, a.DotY, a.Progress, a.PeakProgress), (b.DotX, b.DotY, b.Progress, b.PeakProgress));
    }
}
