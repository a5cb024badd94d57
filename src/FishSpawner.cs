/*
 * Tops up fish spawned by this code around floats this client owns. Tick runs only when the
 * feature is on and the configured period has elapsed. It then prunes stale fish and collects
 * floats that are in water with nothing on the line. Next it stamps each tracked fish found within
 * the spawn radius of one of those floats, and spawns at most one new fish per float. Spawned maps
 * each fish it created to the last time it was near such a float; only those fish count toward the
 * target or get despawned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChillHook;

/// <summary>
/// Keeps a number of fish spawned around each owned float in the water, topped up on a timer.
/// </summary>
public static class FishSpawner
{
    private static readonly Dictionary<Fish, float> Spawned = new Dictionary<Fish, float>();

    /// <summary>
    /// How long a spawned fish may stay away from every active float before it is despawned. Longer
    /// than the longest Spawn Check Seconds, so a fish near a float is seen there again first.
    /// </summary>
    private const float IdleDespawnSeconds = 60f;

    private static float _timer;

    public static void Tick(float dt)
    {
        if (!ModConfig.FishComeToYou.Value)
        {
            return;
        }

        // The timer accumulates only while the feature is enabled, and it resets to zero rather
        // than carrying the remainder.
        _timer += dt;
        float period = ModConfig.SpawnTickSeconds.Value;
        if (_timer < period)
        {
            return;
        }
        _timer = 0f;

        // Pruning runs before floats are checked, so fish are despawned even when no float is out.
        Prune();

        List<FishingFloat> floats = ActiveFloats();
        if (floats.Count == 0)
        {
            return;
        }

        RefreshIdle(floats, ModConfig.SpawnRadius.Value);

        foreach (FishingFloat ff in floats)
        {
            TopUp(ff);
        }
    }

    public static void Clear()
    {
        Spawned.Clear();
    }

    private static List<FishingFloat> ActiveFloats()
    {
        List<FishingFloat> result = new List<FishingFloat>();
        foreach (FishingFloat ff in FishingFloat.GetAllInstances())
        {
            if (ff == null)
            {
                continue;
            }

            ZNetView view = ff.GetComponent<ZNetView>();
            if (view == null || !view.IsValid() || !view.IsOwner())
            {
                continue;
            }

            // Floats with a catch are skipped, so no fish spawn around a fight in progress.
            if (!ff.IsInWater() || ff.GetCatch() != null)
            {
                continue;
            }

            result.Add(ff);
        }
        return result;
    }

    private static void Prune()
    {
        // Removals are gathered first because the dictionary cannot change while its keys are
        // being enumerated.
        List<Fish> gone = null;
        foreach (Fish f in Spawned.Keys)
        {
            // A fish on a line stays however long its fight keeps it from being seen near a float.
            if (f == null || (Time.time - Spawned[f] > IdleDespawnSeconds && !Hooked(f)))
            {
                (gone ?? (gone = new List<Fish>())).Add(f);
            }
        }

        if (gone == null)
        {
            return;
        }

        foreach (Fish f in gone)
        {
            Spawned.Remove(f);
            if (f != null)
            {
                UnityEngine.Object.Destroy(f.gameObject);
            }
        }
    }

    private static bool Hooked(Fish f)
    {
        // Checks every float, whether or not this client owns it.
        foreach (FishingFloat ff in FishingFloat.GetAllInstances())
        {
            if (ff != null && ff.GetCatch() == f)
            {
                return true;
            }
        }
        return false;
    }

    private static void RefreshIdle(List<FishingFloat> floats, float radius)
    {
        // The keys are copied first so values can be written inside the loop.
        Fish[] all = new Fish[Spawned.Count];
        Spawned.Keys.CopyTo(all, 0);

        foreach (Fish f in all)
        {
            if (f == null)
            {
                continue;
            }

            foreach (FishingFloat ff in floats)
            {
                if (Vector3.Distance(f.transform.position, ff.transform.position) <= radius)
                {
                    Spawned[f] = Time.time;
                    break;
                }
            }
        }
    }

    private static void TopUp(FishingFloat ff)
    {
        Vector3 center = ff.transform.position;
        float radius = ModConfig.SpawnRadius.Value;

        // Counts only fish from this spawner; other fish nearby do not count toward the target.
        if (CountNear(center, radius) >= ModConfig.TargetFishNearby.Value)
        {
            return;
        }

        FishEntry entry = FishCatalog.Pick(FishCatalog.Candidates(Waters.Biome(center), ff.GetBait()));
        if (entry == null)
        {
            return;
        }

        // A uniform point inside the disc of the spawn radius, at the float's height.
        Vector2 ring = Random.insideUnitCircle * radius;
        Vector3 pos = center + new Vector3(ring.x, 0f, ring.y);

        Fish fish = UnityEngine.Object.Instantiate(entry.Prefab, pos, Quaternion.identity).GetComponent<Fish>();
        if (fish != null)
        {
            // A prefab without a Fish component is still instantiated but is not tracked.
            Spawned[fish] = Time.time;
        }
    }

    private static int CountNear(Vector3 center, float radius)
    {
        int n = 0;
        foreach (Fish f in Spawned.Keys)
        {
            if (f != null && Vector3.Distance(f.transform.position, center) <= radius)
            {
                n++;
            }
        }
        return n;
    }
}
