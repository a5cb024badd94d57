// The host's part, and no more: loads ChillHook as the BepInEx loader does, builds a small world from
// the stand-ins in stubs/, casts one float and runs frames until the cast ends, printing what happens.
using System;
using System.Collections.Generic;
using System.Linq;
using ChillHook;
using HarmonyLib;
using UnityEngine;

// Reads options as name and value pairs over defaults, adds Plugin to a live object, then builds
// each world singleton through Woken so its fields are set before it wakes, and places the player
// and one float. The loop steps the engine at 60 frames a second and reports only changes,
// comparing against what it kept from the last frame: counters of printed entries, a set of
// objects already seen, the bait count, the Fishing total and a once-a-second HUD clock.
// Destroying the loader last shows what unloading leaves.
var opt = new Dictionary<string, string>
{
    ["biome"] = "Meadows", ["bait"] = "FishingBait", ["bosses"] = "none",
    ["level"] = "20", ["distance"] = "15", ["steer"] = "centre",
};
// Arguments are taken two at a time as name and value, with leading dashes stripped; an odd last
// argument is ignored and an unknown name only adds a key, so "--biome swamp --steer edge" changes
// two defaults and keeps the rest.
for (int i = 0; i + 1 < args.Length; i += 2) opt[args[i].TrimStart('-')] = args[i + 1];
// ignoreCase is true, so "swamp" parses; a name that Heightmap.Biome lacks throws and ends the
// run.
var biome = Enum.Parse<Heightmap.Biome>(opt["biome"], true);
string bait = opt["bait"], steer = opt["steer"];
float distance = float.Parse(opt["distance"], System.Globalization.CultureInfo.InvariantCulture);
Console.WriteLine($"Cast: {biome} water, bait {bait}, bosses {opt["bosses"]}, Fishing {opt["level"]}, {distance} m, steering {steer}");

// 1. The loader: a GameObject with Plugin added, before the world wakes.
var loader = new GameObject("BepInEx_Manager");
loader.AddComponent<Plugin>();

// 2. The world. Prefabs are held, not live; each fish takes its own bait in the game's own test.
var fishes = new (string name, Heightmap.Biome biome, string bait)[]
{
    ("Fish1", Heightmap.Biome.Meadows, "FishingBait"), ("Fish2", Heightmap.Biome.BlackForest, "FishingBaitForest"),
    ("Fish5", Heightmap.Biome.Swamp, "FishingBaitSwamp"), ("Fish4_cave", Heightmap.Biome.Mountain, "FishingBaitCave"),
    ("Fish7", Heightmap.Biome.Plains, "FishingBaitPlains"), ("Fish9", Heightmap.Biome.Mistlands, "FishingBaitMistlands"),
    ("Fish11", Heightmap.Biome.AshLands, "FishingBaitAshlands"), ("Fish10", Heightmap.Biome.DeepNorth, "FishingBaitDeepNorth"),
    ("Fish3", Heightmap.Biome.Ocean, "FishingBaitOcean"),
    // One spawner covering two biomes, and one fish that no spawn list names.
    ("Fish12", Heightmap.Biome.BlackForest | Heightmap.Biome.Swamp, "FishingBaitSwamp"), ("Fish8", Heightmap.Biome.None, "FishingBaitOcean"),
};
var icon = Sprite.Create(new Texture2D(64, 32, TextureFormat.RGBA32, false), new Rect(0, 0, 64, 32), new Vector2(0.5f, 0.5f));
GameObject Item(string name, int maxQuality)
{
    var go = GameObject.CreatePrefab(name);
    var drop = go.AddComponent<ItemDrop>();
    drop.m_itemData.m_shared.m_maxQuality = maxQuality;
    drop.m_itemData.m_shared.m_icons = new[] { icon };
    return go;
}
// Select keeps the order of fishes, so prefabs[i] pairs with fishes[i]; the spawn lists below
// index both arrays together.
var prefabs = fishes.Select(f =>
{
    var go = Item(f.name, 4);
    go.AddComponent<Fish>().m_baits.Add(f.bait);
    return go;
}).ToList();

// The object is made inactive before the component is added, so AddComponent does not wake it;
// setUp fills the fields first, and SetActive(true) then wakes every component.
GameObject Woken<T>(Action<T> setUp) where T : Component
{
    var go = new GameObject(typeof(T).Name);
    go.SetActive(false);
    setUp(go.AddComponent<T>());
    go.SetActive(true);
    return go;
}
Woken<Heightmap>(h => { h.m_biome = biome; h.m_width = 200f; });
// bosses is a comma-separated list of global keys, such as defeated_gdking; the value none sets
// nothing.
Woken<ZoneSystem>(z => { foreach (var key in opt["bosses"].Split(',')) if (key != "none") z.SetGlobalKey(key); });
Woken<GameCamera>(_ => { });
Woken<ObjectDB>(db =>
{
    db.m_items.AddRange(prefabs);
    foreach (var item in new[] { "Coins", "Amber", "AmberPearl", "Ruby", "FishingBait" }) db.m_items.Add(Item(item, 1));
});
Woken<ZNetScene>(s => s.m_prefabs.AddRange(prefabs));
Woken<SpawnSystem>(s =>
{
    var list = new SpawnSystemList();
    // Stopping at Length - 1 leaves Fish8, the last entry, with no spawner, while Fish12's spawner
    // carries two biome flags.
    for (int i = 0; i < fishes.Length - 1; i++) list.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = prefabs[i], m_biome = fishes[i].biome });
    // A second list names Fish2 again, under another biome: the first list keeps it.
    var second = new SpawnSystemList();
    second.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = prefabs[1], m_biome = Heightmap.Biome.Plains });
    s.m_spawnLists.Add(list);
    s.m_spawnLists.Add(second);
});
foreach (var p in prefabs) Console.WriteLine($"Catalog: {p.name} filed under {FishCatalog.BiomeOf(p.GetComponent<Fish>())}");
Console.WriteLine("Pool here: " + string.Join(", ", FishCatalog.Candidates(biome, bait).Select(e => $"{e.Prefab.name} {e.Weight:0.##}")));

var playerGo = new GameObject("Player");
// The player stands at y 31 and the float at y 30; the loop relies on that split, printing fish at
// or below 30 as spawned and items above 31 as dropped at the player.
playerGo.transform.position = new Vector3(0f, 31f, 0f);
var player = playerGo.AddComponent<Player>();
playerGo.AddComponent<PlayerController>();
Player.m_localPlayer = player;
player.m_skills.m_levels[Skills.SkillType.Fishing] = float.Parse(opt["level"], System.Globalization.CultureInfo.InvariantCulture);
// Twenty baits, the same as baitLeft's starting value, so a bait line is printed only once the
// count changes.
player.GetInventory().AddItem(bait, 20);

var floatGo = new GameObject("FishingFloat");
floatGo.transform.position = new Vector3(distance, 30f, 0f);
floatGo.AddComponent<ZNetView>();
var ff = floatGo.AddComponent<FishingFloat>();
ff.m_owner = player;
ff.m_bait = bait;

// 3. The player steers: the cursor held at the centre or the edge, or the stick pushed right.
Input.mousePosition = new Vector3(steer == "edge" ? Screen.width : Screen.width / 2f, Screen.height / 2f, 0f);
if (steer == "stick") ZInput.m_leftStick = new Vector2(1f, 0f);

// 4. Frames until the float is gone or 40 s pass, printing each thing that happens. A destroyed
// float still holds what it recorded.
var seen = new HashSet<UnityEngine.Object>();
// nibbles and messages count the list entries already printed, so each pass prints only those
// added since.
int nibbles = 0, messages = 0, baitLeft = 20;
float xp = 0f, nextHud = 0f;
Fish hooked = null;
void Say(string text) => Console.WriteLine($"{Time.time,6:0.00}s  {text}");
do
{
    Engine.Frame(1f / 60f);
    // seen.Add is false for an object met before, so each fish prints once; it runs before the
    // height test, so a fish first found above y 30 is recorded and never printed.
    foreach (var fish in UnityEngine.Object.FindObjectsOfType<Fish>().Where(f => seen.Add(f) && f.transform.position.y <= 30f))
        Say($"spawned {Utils.GetPrefabName(fish.gameObject)} (native {FishCatalog.BiomeOf(fish)}) {Vector3.Distance(fish.transform.position, floatGo.transform.position):0.0} m from the float");
    for (; nibbles < ff.m_nibbles.Count; nibbles++) Say($"{Utils.GetPrefabName(ff.m_nibbles[nibbles].fish.gameObject)} nibbles, right bait: {ff.m_nibbles[nibbles].correctBait}");
    // hooked keeps the last fish printed, so a catch is reported once, and again only when a
    // different fish is hooked.
    if (ff.GetCatch() != null && ff.GetCatch() != hooked) Say($"hooked {Utils.GetPrefabName((hooked = ff.GetCatch()).gameObject)}");
    if (baitLeft != player.GetInventory().CountItems(bait)) Say($"bait left: {baitLeft = player.GetInventory().CountItems(bait)} {bait}");
    if (CatchSession.IsFighting && Time.time >= nextHud)
    {
        nextHud = Time.time + 1f;
        var labels = GUI.drawn.Where(d => d.text != null).Select(d => d.text);
        // Only an element drawn in exactly this colour counts as the dot in the net; J10 expects
        // another colour once the cursor is at the edge.
        bool inNet = GUI.drawn.Any(d => d.color.Equals(new Color(0.25f, 0.55f, 0.22f, 0.4f)));
        Say($"HUD: {string.Join(" | ", labels)} | dot in net: {inNet} | stamina {player.m_stamina:0.0} | TakeInput blocked: {!player.TakeInput()}");
    }
    foreach (var drop in UnityEngine.Object.FindObjectsOfType<ItemDrop>().Where(d => seen.Add(d) && d.transform.position.y > 31f))
        Say($"dropped at the player: {Utils.GetPrefabName(drop.gameObject)} x{drop.m_itemData.m_stack}, quality {drop.m_itemData.m_quality}");
    for (; messages < player.m_messages.Count; messages++) Say($"message: {player.m_messages[messages]}");
    // TryGetValue leaves total at 0 until Fishing is first raised; each printed gain is the rise
    // since the previous frame's total.
    player.m_skills.m_raised.TryGetValue(Skills.SkillType.Fishing, out float total);
    if (total != xp) Say($"Fishing XP +{total - xp:0.##}");
    xp = total;
} while (ff != null && Time.time < 40f);
Say(ff == null ? "the cast ended" : "time is up, the float is still out");

// Destroying the loader's object runs Plugin's OnDestroy, as it is an awake behaviour; the count
// below includes only patches owned by Plugin.ModGUID.
UnityEngine.Object.Destroy(loader);
int left = Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.ModGUID));
Console.WriteLine($"Plug-in destroyed: {left} of its patches left, fight active: {CatchSession.IsFighting}, input blocked: {!player.TakeInput()}");
