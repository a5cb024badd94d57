using UnityEngine;

namespace ChillHook;

/// <summary>
/// Tuning knobs for one fight, derived from the player's Fishing skill.
/// The higher the skill, the easier the fight.
/// </summary>
public struct MinigameTuning
{
    /// <summary>Catch-window radius (units).</summary>
    public float CentreRadius;

    /// <summary>How fast the fish wanders (units/s).</summary>
    public float DriftSpeed;

    /// <summary>Catch progress gained per second while the dot is inside the window.</summary>
    public float FillRate;

    /// <summary>Catch progress lost per second while the dot is outside the window.</summary>
    public float DrainRate;

    /// <summary>Tuning for a skill level in 0..1.</summary>
    public static MinigameTuning ForSkill(float skill)
    {
        // Each field comes from SkillCurve for the same skill; nothing in this method clamps
        // skill.
        return new MinigameTuning
        {
            CentreRadius = SkillCurve.CentreRadius(skill),
            DriftSpeed = SkillCurve.DriftSpeed(skill),
            FillRate = SkillCurve.FillRate(skill),
            DrainRate = SkillCurve.DrainRate(skill),
        };
    }
}
