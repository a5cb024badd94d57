using System;

namespace ChillHook;

/// <summary>
/// The per-fight state machine. No Unity, no file IO, no globals: the caller owns the loop and
/// supplies the randomness, so the same inputs replay the same fight.
/// </summary>
public sealed class MinigameCore
{
    public const float DriftTurnSeconds = 1.1f;
    public float CentreRadius;
    public float DriftSpeed;
    public float FillRate;
    public float DrainRate;

    public const float StartProgress = 0.2f;

    public float DotX;
    public float DotY;
    public float Progress;
    public float PeakProgress;

    readonly IRng _rng;
    float _driftAngle;
    float _driftTargetAngle;
    float _driftTimer;
    bool _lost;

    /// <summary>
    /// Skill is clamped by SkillCurve, and difficulty is clamped here to 0..1.
    /// </summary>
    public MinigameCore(float skill, IRng rng = null, float fishDifficulty = 0f)
    {
        _rng = rng ?? new SystemRng();
        // At skill 0 and difficulty 0, starting at 0.2 means about 2 seconds outside the centre
        // loses the fight.
        Progress = StartProgress;

        CentreRadius = SkillCurve.CentreRadius(skill);
        DriftSpeed = SkillCurve.DriftSpeed(skill);
        FillRate = SkillCurve.FillRate(skill);
        DrainRate = SkillCurve.DrainRate(skill);

        // Harder fish shrink the centre, drift faster, fill slower and drain faster.
        float d = fishDifficulty < 0f ? 0f : (fishDifficulty > 1f ? 1f : fishDifficulty);
        // Example at difficulty 1 and skill 0: centre 30, drift 300, fill 0.052 and drain 0.3 per
        // second.
        CentreRadius *= 1f - d * 0.4f;
        DriftSpeed *= 1f + d * 2f;
        FillRate /= 1f + d * 1.5f;
        DrainRate *= 1f + d * 2f;

        _driftAngle = _rng.Range(0f, (float)(Math.PI * 2.0));
        _driftTargetAngle = _driftAngle;
        _driftTimer = DriftTurnSeconds;
    }

    public bool InCentre
    {
        get { return DistToCentre <= CentreRadius; }
    }

    public float DistToCentre
    {
        get { return (float)Math.Sqrt(DotX * DotX + DotY * DotY); }
    }

    public bool Caught
    {
        get { return Progress >= 1f; }
    }

    public bool Lost
    {
        get { return _lost; }
    }

    /// <param name="targetX">The centre, which the follower chases. The mouse drives this.</param>
    public void Step(float targetX, float targetY, float dt)
    {
        // Once caught or lost the state is frozen. A dt of zero or less does nothing.
        if (dt <= 0f || Caught || _lost)
        {
            return;
        }

        _driftTimer -= dt;
        // A new heading is picked every 1.1 seconds, and the drift turns towards it gradually.
        if (_driftTimer <= 0f)
        {
            _driftTimer = DriftTurnSeconds;
            _driftTargetAngle = _rng.Range(0f, (float)(Math.PI * 2.0));
        }

        // Each step turns 2.2 * dt of the remaining angle, capped so it reaches the target and
        // stops.
        _driftAngle = ApproachAngle(_driftAngle, _driftTargetAngle, dt * 2.2f);

        // Mouse control: the follower chases the aim point, so the centre goes where it points.
        DotX += (targetX - DotX) * SkillCurve.MouseFollow * dt;
        DotY += (targetY - DotY) * SkillCurve.MouseFollow * dt;

        DotX += (float)Math.Cos(_driftAngle) * DriftSpeed * dt;
        DotY += (float)Math.Sin(_driftAngle) * DriftSpeed * dt;

        float dist = DistToCentre;
        // The dot is pulled back onto the outer ring. The dist > 0 check keeps the division
        // defined.
        if (dist > SkillCurve.OuterRadius && dist > 0f)
        {
            float scale = SkillCurve.OuterRadius / dist;
            DotX *= scale;
            DotY *= scale;
        }

        Progress += (InCentre ? FillRate : -DrainRate) * dt;
        if (Progress < 0f)
        {
            Progress = 0f;
        }
        if (Progress > 1f)
        {
            Progress = 1f;
        }

        // PeakProgress is the best value reached and is kept after the bar falls. A loss is
        // rewarded from it.
        if (Progress > PeakProgress)
        {
            PeakProgress = Progress;
        }

        // After the clamp, the fight is lost only when progress reaches exactly zero.
        if (Progress <= 0f)
        {
            _lost = true;
        }
    }

    // Turns towards a target heading the short way round, without overshooting the target.
    static float ApproachAngle(float from, float to, float t)
    {
        const float full = (float)(Math.PI * 2.0);
        float delta = to - from;
        // delta is wrapped into -pi..pi so the turn takes the short way round.
        while (delta > Math.PI)
        {
            delta -= full;
        }
        while (delta < -Math.PI)
        {
            delta += full;
        }

        float turn = delta * (t > 1f ? 1f : t);
        return from + turn;
    }
}
