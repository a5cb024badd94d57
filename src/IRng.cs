using System;

namespace ChillHook;

/// <summary>
/// The only source of randomness the core is allowed to use, so an injected sequence replays it.
/// </summary>
public interface IRng
{
    float Value();
    float Range(float lo, float hi);
}

public sealed class SystemRng : IRng
{
    private readonly Random _r;

    /// <summary>
    /// Seeded from the tick count, so instances made within the same tick produce the same
    /// sequence.
    /// </summary>
    public SystemRng() : this(Environment.TickCount)
    {
    }

    public SystemRng(int seed)
    {
        _r = new Random(seed);
    }

    public float Value()
    {
        return (float)_r.NextDouble();
    }

    public float Range(float lo, float hi)
    {
        // Never returns hi itself, because NextDouble is below 1.
        return lo + (float)_r.NextDouble() * (hi - lo);
    }
}
