/*
 * Runs one fish fight for the local player, from hook to landing or loss. Start clears any earlier
 * session and builds a new one, whose constructor fixes skill, starting quality, cast distance,
 * difficulty, the lunker roll and the stamina drain. When the minigame is enabled it also creates
 * a MinigameCore, grabs input and shows the HUD; without a core the catch lands at once. Step is
 * called each frame with the delta time: it steers the core from the mouse or left stick, drains
 * stamina and resolves the fight through Land, Escape or Abandon. Each of these sets _finished and
 * goes through Cleanup, which releases input, hides the HUD, detaches the fish and clears Active.
 */
using UnityEngine;

namespace ChillHook;

public sealed class CatchSession
{
    /// <summary>
    /// Seconds the fight waits after "Get ready!" before the core starts stepping.
    /// </summary>
    private const float PreFightDelay = 1f;

    /// <summary>
    /// At most one session is held at a time; a new Start replaces it.
    /// </summary>
    public static CatchSession Active { get; private set; }

    /// <summary>The float this catch runs on.</summary>
    public FishingFloat Float => _float;

    private readonly FishingFloat _float;
    private readonly Fish _fish;
    private readonly Player _player;
    private readonly ItemDrop _drop;
    private readonly float _skill;
    private readonly int _startQuality;
    private readonly MinigameCore _core;
    private readonly float _distanceFactor;
    private readonly bool _lunker;
    private readonly float _staminaPerSecond;

    private bool _finished;
    /// <summary>
    /// Counts down the pre-fight delay; it is only set when a core exists.
    /// </summary>
    private float _delayTimer;

    // Where the centre is. Kept here so the mouse can be sampled less often than the fight steps.
    private float _targetX;
    private float _targetY;
    /// <summary>
    /// Last sampled cursor position, used to tell whether the mouse moved this frame.
    /// </summary>
    private Vector3 _lastMouse;

    private CatchSession(FishingFloat ff, Fish fish, Player player)
    {
        _float = ff;
        _fish = fish;
        _player = player;
        _drop = fish.GetComponent<ItemDrop>();
        _skill = player.GetSkillFactor(Skills.SkillType.Fishing);
        // Quality never starts below 1, including when the fish has no ItemDrop.
        _startQuality = _drop == null ? 1 : Mathf.Max(1, _drop.m_itemData.m_quality);

        float dist = Vector3.Distance(player.transform.position, ff.transform.position);
        float max = ff.m_maxDistance;
        // For example, a float 10 m away with a 20 m maximum gives 0.5; a maximum of zero or less
        // gives 0.
        _distanceFactor = max > 0f ? Mathf.Clamp01(dist / max) : 0f;

        // Farther casts add to the difficulty.
        float difficulty = Mathf.Clamp01(BiomeUnlock.DifficultyFor(FishCatalog.BiomeOf(fish), _startQuality) + _distanceFactor * ModConfig.DistanceBonus.Value);
        // The lunker outcome is rolled once here, from skill and cast distance, not during the
        // fight.
        _lunker = Rewards.RollLunker(_skill, _distanceFactor);

        // Stamina drains while this runs.
        _staminaPerSecond = ModConfig.BaseStaminaRate.Value * (1f + difficulty * 4.2f) * (1f - _skill * 0.5f);

        // With the minigame off no core is built, and Start then lands the fish straight away.
        _core = ModConfig.MinigameEnabled.Value ? new MinigameCore(_skill * ModConfig.SkillEase.Value, new SystemRng(), difficulty) : null;

        Sprite icon = _drop != null ? _drop.m_itemData.GetIcon() : null;

        if (_core != null)
        {
            _delayTimer = PreFightDelay;
            _lastMouse = Input.mousePosition;
            MouseTarget(out _targetX, out _targetY);
            // Input is acquired only when a core exists; Cleanup and End release it.
            InputCapture.Acquire();
            MinigameHud.Show(_core, icon);
            GameReflection.FF_Msg(ff, "Get ready!", true);
        }
    }

    public static void Start(FishingFloat ff, Fish fish)
    {
        if (fish == null || ff == null)
        {
            return;
        }

        if (Player.m_localPlayer == null)
        {
            return;
        }

        // Only the client that owns the float resolves its own catch.
        if (GameReflection.FF_Owner(ff) != Player.m_localPlayer)
        {
            return;
        }

        // Ending the previous session before the constructor runs matters: the constructor
        // acquires input and shows the HUD, so an End called afterwards would release the new
        // session's hold.
        End();
        Active = new CatchSession(ff, fish, Player.m_localPlayer);

        if (Active._core == null)
        {
            // A session without a core resolves immediately, so Active is already null again after
            // this call.
            Active.Land(false, Active._lunker);
        }
    }

    public static void Step(float dt)
    {
        CatchSession a = Active;
        if (a == null || a._finished)
        {
            return;
        }

        // Unity's null check also catches a destroyed float or fish; these end the session with
        // neither reward nor loss.
        if (a._player == null || a._player.IsDead() || a._float == null || a._fish == null)
        {
            a.Abandon();
            return;
        }

        if (a._core == null)
        {
            return;
        }

        if (a._delayTimer > 0f)
        {
            a._delayTimer -= dt;
            return;
        }

        // The mouse drives the centre. An analogue stick alone cannot — it rests at centre — so
        // it nudges instead, and takes over the frame the mouse stops moving.
        Vector3 m = Input.mousePosition;
        // A move of more than half a pixel (squared distance 0.25) counts as mouse movement.
        bool mouseMoved = (m - a._lastMouse).sqrMagnitude > 0.25f;
        a._lastMouse = m;

        if (mouseMoved)
        {
            MouseTarget(out a._targetX, out a._targetY);
        }
        else
        {
            Vector2 stick = ZInput.GetJoyLeftStick();
            // Full deflection moves the target by the outer radius times sensitivity per second,
            // clamped to the outer ring.
            float step = ModConfig.GamepadSensitivity.Value * SkillCurve.OuterRadius * dt;
            // For example, at sensitivity 1 and 50 fps, full deflection moves the target at most
            // 140 × 0.02 = 2.8 units per frame on each axis.
            a._targetX = Mathf.Clamp(a._targetX + stick.x * step, -SkillCurve.OuterRadius, SkillCurve.OuterRadius);
            a._targetY = Mathf.Clamp(a._targetY + stick.y * step, -SkillCurve.OuterRadius, SkillCurve.OuterRadius);
        }

        a._core.Step(a._targetX, a._targetY, dt);

        // Stamina is checked before Caught, so running dry on the same frame the bar fills still
        // counts as an escape.
        a._player.UseStamina(a._staminaPerSecond * dt);
        if (!a._player.HaveStamina(0f))
        {
            a.Escape();
            return;
        }

        if (a._core.Caught)
        {
            // Quality rises by one only when PeakProgress has reached 1.
            a.Land(a._core.PeakProgress >= 1f, a._lunker);
            return;
        }

        if (a._core.Lost)
        {
            a.Escape();
        }
    }

    // How far the cursor sits from the middle of the screen feeds the dot's offset.
    private static void MouseTarget(out float x, out float y)
    {
        // k maps half the screen width to the outer radius times sensitivity, so at sensitivity 1
        // the side edge reaches the outer radius. The vertical axis uses the same k, so its reach
        // is shorter on wide screens.
        float k = (ModConfig.MouseSensitivity.Value * SkillCurve.OuterRadius) / (Screen.width * 0.5f);
        // For example, on a 1920×1080 screen at sensitivity 1, k ≈ 0.146: the right edge gives x =
        // 140, but the top edge only reaches y ≈ 78.75.
        x = Mathf.Clamp((Input.mousePosition.x - Screen.width * 0.5f) * k, -SkillCurve.OuterRadius, SkillCurve.OuterRadius);
        y = Mathf.Clamp((Input.mousePosition.y - Screen.height * 0.5f) * k, -SkillCurve.OuterRadius, SkillCurve.OuterRadius);
    }

    public static bool IsFighting
    {
        // False for a session without a core, and false once any resolution has run.
        get { return Active != null && !Active._finished && Active._core != null; }
    }

    // ---------------------------------------------------------------- resolution

    private void Land(bool perfect, bool lunker)
    {
        // The _finished guard makes each resolution run only once, even if several paths reach it
        // in the same frame.
        if (_finished)
        {
            return;
        }
        _finished = true;

        int q = _startQuality;
        if (perfect)
        {
            q++;
        }

        if (_drop != null)
        {
            int cap = Mathf.Max(1, _drop.m_itemData.m_shared.m_maxQuality);
            // Clamps the raised quality to the item's maximum, which is itself floored at 1.
            q = Mathf.Clamp(q, 1, cap);
        }

        // A fresh copy of the fish prefab is dropped at the player; the hooked fish object itself
        // is only unhooked in Cleanup.
        DropFish(q, lunker);

        // Rewards use the biome of the water under the float, not the fish's native biome.
        Heightmap.Biome biome = Waters.Biome(_float.transform.position);
        string feedback = Rewards.GiveCatch(_player, biome, _skill, perfect, lunker, q, _distanceFactor);
        Message("Catch!", feedback);
        Cleanup();
    }

    private void Escape()
    {
        if (_finished)
        {
            return;
        }
        _finished = true;

        // The loss is scaled by how far the bar got; a session without a core reports 0.
        Rewards.GiveLoss(_player, _skill, _core != null ? _core.PeakProgress : 0f, _distanceFactor);
        Message("The fish got away.", "");
        Cleanup();
    }

    // Logout mid-fight, fish eaten — nothing to pay, nothing to refund.
    private void Abandon()
    {
        if (_finished)
        {
            return;
        }
        _finished = true;
        Cleanup();
    }

    private void DropFish(int quality, bool lunker)
    {
        if (_fish == null)
        {
            return;
        }

        string prefabName = Utils.GetPrefabName(_fish.gameObject);
        GameObject prefab = null;

        if (ObjectDB.instance != null)
        {
            // Looks the prefab up by name in ObjectDB first, then falls back to ZNetScene.
            prefab = ObjectDB.instance.GetItemPrefab(prefabName);
        }
        if (prefab == null && ZNetScene.instance != null)
        {
            prefab = ZNetScene.instance.GetPrefab(prefabName);
        }

        if (prefab != null)
        {
            // Spawned half a metre above the player with a random yaw, as a single item at the
            // landed quality.
            Vector3 pos = _player.transform.position + Vector3.up * 0.5f;
            GameObject go = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f));

            ItemDrop drop = go.GetComponent<ItemDrop>();
            if (drop != null)
            {
                drop.SetQuality(quality);
                drop.SetStack(1);
            }
        }
    }

    private void Message(string text, string suffix)
    {
        if (_float == null)
        {
            return;
        }
        GameReflection.FF_Msg(_float, text + suffix, true);
    }

    private void Cleanup()
    {
        InputCapture.Release();
        MinigameHud.Hide();

        if (_float != null)
        {
            // The float's catch is cleared before its network object is destroyed, which detaches
            // the fish from the float.
            GameReflection.FF_Catch(_float, null);
            ZNetView view = GameReflection.FF_NView(_float);
            if (view != null && view.IsValid())
            {
                view.Destroy();
            }
        }

        if (_fish != null)
        {
            _fish.OnHooked(null);
        }

        // Active is cleared only if it still points at this session, so a newer session is never
        // dropped.
        if (Active == this)
        {
            Active = null;
        }
    }

    public static void End()
    {
        CatchSession a = Active;
        if (a == null)
        {
            return;
        }

        // Unlike Cleanup, End leaves the float's catch and the fish's hook state untouched and
        // clears Active unconditionally; the input release floors its count at zero.
        a._finished = true;
        InputCapture.Release();
        MinigameHud.Hide();

        if (a._float != null)
        {
            ZNetView view = GameReflection.FF_NView(a._float);
            if (view != null && view.IsValid())
            {
                view.Destroy();
            }
        }

        Active = null;
    }
}
