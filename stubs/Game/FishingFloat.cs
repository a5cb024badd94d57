// Stand-in for the game's FishingFloat: the float a player casts. A right-bait nibble marks the
// nibbler, TryToHook hooks it through SetCatch, and its own FixedUpdate holds the catch at the float.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class FishingFloat : MonoBehaviour
{
    static readonly List<FishingFloat> Instances = new List<FishingFloat>();

    public ZNetView m_nview;
    public Character m_owner;
    public string m_bait;
    public float m_maxDistance = 50f;
    public Fish m_catch;
    public Fish m_nibbler;
    /// <summary>Every nibble, right bait or not, where the game plays an effect.</summary>
    public List<(Fish fish, bool correctBait)> m_nibbles = new List<(Fish, bool)>();

    void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        Instances.Add(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnDestroy() => Instances.Remove(this);

    public static List<FishingFloat> GetAllInstances() => Instances;

    public Character GetOwner() => m_owner;
    public string GetBait() => m_bait;
    public Fish GetCatch() => m_catch;

    public bool IsInWater() => ZoneSystem.instance != null && transform.position.y <= ZoneSystem.instance.m_waterLevel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Nibble(long sender, Fish fish, bool correctBait)
    {
        m_nibbles.Add((fish, correctBait));
        if (correctBait && m_catch == null) m_nibbler = fish;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryToHook()
    {
        if (m_nibbler != null && m_catch == null) SetCatch(m_nibbler);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCatch(Fish fish)
    {
        m_catch = fish;
        m_nibbler = null;
        if (fish != null) fish.OnHooked(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void FixedUpdate()
    {
        if (m_catch != null) m_catch.transform.position = transform.position;
    }

    /// <summary>Shown to the owner, when the owner is a player.</summary>
    public void Message(string msg, bool prioritized = false)
    {
        if (m_owner is Player player && player != null) player.Message(msg);
    }
}
