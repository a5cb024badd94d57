using UnityEngine;

namespace ChillHook;

/// <summary>
/// Which biome's water a point lies in.
/// </summary>
public static class Waters
{
    /// <summary>
    /// The biome of the ground under the point; None where no heightmap covers it.
    /// </summary>
    public static Heightmap.Biome Biome(Vector3 point)
    {
        return Heightmap.FindBiome(point);
    }
}
