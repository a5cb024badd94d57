/*
 * Maps a fishing skill factor, clamped to 0..1, to the fight parameters MinigameCore starts from.
 * For example, skill 0.5 gives centre radius 83, drift speed 50, fill rate 0.26 and drain rate
 * 0.055; at skill 1 drift stops entirely and drain falls to 0.01.
 */
namespace ChillHook;

/// <summary>
/// How the fight scales with skill.
/// </summary>
public static class SkillCurve
{
    /// <summary>
    /// The dot and the target are kept within this distance of the middle.
    /// </summary>
    public const float OuterRadius = 140f;
    public const float MouseFollow = 3f;

    public const float CentreBase = 50f;
    public const float CentreSkillBonus = 66f;
    public const float DriftBase = 100f;
    public const float DriftSkillReduction = 1f;
    public const float FillBase = 0.13f;
    public const float FillSkillBonus = 2f;
    public const float DrainBase = 0.1f;
    public const float DrainSkillReduction = 0.9f;

    public static float CentreRadius(float skill)
    {
        return CentreBase + CentreSkillBonus * Clamp01(skill);
    }

    public static float DriftSpeed(float skill)
    {
        return DriftBase * (1f - DriftSkillReduction * Clamp01(skill));
    }

    public static float FillRate(float skill)
    {
        return FillBase * (1f + FillSkillBonus * Clamp01(skill));
    }

    public static float DrainRate(float skill)
    {
        return DrainBase * (1f - DrainSkillReduction * Clamp01(skill));
    }

    static float Clamp01(float v)
    {
        return v < 0f ? 0f : (v > 1f ? 1f : v);
    }
}
