// Stand-in for the game's Fish: it swims to the nearest float in water with no catch and nibbles
// it, with correctBait from TestBate, the game's own test of the float's bait.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Fish : MonoBehaviour
{
    /// <summary>Bait prefab names this fish takes.</summary>
    public List<string> m_baits = new List<string>();
    public float m_speed = 4f;
    public float m_baitRange = 40f;
    public float m_nibbleInterval = 2f;
    public FishingFloat m_fishingFloat;
    float m_nibbleTimer;

    void Update()
    {
        if (m_fishingFloat != null) return;
        FishingFloat ff = NearestFloat();
        if (ff == null) return;
        Vector3 to = ff.transform.position - transform.position;
        float dist = to.magnitude;
        if (dist > 1f)
        {
            transform.position += to * Mathf.Clamp01(m_speed * Time.deltaTime / dist);
            return;
        }
        m_nibbleTimer -= Time.deltaTime;
        if (m_nibbleTimer > 0f) return;
        m_nibbleTimer = m_nibbleInterval;
        ff.RPC_Nibble(0L, this, TestBate(ff));
    }

    FishingFloat NearestFloat()
    {
        FishingFloat best = null;
        float bestDist = m_baitRange;
        foreach (FishingFloat ff in FishingFloat.GetAllInstances())
        {
            if (ff == null || !ff.IsInWater() || ff.GetCatch() != null) continue;
            float d = Vector3.Distance(ff.transform.position, transform.position);
            if (d <= bestDist)
            {
                best = ff;
                bestDist = d;
            }
        }
        return best;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TestBate(FishingFloat ff) => m_baits.Contains(ff.GetBait());

    public void OnHooked(FishingFloat ff) => m_fishingFloat = ff;
}
